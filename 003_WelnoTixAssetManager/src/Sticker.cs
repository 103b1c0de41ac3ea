using System.Xml;
using System.IO;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "Sticker" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class Sticker : PixAsset
    {
        public Sticker(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        { }

        /// <summary>
        /// Specifies the path of the XAML representation of the sticker.
        /// </summary>
        public string StickerXaml
        {
            get
            {
                // Returns the path only while the file exists, otherwise null. The file system is
                // checked on every access.
                if (File.Exists(s_AssetFilePath))
                    return s_AssetFilePath;
                else
                    return null;
            }
        }
    }
}
