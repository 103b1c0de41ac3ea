using System.Xml;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "Ad" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class Ad : PixAsset
    {
        string s_ClickUrl;

        public Ad(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
            // GetAttribute returns an empty string, not null, when asset_data is absent, so
            // ClickUrl is never null after construction.
            this.s_ClickUrl = xe.GetAttribute("asset_data");
        }

        /// <summary>
        /// Specifies the URI where the user should be sent when he clicks the advertisement
        /// </summary>
        public string ClickUrl
        {
            get { return s_ClickUrl; }
        }

    }
}
