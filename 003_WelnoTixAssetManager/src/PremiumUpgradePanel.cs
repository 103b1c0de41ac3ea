using System.Xml;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "PremiumUpgradePanel" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class PremiumUpgradePanel : PixAsset
    {
        /// <summary>
        /// Holds no data beyond the base asset fields parsed from the description.
        /// </summary>
        public PremiumUpgradePanel(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
        }
    }
}
