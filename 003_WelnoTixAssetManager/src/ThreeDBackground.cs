using System.Xml;
using System.Windows.Media.Media3D;
using System.IO;
using System.Windows.Markup;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "ThreeDBackground" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class ThreeDBackground : PixAsset
    {
        string s_BackgroundFile = "";
        string s_MeshFile = "";

        public ThreeDBackground(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
            // These names ignore the ext attribute. For example, ID "7" gives "7.xaml" and "7.jpg"
            // in dirPath. The getters return null until each file exists.
            this.s_MeshFile = dirPath + this.s_ID + ".xaml";
            this.s_BackgroundFile = dirPath + this.s_ID + ".jpg";
        }
        
        /// <summary>
        /// Gets the path for the background file
        /// </summary>
        public string BackgroundFile
        {
            get
            {
                if (File.Exists(s_BackgroundFile))
                    return s_BackgroundFile;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the Mesh file.
        /// </summary>
        public string Xaml3DMesh
        {
            get
            {
                if (File.Exists(s_MeshFile))
                    return this.s_MeshFile;
                else
                    return null;
            }
        }
    }
}
