/*
 * Reads image metadata into an IPhoto by decoding the file with WPF's BitmapDecoder and querying
 * the first frame's BitmapMetadata field by field. The query strings come from a MetadataPaths
 * object, whose constructor picks a set of paths by the file type's extensions, with one
 * MetadataPath per field. For most fields LoadMetaData tries the EXIF path first and falls back to
 * the XMP path; a few custom and location fields have only an XMP path. Missing or unreadable
 * values become empty strings or zero, and a failure to open or decode the file leaves pInfo's
 * remaining fields as they were.
 */
namespace WelnoTix.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Media.Imaging;
    using System.Collections.ObjectModel;
    using Diag = System.Diagnostics.Debug;

    /// <summary>
    /// Method for reading/writing metadata tags from media files.
    /// </summary>
    public class MetaTagHandler
    {
        /// <summary>
        /// Fills pInfo in a fixed order: basic BitmapMetadata properties first, then pixel size,
        /// then one query per extra field. Nothing is returned. If an exception reaches the outer
        /// catch, the fields already written keep their new values and every later field keeps
        /// whatever pInfo held before.
        /// </summary>
        public static void LoadMetaData(string filePath, ref IPhoto pInfo)
        {
            // d is declared outside the try so that the finally block can reach it.
            BitmapDecoder d = null;
            try
            {
                // BitmapCacheOption.OnLoad makes the decoder read the whole image when it is
                // created. The Uri constructor needs an absolute path, so a relative path throws
                // here and lands in the outer catch.
                d = BitmapDecoder.Create(new Uri(filePath), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                // Only the first frame is read. A file with no frames throws here, and the outer
                // catch ends the method.
                BitmapFrame thumb = d.Frames[0];
                // The as-cast gives null when the frame carries no BitmapMetadata, and the method
                // then returns with pInfo untouched.
                BitmapMetadata bmd = thumb.Metadata as BitmapMetadata;
                if (bmd == null)
                    return;

                // Each simple string property maps null to an empty string, so these fields always
                // end up with non-null text once this point is passed.
                pInfo.AppName = bmd.ApplicationName == null ? "" : bmd.ApplicationName;
                // The Author list is copied into a new ObservableCollection. When the file has no
                // authors, pInfo.Authors keeps its earlier value rather than being cleared.
                ReadOnlyCollection<string> featureList = bmd.Author;
                if (featureList != null)
                {
                    ObservableCollection<string> temp = new ObservableCollection<string>();
                    foreach (string s in featureList)
                    {
                        temp.Add(s);
                    }
                    pInfo.Authors = temp;
                }
                pInfo.CameraManuf = bmd.CameraManufacturer == null ? "" : bmd.CameraManufacturer;
                pInfo.CameraModel = bmd.CameraModel == null ? "" : bmd.CameraModel;
                pInfo.Comment = bmd.Comment == null ? "" : bmd.Comment;
                pInfo.Copyright = bmd.Copyright == null ? "" : bmd.Copyright;
                pInfo.DateTaken = bmd.DateTaken == null ? "" : bmd.DateTaken;
                pInfo.Format = bmd.Format == null ? "" : bmd.Format;
                // Keywords with a Location: or Occasion: prefix go to their own fields with the
                // prefix removed, and are left out of the keyword list. For example,
                // "Location:Harbor" sets LocationPlaceName to "Harbor", while "sunset" stays a
                // keyword. If several keywords share a prefix, the last one wins.
                featureList = bmd.Keywords;
                if (featureList != null)
                {
                    ObservableCollection<string> temp = new ObservableCollection<string>();
                    foreach (string s in featureList)
                    {
                        if (s.StartsWith("Location:"))
                            pInfo.LocationPlaceName = s.Remove(0, "Location:".Length);
                        else if (s.StartsWith("Occasion:"))
                            pInfo.Occasion = s.Remove(0, "Occasion:".Length);
                        else
                            temp.Add(s);

                        // This assignment runs once per keyword, so an empty keyword list leaves
                        // pInfo.Keywords unchanged. Otherwise Keywords ends up as the collection
                        // of keywords that had no prefix.
                        pInfo.Keywords = temp;
                    }
                }
                // Rating is an int on BitmapMetadata, so it is copied without a null check.
                pInfo.StarRating = bmd.Rating;
                pInfo.Subject = bmd.Subject == null ? "" : bmd.Subject;
                pInfo.Title = bmd.Title == null ? "" : bmd.Title;
                // Height and Width come from the frame's pixel dimensions, not from metadata, so
                // they are filled for any image that decodes.
                pInfo.Height = thumb.PixelHeight;
                pInfo.Width = thumb.PixelWidth;

                // The MediaFileType chosen for this path supplies the query strings used by every
                // lookup below.
                MediaFileType mft = MediaFileType.GetMediaFileTypeForFile(filePath);
                Object o = null;

                // Every lookup from here follows one pattern. It queries the EXIF path and tries
                // the XMP path when that returns null. Any exception, such as a query the
                // container does not support or a null query string, becomes a null result, so one
                // bad field does not stop the rest.
                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.GPSAltitude.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.GPSAltitude.XMP);
                }
                catch
                {
                    o = null;
                }
                // Text fields take ToString of whatever object the query returned, so the stored
                // text is that type's default string form, not a formatted number.
                pInfo.Altitude = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.GPSAltitudeRef.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.GPSAltitudeRef.XMP);
                }
                catch
                {
                    o = null;
                }
                // Numeric fields unbox straight to UInt16 and use 0 when nothing was found. The
                // unboxing sits outside the inner try, so a value stored as another type throws to
                // the outer catch and no later field is filled.
                pInfo.AltitudeRef = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.GPSLatitude.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.GPSLatitude.XMP);
                }
                catch
                {
                    o = null;
                }
                // Latitude and longitude are kept as the raw ToString text of the queried value;
                // no separate reference field is read for them.
                pInfo.Latitude = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.GPSLongitude.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.GPSLongitude.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.Longitude = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.ColorSpace.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.ColorSpace.XMP);
                }
                catch
                {
                    o = null;
                }
                // ColorSpace and Compression are stored as UInt16 codes, unlike the resolutions
                // below, which are stored as text.
                pInfo.ColorSpace = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Compression.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Compression.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.Compression = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.HorizontalResolution.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.HorizontalResolution.XMP);
                }
                catch
                {
                    o = null;
                }
                // Both resolution values are stored as ToString text, with an empty string when
                // absent.
                pInfo.HorizontalResolution = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.VerticalResolution.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.VerticalResolution.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.VerticalResolution = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Aperture.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Aperture.XMP);
                }
                catch
                {
                    o = null;
                }
                // Aperture is kept as text, so a caller that needs a number must parse it.
                pInfo.Aperture = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Brightness.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Brightness.XMP);
                }
                catch
                {
                    o = null;
                }
                // Brightness unboxes to double with 0.00 as its default; it is the only
                // floating-point field filled in this method.
                pInfo.Brightness = o == null ? 0.00 : (double)o;

                // The camera serial number is looked up through its XMP path alone, with no EXIF
                // attempt, and the result is cast to string instead of being converted with
                // ToString.
                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.CameraSerialNumber.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.CameraSerialNumber = o == null ? "" : (string)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Contrast.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Contrast.XMP);
                }
                catch
                {
                    o = null;
                }
                // Contrast follows the UInt16 pattern, so a missing value and a stored 0 look the
                // same to callers.
                pInfo.Contrast = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.DigitalZoom.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.DigitalZoom.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.DigitalZoom = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.EXIFVersion.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.EXIFVersion.XMP);
                }
                catch
                {
                    o = null;
                }
                // The EXIF version is kept as ToString text of whatever object the query returns.
                pInfo.EXIFVersion = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.ExposureBias.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.ExposureBias.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.ExposureBias = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.ExposureProgram.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.ExposureProgram.XMP);
                }
                catch
                {
                    o = null;
                }
                // ExposureProgram reads the ExposureProgram path set in MetadataPaths, and 0
                // stands for absent.
                pInfo.ExposureProgram = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.ExposureTime.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.ExposureTime.XMP);
                }
                catch
                {
                    o = null;
                }
                // Exposure time, flash, f-number and focal length are all kept as ToString text
                // with an empty default.
                pInfo.ExposureTime = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Flash.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Flash.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.Flash = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.FNumber.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.FNumber.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.FNumber = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.FocalLength.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.FocalLength.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.FocalLength = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.FocalLengthInFilm.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.FocalLengthInFilm.XMP);
                }
                catch
                {
                    o = null;
                }
                // The FocalLengthInFilm path fills the FocalLength35mm property; the two names
                // differ between MetadataPaths and IPhoto.
                pInfo.FocalLength35mm = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.ISOSpeed.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.ISOSpeed.XMP);
                }
                catch
                {
                    o = null;
                }
                // ISO speed, light source and metering mode share the UInt16 pattern with 0 as the
                // default.
                pInfo.ISOSpeed = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.LightSource.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.LightSource.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.LightSource = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.MeteringMode.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.MeteringMode.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.MeteringMode = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Orientation.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Orientation.XMP);
                }
                catch
                {
                    o = null;
                }
                // Orientation is stored as the raw UInt16 code; the image is not rotated here.
                pInfo.Orientation = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Saturation.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Saturation.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.Saturation = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Sharpness.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.Sharpness.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.Sharpness = o == null ? (UInt16)0 : (UInt16)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.ShutterSpeed.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.ShutterSpeed.XMP);
                }
                catch
                {
                    o = null;
                }
                // ShutterSpeed uses a direct string cast, unlike the other text fields, which call
                // ToString.
                pInfo.ShutterSpeed = o == null ? "" : (string)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.WhiteBalance.EXIF);
                    if (o == null)
                        o = bmd.GetQuery(mft.MetadataPaths.WhiteBalance.XMP);
                }
                catch
                {
                    o = null;
                }
                // WhiteBalance is the last field read through the EXIF-then-XMP pattern; every
                // field after it uses an XMP path only.
                pInfo.WhiteBalance = o == null ? (UInt16)0 : (UInt16)o;

                // People is read only from XMP. It is copied only when the query returns a
                // ReadOnlyCollection<string>; any other result, including null, leaves
                // pInfo.People unchanged.
                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.People.XMP);
                }
                catch
                {
                    o = null;
                }
                if (o != null && o is ReadOnlyCollection<string>)
                {
                    featureList = (ReadOnlyCollection<string>)o;
                    ObservableCollection<string> temp = new ObservableCollection<string>();
                    foreach (string s in featureList)
                    {
                        temp.Add(s);
                    }
                    pInfo.People = temp;
                }

                // The three location parts have XMP paths only. When MetadataPaths leaves them
                // unset, the query fails, the catch gives null, and the field becomes an empty
                // string.
                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.LocationCountry.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.LocationCountry = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.LocationState.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.LocationState = o == null ? "" : o.ToString();

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.LocationCity.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.LocationCity = o == null ? "" : o.ToString();

                // The Guid is parsed from the XMP text. A missing value, a value that is not a
                // string, or a string the Guid constructor rejects all leave pInfo.Guid unchanged.
                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Guid.XMP);
                }
                catch
                {
                    o = null;
                }
                if (o != null)
                {
                    try
                    {
                        pInfo.Guid = new Guid((string)o);
                    }
                    catch
                    {
                        o = null;
                    }
                }

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.Version.XMP);
                }
                catch
                {
                    o = null;
                }
                // Version and LastDerivativeVer unbox to int, with 0 when the query returns
                // nothing; like the UInt16 fields, the unboxing is outside the inner try.
                pInfo.Version = o == null ? 0 : (int)o;

                try
                {
                    o = bmd.GetQuery(mft.MetadataPaths.LastDerivativeVer.XMP);
                }
                catch
                {
                    o = null;
                }
                pInfo.LastDerivativeVer = o == null ? 0 : (int)o;
            }
            catch
            {
                // It failed because it is not a camera raw or jpeg file and is intentionally trying to get photo info
                // From a different file type.  If it is not able to get/create a BitmapMetaData object
                // pInfo is just left with empty meta data values.
            }
            finally
            {
                d = null;
            }
        }

        internal static void WriteMetaData(IPhoto pInfo, string filePath)
        {
        }
    }

    /// <summary>
    /// Holds, for one media file type, the query strings that LoadMetaData uses for each field,
    /// with one MetadataPath per field. Only the constructor sets the fields, and the getters
    /// expose them read-only.
    /// </summary>
    public class MetadataPaths
    {
        private MetadataPath m_GPSAlt;
        private MetadataPath m_GPSAltRef;
        private MetadataPath m_GPSLat;
        private MetadataPath m_GPSLong;
        private MetadataPath m_ColorSpace;
        private MetadataPath m_Compression;
        private MetadataPath m_HorizontalResolution;
        private MetadataPath m_VerticalResolution;
        private MetadataPath m_Aperture;
        private MetadataPath m_Brightness;
        private MetadataPath m_CameraSerialNumber;
        private MetadataPath m_Contrast;
        private MetadataPath m_DigitalZoom;
        private MetadataPath m_EXIFVersion;
        private MetadataPath m_ExposureBias;
        private MetadataPath m_ExposureProgram;
        private MetadataPath m_ExposureTime;
        private MetadataPath m_Flash;
        private MetadataPath m_FNumber;
        private MetadataPath m_FocalLength;
        private MetadataPath m_FocalLengthInFilm;
        private MetadataPath m_ISOSpeed;
        private MetadataPath m_LightSource;
        private MetadataPath m_MeteringMode;
        private MetadataPath m_Orientation;
        private MetadataPath m_Saturation;
        private MetadataPath m_Sharpness;
        private MetadataPath m_ShutterSpeed;
        private MetadataPath m_WhiteBalance;
        private MetadataPath m_Guid;
        private MetadataPath m_Version;
        private MetadataPath m_LastDerivativeVer;
        private MetadataPath m_LocationCountry;
        private MetadataPath m_LocationState;
        private MetadataPath m_LocationCity;
        private MetadataPath m_People;

        /// <summary>
        /// Uses the first extension test that matches, checked in the order jpg, png, tif. For png,
        /// and for a type that matches none of them, nothing is assigned, so every field keeps the
        /// default MetadataPath, whose three strings are null.
        /// </summary>
        internal MetadataPaths(MediaFileType mft)
        {
            if (mft.Extensions.Contains("jpg"))
            {
                // Arguments go in the order policy name, EXIF query, XMP query. EXIF queries use
                // WIC's query syntax, where {ushort=N} addresses a numeric tag inside the block
                // named before it; XMP queries name a namespace prefix and a property.
                m_GPSAlt = new MetadataPath("System.GPS.Altitude", @"/app1/ifd/gps/{ushort=6}", "/xmp/exif:GPSAltitude");
                m_GPSAltRef = new MetadataPath("System.GPS.AltitudeRef", @"/app1/ifd/gps/{ushort=5}", "/xmp/exif:GPSAltitudeRef");
                m_GPSLat = new MetadataPath("System.GPS.Latitude", @"/app1/ifd/gps/{ushort=2}", "/xmp/exif:GPSLatitude");
                m_GPSLong = new MetadataPath("System.GPS.Longitude", @"/app1/ifd/gps/{ushort=4}", "/xmp/exif:GPSLongitude");
                m_ColorSpace = new MetadataPath("System.Image.ColorSpace", @"/app1/ifd/exif/{ushort=40961}", "/xmp/exif:ColorSpace");
                m_Compression = new MetadataPath("System.Image.Compression", @"/app1/ifd/{ushort=259}", "/xmp/tiff:Compression");
                m_HorizontalResolution = new MetadataPath("System.Image.HorizontalResolution", @"/app1/ifd/{ushort=282}", "/xmp/tiff:XResolution");
                m_VerticalResolution = new MetadataPath("System.Image.VerticalResolution", @"/app1/ifd/{ushort=283}", "/xmp/tiff:YResolution");
                m_Aperture = new MetadataPath("System.Photo.Aperture", @"/app1/ifd/exif/{ushort=37378}", "/xmp/exif:ApertureValue");
                m_Brightness = new MetadataPath("System.Photo.Brightness", @"/app1/ifd/exif/{ushort=37379}", "/xmp/exif:BrightnessValue");
                m_CameraSerialNumber = new MetadataPath("System.Photo.CameraSerialNumber", @"/xmp/MicrosoftPhoto:CameraSerialNumber", "");
                m_Contrast = new MetadataPath("System.Photo.Contrast", @"/app1/ifd/exif/{ushort=41992}", "/xmp/exif:Contrast");
                m_DigitalZoom = new MetadataPath("System.Photo.DigitalZoom", @"/app1/ifd/exif/{ushort=41988}", "/xmp/exif:DigitalZoomRatio");
                m_EXIFVersion = new MetadataPath("System.Photo.EXIFVersion", @"/app1/ifd/exif/{ushort=36864}", "/xmp/exif:ExifVersion");
                m_ExposureBias = new MetadataPath("System.Photo.ExposureBias", @"/app1/ifd/exif/{ushort=37380}", "/xmp/exif:ExposureBiasValue");
                m_ExposureTime = new MetadataPath("System.Photo.ExposureTime", @"/app1/ifd/exif/{ushort=33434}", "/xmp/exif:ExposureTime");
                m_ExposureProgram = new MetadataPath("System.Photo.ProgramMode", @"/app1/ifd/exif/{ushort=34850}", "/xmp/exif:ExposureProgram");
                m_Flash = new MetadataPath("System.Photo.Flash", @"/app1/ifd/exif/{ushort=37385}", @"/xmp/<xmpstruct>exif:Flash");
                m_FNumber = new MetadataPath("System.Photo.FNumber", @"/app1/ifd/exif/{ushort=33437}", @"/xmp/exif:FNumber");
                m_FocalLength = new MetadataPath("System.Photo.FocalLength", @"/app1/ifd/exif/{ushort=37386}", "/xmp/exif:FocalLength");
                m_FocalLengthInFilm = new MetadataPath("System.Photo.FocalLengthInFilm", @"/app1/ifd/exif/{ushort=41989}", "/xmp/exif:FocalLengthIn35mmFilm");
                m_ISOSpeed = new MetadataPath("System.Photo.ISOSpeed", @"/app1/ifd/exif/{ushort=34855}", "/xmp/exif:ISOSpeed");
                m_LightSource = new MetadataPath("System.Photo.LightSource", @"/app1/ifd/exif/{ushort=37384}", "/xmp/exif:LightSource");
                m_MeteringMode = new MetadataPath("System.Photo.MeteringMode", @"/app1/ifd/exif/{ushort=37383}", "/xmp/exif:MeteringMode");
                m_Orientation = new MetadataPath("System.Photo.Orientation", @"/app1/ifd/{ushort=274}", "/xmp/tiff:Orientation");
                m_Saturation = new MetadataPath("System.Photo.Saturation", @"/app1/ifd/exif/{ushort=41993}", "/xmp/exif:Saturation");
                m_Sharpness = new MetadataPath("System.Photo.Sharpness", @"/app1/ifd/exif/{ushort=41994}", "/xmp/exif:Sharpness");
                m_ShutterSpeed = new MetadataPath("System.Photo.ShutterSpeed", @"/app1/ifd/exif/{ushort=37377}", "/xmp/exif:ShutterSpeedValue");
                m_WhiteBalance = new MetadataPath("System.Photo.WhiteBalance", @"/app1/ifd/exif/{ushort=41987}", "/xmp/exif:WhiteBalance");

                // These entries have no policy name and no EXIF path. Only the XMP query is set,
                // and LoadMetaData reads them through XMP alone.
                m_Guid = new MetadataPath(null, null, @"/xmp/http\\:\\/\\/ns.welnotix.com\\/photometadata\\/1.0\\/:Guid");
                m_Version = new MetadataPath(null, null, @"/xmp/http\\:\\/\\/ns.welnotix.com\\/photometadata\\/1.0\\/:Ver");
                m_LastDerivativeVer = new MetadataPath(null, null, @"/xmp/http\\:\\/\\/ns.welnotix.com\\/photometadata\\/1.0\\/:LastChildVer");
                m_LocationCountry = new MetadataPath(null, null, @"/xmp/photoshop:Country");
                m_LocationState = new MetadataPath(null, null, @"/xmp/photoshop:State");
                m_LocationCity = new MetadataPath(null, null, @"/xmp/photoshop:City");
                m_People = new MetadataPath(null, null, @"/xmp/http\\:\\/\\/ns.microsoft.com\\/photo\\/1.2\\/:People");
            }
            else if (mft.Extensions.Contains("png"))
            {
                // Spec hasn't been hashed out well, no MS hooks
            }
            else if (mft.Extensions.Contains("tif"))
            {
                // The tif branch repeats the jpg EXIF and XMP paths. It sets none of the XMP-only
                // entries (Guid, Version, LastDerivativeVer, the location parts, People), so for
                // tif files those lookups fail and LoadMetaData leaves empty, zero or unchanged
                // values.
                m_GPSAlt = new MetadataPath("System.GPS.Altitude", @"/app1/ifd/gps/{ushort=6}", "/xmp/exif:GPSAltitude");
                m_GPSAltRef = new MetadataPath("System.GPS.AltitudeRef", @"/app1/ifd/gps/{ushort=5}", "/xmp/exif:GPSAltitudeRef");
                m_GPSLat = new MetadataPath("System.GPS.Latitude", @"/app1/ifd/gps/{ushort=2}", "/xmp/exif:GPSLatitude");
                m_GPSLong = new MetadataPath("System.GPS.Longitude", @"/app1/ifd/gps/{ushort=4}", "/xmp/exif:GPSLongitude");
                m_ColorSpace = new MetadataPath("System.Image.ColorSpace", @"/app1/ifd/exif/{ushort=40961}", "/xmp/exif:ColorSpace");
                m_Compression = new MetadataPath("System.Image.Compression", @"/app1/ifd/{ushort=259}", "/xmp/tiff:Compression");
                m_HorizontalResolution = new MetadataPath("System.Image.HorizontalResolution", @"/app1/ifd/{ushort=282}", "/xmp/tiff:XResolution");
                m_VerticalResolution = new MetadataPath("System.Image.VerticalResolution", @"/app1/ifd/{ushort=283}", "/xmp/tiff:YResolution");
                m_Aperture = new MetadataPath("System.Photo.Aperture", @"/app1/ifd/exif/{ushort=37378}", "/xmp/exif:ApertureValue");
                m_Brightness = new MetadataPath("System.Photo.Brightness", @"/app1/ifd/exif/{ushort=37379}", "/xmp/exif:BrightnessValue");
                m_CameraSerialNumber = new MetadataPath("System.Photo.CameraSerialNumber", @"/xmp/MicrosoftPhoto:CameraSerialNumber", "");
                m_Contrast = new MetadataPath("System.Photo.Contrast", @"/app1/ifd/exif/{ushort=41992}", "/xmp/exif:Contrast");
                m_DigitalZoom = new MetadataPath("System.Photo.DigitalZoom", @"/app1/ifd/exif/{ushort=41988}", "/xmp/exif:DigitalZoomRatio");
                m_EXIFVersion = new MetadataPath("System.Photo.EXIFVersion", @"/app1/ifd/exif/{ushort=36864}", "/xmp/exif:ExifVersion");
                m_ExposureBias = new MetadataPath("System.Photo.ExposureBias", @"/app1/ifd/exif/{ushort=37380}", "/xmp/exif:ExposureBiasValue");
                m_ExposureTime = new MetadataPath("System.Photo.ExposureTime", @"/app1/ifd/exif/{ushort=33434}", "/xmp/exif:ExposureTime");

                m_ExposureProgram = new MetadataPath("System.Photo.ProgramMode", @"/app1/ifd/exif/{ushort=34850}", "/xmp/exif:ExposureProgram");

                m_Flash = new MetadataPath("System.Photo.Flash", @"/app1/ifd/exif/{ushort=37385}", @"/xmp/<xmpstruct>exif:Flash");
                m_FNumber = new MetadataPath("System.Photo.FNumber", @"/app1/ifd/exif/{ushort=33437}", @"/xmp/exif:FNumber");
                m_FocalLength = new MetadataPath("System.Photo.FocalLength", @"/app1/ifd/exif/{ushort=37386}", "/xmp/exif:FocalLength");
                m_FocalLengthInFilm = new MetadataPath("System.Photo.FocalLengthInFilm", @"/app1/ifd/exif/{ushort=41989}", "/xmp/exif:FocalLengthIn35mmFilm");
                m_ISOSpeed = new MetadataPath("System.Photo.ISOSpeed", @"/app1/ifd/exif/{ushort=34855}", "/xmp/exif:ISOSpeed");
                m_LightSource = new MetadataPath("System.Photo.LightSource", @"/app1/ifd/exif/{ushort=37384}", "/xmp/exif:LightSource");
                m_MeteringMode = new MetadataPath("System.Photo.MeteringMode", @"/app1/ifd/exif/{ushort=37383}", "/xmp/exif:MeteringMode");
                m_Orientation = new MetadataPath("System.Photo.Orientation", @"/app1/ifd/{ushort=274}", "/xmp/tiff:Orientation");
                m_Saturation = new MetadataPath("System.Photo.Saturation", @"/app1/ifd/exif/{ushort=41993}", "/xmp/exif:Saturation");
                m_Sharpness = new MetadataPath("System.Photo.Sharpness", @"/app1/ifd/exif/{ushort=41994}", "/xmp/exif:Sharpness");
                m_ShutterSpeed = new MetadataPath("System.Photo.ShutterSpeed", @"/app1/ifd/exif/{ushort=37377}", "/xmp/exif:ShutterSpeedValue");
                m_WhiteBalance = new MetadataPath("System.Photo.WhiteBalance", @"/app1/ifd/exif/{ushort=41987}", "/xmp/exif:WhiteBalance");
            }
        }

        /// <summary>
        /// Each getter returns its field as the constructor left it. For a field the chosen branch
        /// skipped, that is a default MetadataPath with null strings.
        /// </summary>
        public MetadataPath GPSAltitude
        {
            get
            {
                return m_GPSAlt;
            }
        }

        public MetadataPath GPSAltitudeRef
        {
            get
            {
                return m_GPSAltRef;
            }
        }

        public MetadataPath GPSLatitude
        {
            get
            {
                return m_GPSLat;
            }
        }

        public MetadataPath GPSLongitude
        {
            get
            {
                return m_GPSLong;
            }
        }

        public MetadataPath ColorSpace
        {
            get
            {
                return m_ColorSpace;
            }
        }

        public MetadataPath Compression
        {
            get
            {
                return m_Compression;
            }
        }

        public MetadataPath HorizontalResolution
        {
            get
            {
                return m_HorizontalResolution;
            }
        }

        public MetadataPath VerticalResolution
        {
            get
            {
                return m_VerticalResolution;
            }
        }

        public MetadataPath Aperture
        {
            get
            {
                return m_Aperture;
            }
        }

        public MetadataPath Brightness
        {
            get
            {
                return m_Brightness;
            }
        }

        public MetadataPath CameraSerialNumber
        {
            get
            {
                return m_CameraSerialNumber;
            }
        }

        public MetadataPath Contrast
        {
            get
            {
                return m_Contrast;
            }
        }

        public MetadataPath DigitalZoom
        {
            get
            {
                return m_DigitalZoom;
            }
        }

        public MetadataPath EXIFVersion
        {
            get
            {
                return m_EXIFVersion;
            }
        }

        public MetadataPath ExposureBias
        {
            get
            {
                return m_ExposureBias;
            }
        }

        public MetadataPath ExposureProgram
        {
            get
            {
                return m_ExposureProgram;
            }
        }

        public MetadataPath ExposureTime
        {
            get
            {
                return m_ExposureTime;
            }
        }

        public MetadataPath Flash
        {
            get
            {
                return m_Flash;
            }
        }

        public MetadataPath FNumber
        {
            get
            {
                return m_FNumber;
            }
        }

        public MetadataPath FocalLength
        {
            get
            {
                return m_FocalLength;
            }
        }

        public MetadataPath FocalLengthInFilm
        {
            get
            {
                return m_FocalLengthInFilm;
            }
        }

        public MetadataPath ISOSpeed
        {
            get
            {
                return m_ISOSpeed;
            }
        }

        public MetadataPath LightSource
        {
            get
            {
                return m_LightSource;
            }
        }

        public MetadataPath MeteringMode
        {
            get
            {
                return m_MeteringMode;
            }
        }

        public MetadataPath Orientation
        {
            get
            {
                return m_Orientation;
            }
        }

        public MetadataPath Saturation
        {
            get
            {
                return m_Saturation;
            }
        }

        public MetadataPath Sharpness
        {
            get
            {
                return m_Sharpness;
            }
        }

        public MetadataPath ShutterSpeed
        {
            get
            {
                return m_ShutterSpeed;
            }
        }

        public MetadataPath WhiteBalance
        {
            get
            {
                return m_WhiteBalance;
            }
        }

        /// <summary>
        /// Guid, Version, LastDerivativeVer, the location parts and People are set only in the jpg
        /// branch, so for any other type these getters return default paths.
        /// </summary>
        public MetadataPath Guid
        {
            get
            {
                return m_Guid;
            }
        }

        public MetadataPath Version
        {
            get
            {
                return m_Version;
            }
        }

        public MetadataPath LastDerivativeVer
        {
            get
            {
                return m_LastDerivativeVer;
            }
        }

        public MetadataPath LocationCountry
        {
            get
            {
                return m_LocationCountry;
            }
        }

        public MetadataPath LocationState
        {
            get
            {
                return m_LocationState;
            }

        }
        public MetadataPath LocationCity
        {
            get
            {
                return m_LocationCity;
            }
        }

        public MetadataPath People
        {
            get
            {
                return m_People;
            }
        }
    }

    /// <summary>
    /// An immutable set of query strings for one metadata field, set only by the constructor.
    /// default(MetadataPath) has all three strings null, which is what MetadataPaths keeps for any
    /// field its constructor skips.
    /// </summary>
    public struct MetadataPath
    {
        private string s_XMP;
        private string s_EXIF;
        private string s_MSPolicyName;

        public string XMP
        {
            get
            {
                return s_XMP;
            }
        }

        public string EXIF
        {
            get
            {
                return s_EXIF;
            }
        }

        /// <summary>
        /// MSPolicyName keeps the first constructor argument; LoadMetaData reads only the EXIF and
        /// XMP strings.
        /// </summary>
        public string MSPolicyName
        {
            get
            {
                return s_MSPolicyName;
            }
        }

        /// <summary>
        /// The parameter order is (msp, exif, xmp), not the order the fields are declared in, so
        /// callers must pass the EXIF path before the XMP path.
        /// </summary>
        public MetadataPath(string msp, string exif, string xmp)
        {
            s_MSPolicyName = msp;
            s_EXIF = exif;
            s_XMP = xmp;
        }
    }
}
