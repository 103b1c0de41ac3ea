using System.Xml;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "CollageBackground" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class CollageBackground : PixAsset
    {
        /// <summary>
        /// Adds no fields. All state comes from the base asset description.
        /// </summary>
        public CollageBackground(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
        }
    }
}
