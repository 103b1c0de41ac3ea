using System.Xml;
using System.IO;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "Celebrity" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class Celebrity : PixAsset
    {
        /// <summary>
        /// Specifies the path of the high-resolution version of the transparent celebrity cut-out.
        /// </summary>
        public string CelebrityFile
        {
            // Reports the path only while the file exists on disk. Callers get null until the
            // cut-out has been downloaded.
            get
            {
                if (File.Exists(s_AssetFilePath))
                    return s_AssetFilePath;
                else
                    return null;
            }
        }

        public Celebrity(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
        }
    }
}
