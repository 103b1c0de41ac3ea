using System.Xml;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "PhotoMontage" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class PhotoMontage : PixAsset
    {
        /// <summary>
        /// Holds only the base asset fields. No type-specific data is read.
        /// </summary>
        public PhotoMontage(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
        }
    }
}
