/*
 * A photo frame asset whose XAML is found in a folder named after the asset ID, next to the
 * downloaded asset file. On the first read, PhotoFrameXaml searches that folder and asks
 * AssetManager to unpack the asset if nothing is there. After a successful unpack it searches
 * again. After a failed unpack it deletes the downloaded file. Once a path is found it is cached.
 */
using System.Xml;
using System.IO;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "PhotoFrame" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class PhotoFrame : PixAsset
    {
        private string s_PhotoFrameXaml;

        public PhotoFrame(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
        }

        /// <summary>
        /// Specifies the XAML representation of the frame.
        /// </summary>
        public string PhotoFrameXaml
        {
            get
            {
                if (File.Exists(s_AssetFilePath))
                {
                    if(s_PhotoFrameXaml == null)
                    {
                        // Covers files unpacked in an earlier session, so an unpack runs only when
                        // the folder is missing or holds no XAML.
                        GetXamlFilePath();
                        if (s_PhotoFrameXaml == null)
                        {
                            // On failure the asset file is removed, so the outer File.Exists check
                            // makes later reads return null instead of retrying a broken archive.
                            if (AssetManager.Instance.UnpackAssetFile(this) == false)
                            {
                                try
                                {
                                    File.Delete(s_AssetFilePath);
                                }
                                catch { }
                            }
                            else
                            {
                                GetXamlFilePath();
                            }
                        }
                    }
                    return s_PhotoFrameXaml; 
                }
                else
                    return null;
            }
        }

        private void GetXamlFilePath()
        {
            // Built from the asset file's folder, for example C:\assets\7.zip with ID 7 gives
            // C:\assets\7\.
            var dir = Path.GetDirectoryName(s_AssetFilePath) + "\\" + this.ID + "\\";

            if (Directory.Exists(dir))
            {
                var xamlFiles = Directory.GetFiles(dir,"*.xaml");
                // Only the first match from Directory.GetFiles is kept; that method gives no
                // ordering guarantee.
                if(xamlFiles != null && xamlFiles.Length > 0)
                    s_PhotoFrameXaml = xamlFiles[0];
            }
        }
    }
}
