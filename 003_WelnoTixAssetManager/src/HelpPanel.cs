/*
 * A help panel asset. Its topic ID comes from the asset_data attribute, and its XAML lives in a
 * folder named after the asset ID, next to the packed asset file. HelpXaml first looks for a .xaml
 * file there. If there is none, it asks AssetManager to unpack the asset and searches again. If
 * unpacking fails, it deletes the packed file. A path that is found is cached, so later reads skip
 * the disk search.
 */
using System.IO;
using System.Xml;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "HelpPanel" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class HelpPanel : PixAsset
    {
        private string s_TopicID;
        private string s_HelpXaml;

        public string HelpTopicID
        {
            get { return s_TopicID; }
        }

        public string FurtherHelpURL { get; set; }

        public string VoiceSSML { get; set; }

        public string VoiceText { get; set; }

        /// <summary>
        /// Specifies the XAML representation of the help panel.
        /// </summary>
        public string HelpXaml
        {
            get
            {
                if (File.Exists(s_AssetFilePath))
                {
                    if(s_HelpXaml == null)
                    {
                        // Searches before unpacking so that content unpacked in an earlier session
                        // is reused.
                        GetXamlFilePath();
                        if (s_HelpXaml == null)
                        {
                            // When unpacking fails, the packed file is deleted, so File.Exists
                            // turns false and later reads return null until the asset is
                            // downloaded again.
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
                    return s_HelpXaml; 
                }
                else
                    return null;
            }
        }


        public HelpPanel(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
            s_TopicID = xe.GetAttribute("asset_data");
        }

        private void GetXamlFilePath()
        {
            // For example, asset file C:\assets\42.zip with ID 42 gives C:\assets\42\.
            var dir = Path.GetDirectoryName(s_AssetFilePath) + "\\" + this.ID + "\\";

            if (Directory.Exists(dir))
            {
                var xamlFiles = Directory.GetFiles(dir,"*.xaml");
                // With several .xaml files, the first one Directory.GetFiles returns is taken;
                // that method does not promise any order.
                if(xamlFiles != null && xamlFiles.Length > 0)
                    s_HelpXaml = xamlFiles[0];
            }
        }
    }
}
