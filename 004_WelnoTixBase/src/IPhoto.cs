using System;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;

namespace WelnoTix.Base
{
    /// <summary>
    /// A photo item that also reports progress for its own long-running operations.
    /// </summary>
    public interface IPhoto : IItem, IActivityReporter
    {
        string FileExtension { get; set; }

        Guid Guid { get; set; }

        /// <summary>
        /// Together with LastDerivativeVer, this tracks which edit version a derived copy came
        /// from.
        /// </summary>
        int Version { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        int LastDerivativeVer { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        string Occasion { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        int StarRating { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        ObservableCollection<string> People { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        string LocationCountry { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        string LocationState { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        string LocationCity { get; set; }

        /// <summary>
        /// WelnoTix Metadata
        /// </summary>
        string LocationPlaceName { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string AppName { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        ObservableCollection<string> Authors { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string CameraManuf { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string CameraModel { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Copyright { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string DateTaken { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Format { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        ObservableCollection<string> Keywords { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Subject { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Altitude { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 AltitudeRef { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Latitude { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Longitude { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 ColorSpace { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 Compression { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        int Height { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string HorizontalResolution { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string VerticalResolution { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Aperture { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        double Brightness { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string CameraSerialNumber { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 Contrast { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string DigitalZoom { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string EXIFVersion { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string ExposureBias { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 ExposureProgram { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string ExposureTime { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string Flash { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string FNumber { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string FocalLength { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 FocalLength35mm { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 ISOSpeed { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 LightSource { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 MeteringMode { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 Orientation { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 Saturation { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 Sharpness { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        string ShutterSpeed { get; set; }

        /// <summary>
        /// Microsoft.Photo Metadata
        /// </summary>
        System.UInt16 WhiteBalance { get; set; }

        /// <summary>
        /// Policy flags that the save methods below can consult.
        /// </summary>
        bool ShouldPromptOverWrite { get; set; }

        bool ShouldSupportTransparency { get; set; }

        /// <summary>
        /// Local copy lifecycle: create it, keep it in sync with the source, then delete it.
        /// </summary>
        void GetLocalCopy();
        
        void SyncLocalcopy();

        void DeleteLocalCopy();

        /// <summary>
        /// Writes pixel data. Metadata is saved separately through SavemetaData.
        /// </summary>
        void SavePhoto(BitmapSource bs);

        void LoadMetaData();

        void SavemetaData();
    }
}
