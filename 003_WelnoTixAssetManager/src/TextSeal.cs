using System.Xml;
using System.IO;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "TextSeal" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class TextSeal : PixAsset
    {
        public TextSeal(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
        }

        /// <summary>
        /// Specifies the path of the XAML representation of the text seal.
        /// </summary>
        public string TextSealXaml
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
