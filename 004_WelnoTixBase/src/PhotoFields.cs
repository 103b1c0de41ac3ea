/*
 * Long-backed flags choosing which photo metadata fields to act on, one bit per field from Size at
 * bit 0 to PhotoTags at bit 53; combine with | and test with &.
 */
namespace WelnoTix.Base
{
    [System.Flags]
    public enum PhotoFields : long
    {
        None = 0,
        
        Size = 1 << 0,
        
        Guid = 1 << 1,
        
        Version = 1 << 2,
        
        LastDerivedVer = 1 << 3,
        
        Occasion = 1 << 4,
        
        StarRating = 1 << 5,
       
        AppName = 1 << 6,
        
        Authors = 1 << 7,
        
        CameraManufacturer = 1 << 8,
        
        CameraModel = 1 << 9,
        
        Comment = 1 << 10,
        
        Copyright = 1 << 11,
        
        DateTaken = 1 << 12,
        
        Format = 1 << 13,
        
        Keywords = 1 << 14,
        
        Subject = 1 << 15,
        
        Title = 1 << 16,

        Altitude = 1 << 17,
        
        AltitudeRef = 1 << 18,
        
        Latitude = 1 << 19,
        
        Longitude = 1 << 20,
        
        ColorSpace = 1 << 21,
        
        Compression = 1 << 22,
        
        HResolution = 1 << 23,
        
        VResolution = 1 << 24,
        
        Width = 1 << 25,
        
        Height = 1 << 26,
        
        Aperture = 1 << 27,
        
        Brightness = 1 << 28,
        
        CameraSerialNo = 1 << 29,
        
        Contrast = 1 << 30,
        
        /// <summary>
        /// The (long) cast is needed from here on: in int, 1 &lt;&lt; 31 is int.MinValue, which
        /// widens to a negative long with bits 31 to 63 set, and 1 &lt;&lt; 32 shifts by 32 mod 32
        /// = 0, giving 1, the same as Size.
        /// </summary>
        DigitalZoom = (long)1 << 31,
        
        EXIFVersion = (long)1 << 32,
        
        ExposureBias = (long)1 << 33,
        
        ExposureProgram = (long)1 << 34,
        
        ExposureTime = (long)1 << 35,
        
        Flash = (long)1 << 36,
        
        FNumber = (long)1 << 37,
        
        FocalLength = (long)1 << 38,
        
        FocalLengthIn35mmFilm = (long)1 << 39,
        
        ISOSpeed = (long)1 << 40,
        
        LightSource = (long)1 << 41,
        
        MeteringMode = (long)1 << 42,
        
        Orientation = (long)1 << 43,
        
        Saturation = (long)1 << 44,
        
        Sharpness = (long)1 << 45,
        
        ShutterSpeed = (long)1 << 46,
        
        WhiteBalance = (long)1 << 47,

        People = (long)1 << 48,

        LocationCountry = (long)1 << 49,

        LocationState = (long)1 << 50,

        LocationCity = (long)1 << 51,

        LocationPlace = (long)1 << 52,

        PhotoTags = (long)1 << 53,
        
        /// <summary>
        /// long.MaxValue sets bits 0 through 62, so it covers every field above while leaving the
        /// sign bit clear.
        /// </summary>
        All = long.MaxValue,
    }
}
