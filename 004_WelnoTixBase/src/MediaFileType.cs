using System.IO;

namespace WelnoTix.Base
{
    /// <summary>
    /// A media file type, chosen by file extension, with the metadata query paths that apply to it.
    /// A file of no known type gets a type with an empty extension list, whose paths are all null.
    /// </summary>
    public class MediaFileType
    {
        public readonly string Extensions;
        public readonly MetadataPaths MetadataPaths;

        private MediaFileType(string extensions)
        {
            this.Extensions = extensions;
            this.MetadataPaths = new MetadataPaths(this);
        }

        public static MediaFileType GetMediaFileTypeForFile(string filePath)
        {
            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            switch (ext)
            {
                case Defs.FILE_EXT_JPEG:
                    return new MediaFileType(Defs.FILE_EXT_JPEG);
                case Defs.FILE_EXT_PNG:
                    return new MediaFileType(Defs.FILE_EXT_PNG);
                case Defs.FILE_EXT_TIFF:
                    return new MediaFileType(Defs.FILE_EXT_TIFF);
                default:
                    return new MediaFileType("");
            }
        }
    }
}
