using System;

namespace WelnoTix.Base
{
    /// <summary>
    /// Photo record: the details Photo reads and writes, with the fields changed locally
    /// (DirtyFields) and the fields the owning service accepts (SupportedFields).
    /// </summary>
    public class PhotoInfo : MediaItemInfoBase
    {
        /// <summary>
        /// Assigning one of the fields below never sets its flag here; a change counts as local
        /// only when the caller also marks it in DirtyFields.
        /// </summary>
        public PhotoFields DirtyFields;
        public PhotoFields SupportedFields;

        public int Size;
        public Guid Guid;
        public int Version;
        public int LastDerivativeVer;
        public string Occasion;
        public int StarRating;
        public string AppName;
        /// <summary>
        /// Authors, Keywords, People and PhotoTags start as null, not empty, since nothing here
        /// creates them.
        /// </summary>
        public string[] Authors;
        public string CameraManuf;
        public string CameraModel;
        public string Comment;
        public string Copyright;
        public string DateTaken;
        public string Format;
        public string[] Keywords;
        public string Subject;
        public string Title;
        public string Altitude;
        public ushort AltitudeRef;
        public string Latitude;
        public string Longitude;
        public ushort ColorSpace;
        public ushort Compression;
        public int Height;
        public int Width;
        public string HorizontalResolution;
        public string VerticalResolution;
        public string Aperture;
        public double Brightness;
        public string CameraSerialNumber;
        public ushort Contrast;
        public string DigitalZoom;
        public string EXIFVersion;
        public string ExposureBias;
        public ushort ExposureProgram;
        public string ExposureTime;
        public string Flash;
        public string FNumber;
        public string FocalLength;
        public ushort FocalLength35mm;
        public ushort ISOSpeed;
        public ushort LightSource;
        public ushort MeteringMode;
        public ushort Orientation;
        public ushort Saturation;
        public ushort Sharpness;
        public string ShutterSpeed;
        public ushort WhiteBalance;
        public string[] People;
        public string LocationCountry;
        public string LocationState;
        public string LocationCity;
        public string LocationPlaceName;
        public PhotoTag[] PhotoTags;

        /// <summary>
        /// Only the id and pubUriPart go to the base; every other field keeps its default (null,
        /// zero or an empty Guid) until set.
        /// </summary>
        public PhotoInfo(string id, string pubUriPart) : base(id, pubUriPart)
        {
        }

        /// <summary>
        /// Returns the base field s_ID as it stands; this class adds no id logic.
        /// </summary>
        public override string ID
        {
            get { return s_ID; }
        }
    }

    /// <summary>
    /// A tag placed on a photo.
    /// </summary>
    public class PhotoTag
    {
    }
}
