using System.Xml;
using System.IO;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "Stencil" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class Stencil : PixAsset
    {
        public Stencil(XmlElement xe, PixAssetType at, string groupName, string dirPath) :
            base(xe, at, groupName, dirPath)
        {
        }

        /// <summary>
        /// Specifies the path of the XAML representation of the stencil.
        /// </summary>
        public string StencilXaml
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
