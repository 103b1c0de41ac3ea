/*
 * A photo asset whose local file is named from its display name plus extension, not from its ID as
 * the base class does. Both parts are checked first, so the path stays a single file inside the
 * asset folder. PhotoPath returns that path only while the file exists.
 */
using System.Xml;
using System.IO;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "DemoPhoto" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class DemoPhoto : PixAsset
    {
        public DemoPhoto(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
            // The name is checked on its own as well, because the joined form can hide a bad name.
            // For example, ".." with ".jpg" gives "...jpg", which passes the second check.
            CheckFileName(this.s_Name);
            CheckFileName(this.s_Name + this.s_Extension);
            // Replaces the ID-based default that the base constructor set in s_AssetFilePath.
            s_AssetFilePath = dirPath + this.s_Name + this.s_Extension;
        }

        private static void CheckFileName(string name)
        {
            if (name == null)
                return;
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")
                throw new InvalidDataException("Invalid asset file name: " + name);
        }

        public string PhotoAttribution
        {
            // Missing XML attributes come back from GetAttribute as empty strings, so a missing
            // attribution yields "desc - ".
            get { return s_Description + " - " + s_Attribution; }
        }

        /// <summary>
        /// Gets the path to photo file
        /// </summary>
        public string PhotoPath
        {
            get
            {
                if (File.Exists(s_AssetFilePath))
                    return s_AssetFilePath;
                else
                    return null;
            }
        }
    }
}
