/*
 * Holds photo metadata and download progress, and reports that progress as an IActivityReporter.
 * Most metadata properties are plain pass-throughs to protected fields that subclasses fill, and
 * the load, save and local-copy methods do nothing until overridden. A subclass sets
 * DownloadStartTime, then DownloadSize, then DownloadAmount repeatedly. Each DownloadAmount set
 * raises PropertyChanged for the derived display strings, which subscribers read back.
 * ProgressRate stores its computed rate in d_Rate and EstTimeToComplete reuses that stored value,
 * so the estimate depends on ProgressRate having been read first. Subscribers to ActionComplete
 * and PropertyChanged are kept in delegate fields updated by compare-and-swap loops.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace WelnoTix.Base
{
    public abstract class PhotoBase : Item, IPhoto
    {
        #region " Fields "
        /// <summary>
        /// Metadata text fields start as empty strings rather than null, so their getters return ""
        /// until a subclass assigns a value.
        /// </summary>
        protected string s_LocationCountry = "";
        protected string s_LocationState = "";
        protected string s_LocationCity = "";
        protected string s_LocationPlaceName = "";
        protected string s_AppName = "";
        protected string s_CameraManuf = "";
        protected string s_CameraModel = "";
        protected string s_Comment = "";
        protected string s_Copyright = "";
        protected string s_DateTaken = "";
        protected string s_Format = "";
        protected string s_Subject = "";
        protected string s_Title = "";
        protected string s_Altitude = "";
        protected string s_Latitude = "";
        protected string s_Longitude = "";
        protected string s_HorizontalResolution = "";
        protected string s_VerticalResolution = "";
        protected string s_Aperture = "";
        protected string s_CameraSerialNumber = "";
        protected string s_DigitalZoom = "";
        protected string s_EXIFVersion = "";
        protected string s_ExposureBias = "";
        protected string s_ExposureTime = "";
        protected string s_Flash = "";
        protected string s_FNumber = "";
        protected string s_FocalLength = "";
        protected string s_ShutterSpeed = "";

        /* Common */

        protected string s_FileExtension;
        /// <summary>
        /// These fields have no initializer: the Guid is Guid.Empty, the ints are 0, and
        /// FileExtension and Occasion are null until set.
        /// </summary>
        protected Guid m_Guid;    
        protected int i_Version;
        protected int i_LastDerivativeVer;
        protected string s_Occasion;
        /// <summary>
        /// ShouldPromptOverWrite reports true unless a caller or subclass sets it to false.
        /// </summary>
        protected bool b_ShouldPromptOverwrite = true;
        protected int i_StarRating;
        /// <summary>
        /// People, Authors and Keywords are null until assigned, so callers must check before
        /// adding items to them.
        /// </summary>
        protected ObservableCollection<string> m_People;
        protected ObservableCollection<string> m_Authors;
        protected ObservableCollection<string> m_Keywords;


        /* EXIF Properties  - From IPTC*/
        protected ushort e_AltitudeRef;
        /// <summary>
        /// Camera codes are kept as raw ushort values and passed through unchanged; nothing in this
        /// class interprets them.
        /// </summary>
        protected ushort i_ColorSpace;
        protected ushort i_Compression;
        protected int i_Height;
        protected int i_Width;

        /* EXIF Properties */
        protected double d_Brightness;
        /// <summary>
        /// Brightness is the only double among these EXIF values; the rest are raw ushort codes.
        /// </summary>
        protected ushort i_Contrast;
        protected ushort  i_ExposureProgram;
        protected ushort i_FocalLength35mm;
        protected ushort i_ISOSpeed;
        protected ushort i_LightSource;
        protected ushort i_MeteringMode;
        protected ushort i_Orientation;
        protected ushort i_Saturation;
        protected ushort i_Sharpness;
        protected ushort i_WhiteBalance;


        /// <summary>
        /// ActionVerb exposes this field read-only, so a subclass reports a different verb by
        /// assigning the field directly.
        /// </summary>
        protected string s_ActionVerb = "Downloading";

        protected bool b_ShouldSupportTransparency;

        /// <summary>
        /// ProgressRate subtracts this from DateTime.UtcNow, so it must hold a UTC start time
        /// before DownloadAmount becomes positive; otherwise the elapsed span is measured from
        /// MinValue.
        /// </summary>
        protected DateTime dt_DownloadStartTime = DateTime.MinValue;
        /// <summary>
        /// These are byte counts; the size, rate and estimate strings divide them by 1024 to show
        /// kilobytes.
        /// </summary>
        protected int i_TotalDownloadSize;
        protected int i_AmountDownloaded;

        // d_Rate
        private double d_Rate;
        #endregion

        // ActionComplete
        private Action<IActivityReporter> m_ActionComplete;

        // PropertyChanged
        private PropertyChangedEventHandler m_PropertyChanged;
 
        #region " Interface Properties "

        /// <summary>
        /// Plain pass-through properties: each getter and setter reads or writes one field and
        /// raises no PropertyChanged, so bound views won't see changes made through them.
        /// </summary>
        public string FileExtension
        {
            get { return s_FileExtension; }
            set { s_FileExtension = value; }
        }

        public Guid Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        /// <summary>
        /// Version and LastDerivativeVer are independent ints; nothing here keeps them in any
        /// order.
        /// </summary>
        public int Version
        {
            get { return i_Version; }
            set { i_Version = value; }
        }

        public int LastDerivativeVer
        {
            get { return i_LastDerivativeVer; }
            set { i_LastDerivativeVer = value; }
        }
        public string Occasion
        {
            get { return s_Occasion; }
            set { s_Occasion = value; }
        }
        /// <summary>
        /// StarRating accepts any int; no range is enforced here.
        /// </summary>
        public int StarRating
        {
            get { return i_StarRating; }
            set { i_StarRating = value; }
        }

        /// <summary>
        /// The setter replaces the whole collection reference, so handlers attached to the old
        /// collection's CollectionChanged event won't see changes to the new one.
        /// </summary>
        public ObservableCollection<string> People
        {
            get { return m_People; }
            set { m_People = value; }
        }

        public string LocationCountry
        {
            get { return s_LocationCountry; }
            set { s_LocationCountry = value; }
        }
        public string LocationState
        {
            get { return s_LocationState; }
            set { s_LocationState = value; }
        }
        public string LocationCity
        {
            get { return s_LocationCity; }
            set { s_LocationCity = value; }
        }
        public string LocationPlaceName
        {
            get { return s_LocationPlaceName; }
            set { s_LocationPlaceName = value; }
        }

        public string AppName
        {
            get { return s_AppName; }
            set { s_AppName = value; }
        }

        public ObservableCollection<string> Authors
        {
            get { return m_Authors; }
            set { m_Authors = value; }
        }
        public string CameraManuf
        {
            get { return s_CameraManuf; }
            set { s_CameraManuf = value; }
        }

        public string CameraModel
        {
            get { return s_CameraModel; }
            set { s_CameraModel = value; }
        }

        public string Comment
        {
            get { return s_Comment; }
            set { s_Comment = value; }
        }

        public string Copyright
        {
            get { return s_Copyright; }
            set { s_Copyright = value; }
        }

        public string DateTaken
        {
            get { return s_DateTaken; }
            set { s_DateTaken = value; }
        }

        /// <summary>
        /// Format, DateTaken and the other metadata strings are stored exactly as given, with no
        /// parsing or validation.
        /// </summary>
        public string Format
        {
            get { return s_Format; }
            set { s_Format = value; }
        }

        public ObservableCollection<string> Keywords
        {
            get { return m_Keywords; }
            set { m_Keywords = value; }
        }

        public string Subject
        {
            get { return s_Subject; }
            set { s_Subject = value; }
        }

        public string Title
        {
            get { return s_Title; }
            set { s_Title = value; }
        }

        #region " Location Properties "

        public string Altitude
        {
            get { return s_Altitude; }
            set { s_Altitude = value; }
        }

        /// <summary>
        /// AltitudeRef is a separate raw ushort held beside the Altitude string.
        /// </summary>
        public ushort AltitudeRef
        {
            get { return e_AltitudeRef; }
            set { e_AltitudeRef = value; }
        }

        public string Latitude
        {
            get { return s_Latitude; }
            set { s_Latitude = value; }
        }

        public string Longitude
        {
            get { return s_Longitude; }
            set { s_Longitude = value; }
        }

        #endregion

        public ushort ColorSpace
        {
            get { return i_ColorSpace; }
            set { i_ColorSpace = value; }
        }

        public ushort Compression
        {
            get { return i_Compression; }
            set { i_Compression = value; }
        }

        public int Height
        {
            get { return i_Height; }
            set { i_Height = value; }
        }

        public int Width
        {
            get { return i_Width; }
            set { i_Width = value; }
        }

        public string HorizontalResolution
        {
            get { return s_HorizontalResolution; }
            set { s_HorizontalResolution = value; }

        }

        public string VerticalResolution
        {
            get { return s_VerticalResolution; }
            set { s_VerticalResolution = value; }
        }

        public string Aperture
        {
            get { return s_Aperture; }
            set { s_Aperture = value; }
        }

        public double Brightness
        {
            get { return d_Brightness; }
            set { d_Brightness = value; }
        }

        public string CameraSerialNumber
        {
            get { return s_CameraSerialNumber; }
            set { s_CameraSerialNumber = value; }
        }

        public ushort Contrast
        {
            get { return i_Contrast; }
            set { i_Contrast = value; }
        }

        public string DigitalZoom
        {
            get { return s_DigitalZoom; }
            set { s_DigitalZoom = value; }
        }

        public string EXIFVersion
        {
            get { return s_EXIFVersion; }
            set { s_EXIFVersion = value; }
        }

        public string ExposureBias
        {
            get { return s_ExposureBias; }
            set { s_ExposureBias = value; }
        }

        public ushort ExposureProgram
        {
            get { return i_ExposureProgram; }
            set { i_ExposureProgram = value; }
        }

        public string ExposureTime
        {
            get { return s_ExposureTime; }
            set { s_ExposureTime = value; }
        }

        public string Flash
        {
            get { return s_Flash; }
            set { s_Flash = value; }
        }

        public string FNumber
        {
            get { return s_FNumber; }
            set { s_FNumber = value; }
        }

        public string FocalLength
        {
            get { return s_FocalLength; }
            set { s_FocalLength = value; }
        }

        public ushort FocalLength35mm
        {
            get { return i_FocalLength35mm; }
            set { i_FocalLength35mm = value; }
        }

        public ushort ISOSpeed
        {
            get { return i_ISOSpeed; }
            set { i_ISOSpeed = value; }
        }

        public ushort LightSource
        {
            get { return i_LightSource; }
            set { i_LightSource = value; }
        }

        public ushort MeteringMode
        {
            get { return i_MeteringMode; }
            set { i_MeteringMode = value; }
        }

        public ushort Orientation
        {
            get { return i_Orientation; }
            set { i_Orientation = value; }
        }

        public ushort Saturation
        {
            get { return i_Saturation; }
            set { i_Saturation = value; }
        }

        public ushort Sharpness
        {
            get { return i_Sharpness; }
            set { i_Sharpness = value; }
        }

        public string ShutterSpeed
        {
            get { return s_ShutterSpeed; }
            set { s_ShutterSpeed = value; }
        }

        public ushort WhiteBalance
        {
            get { return i_WhiteBalance; }
            set { i_WhiteBalance = value; }
        }

        public bool ShouldPromptOverWrite
        {
            get { return b_ShouldPromptOverwrite; }
            set { b_ShouldPromptOverwrite = value; }
        }

        public bool ShouldSupportTransparency
        {
            get { return b_ShouldSupportTransparency; }
            set { b_ShouldSupportTransparency = value; }
        }

        #endregion

        #region " Virtual Methods "
        /// <summary>
        /// GetLocalCopy, SyncLocalcopy, DeleteLocalCopy, SavePhoto, LoadMetaData and SavemetaData
        /// are all empty, so calling them on a type that doesn't override them does nothing.
        /// </summary>
        public virtual void GetLocalCopy()
        {

        }

        public virtual void SyncLocalcopy()
        {

        }

        public virtual void DeleteLocalCopy()
        {

        }

        /// <summary>
        /// Takes a WPF BitmapSource; the base version ignores it.
        /// </summary>
        public virtual void SavePhoto(BitmapSource bs)
        {

        }

        public virtual void LoadMetaData()
        {

        }

        public virtual void SavemetaData()
        {

        }

        #endregion

        #region " Download Properties "

        /// <summary>
        /// Setting this raises no PropertyChanged. Set it before the first DownloadAmount update so
        /// that ProgressRate measures from the real start.
        /// </summary>
        public virtual DateTime DownloadStartTime
        {
            get { return dt_DownloadStartTime; }
            set { dt_DownloadStartTime = value; }
        }

        /// <summary>
        /// Setting the total raises DownloadSize and TotalActionSize, because TotalActionSize is
        /// computed from this field.
        /// </summary>
        public virtual int DownloadSize
        {
            set
            {
                i_TotalDownloadSize = value;
                OnPropertyChanged("DownloadSize");
                OnPropertyChanged("TotalActionSize");
            }
            get
            {
                return i_TotalDownloadSize;
            }
        }

        /// <summary>
        /// Each set raises change notices for every display property computed from the downloaded
        /// amount, so a handler that re-reads them sees values computed from the new amount.
        /// </summary>
        public virtual int DownloadAmount
        {
            set
            {
                i_AmountDownloaded = value;
                OnPropertyChanged("DownloadAmount");
                OnPropertyChanged("ActionCompletedSize");
                OnPropertyChanged("PercentComplete");
                // EstTimeToComplete is raised before ProgressRate. A handler that reads them in
                // notification order gets an estimate built from the rate stored by the previous
                // ProgressRate read.
                OnPropertyChanged("EstTimeToComplete");
                OnPropertyChanged("ProgressRate");
            }
            get
            {
                return i_AmountDownloaded;
            }
        }
        #endregion

        #region " IActivityReporter Properties "

        public virtual string ObjectName
        {
            // Returns the s_Name field inherited from Item.
            get { return s_Name; }
        }

        public virtual string ObjectType
        {
            get { return "IPhoto"; }
        }

        public virtual string ObjectDomain
        {
            get { return ""; }
        }

        /// <summary>
        /// KB matches the 1024 divisor used by the size and rate strings.
        /// </summary>
        public virtual string SizeUnits
        {
            get { return "KB"; }
        }

        public virtual string ActionVerb
        {
            get { return s_ActionVerb; }
        }
        public virtual string TotalActionSize
        {
            get
            {
                // The integer division happens before the cast, so the value is whole kilobytes
                // rounded down: 1536 bytes gives 1 and "1KB". N0 adds group separators by the
                // current culture, e.g. 2097152 bytes shows as "2,048KB" in en-US.
                if (i_TotalDownloadSize > 0)
                {
                    return ((double)(i_TotalDownloadSize / 1024)).ToString("N0") + "KB";
                }

                // Zero and negative totals both show "0KB".
                return "0KB";
            }
        }

        public virtual string ActionCompletedSize
        {
            get
            {
                // Same rounding as TotalActionSize, applied to the amount received so far; any
                // amount under 1024 bytes shows "0KB".
                if (i_AmountDownloaded > 0)
                {
                    return ((double)(i_AmountDownloaded / 1024)).ToString("N0") + "KB";
                }                   

                return "0KB";
            }
        }
        public virtual double PercentComplete
        {
            get
            {
                // Returns a fraction, not a percent: 512 of 2048 bytes gives 0.25. An amount of 0
                // returns 0 without dividing.
                if (i_AmountDownloaded > 0)
                {
                    return (double)i_AmountDownloaded / i_TotalDownloadSize;
                }

                return 0;
            }
        }

        public virtual string ProgressRate
        {
            get
            {
                // Computes KB per second since DownloadStartTime and stores the result in d_Rate
                // for EstTimeToComplete. Example: 20480 bytes after 10 s gives 20480/1024 = 20 KB,
                // then 20/10 = 2.0, shown as "2.0KBps".
                if (i_AmountDownloaded > 0)
                {
                    TimeSpan ts = DateTime.UtcNow - dt_DownloadStartTime;
                    // The amount is divided by 1024 in integer arithmetic first, and only then
                    // divided by the elapsed seconds as a double.
                    d_Rate = (i_AmountDownloaded / 1024) / ts.TotalSeconds;
                    return d_Rate.ToString("N1") + "KBps";
                }
                else
                    return "0KBps";
            }
        }

        public virtual string EstTimeToComplete
        {
            get
            {
                // Needs both a positive amount and a positive d_Rate left by an earlier
                // ProgressRate read; otherwise it shows "Calculating..". Example: total 81920,
                // amount 20480, rate 2.0 gives 61440/1024 = 60 KB remaining, then 60/2 = 30 s,
                // shown as "0min 30sec".
                if (i_AmountDownloaded > 0 && d_Rate > 0)
                {
                    double remainingDl = (i_TotalDownloadSize - i_AmountDownloaded) / 1024d;
                    double remainingTimeSec = remainingDl / d_Rate;
                    TimeSpan ts = TimeSpan.FromSeconds(remainingTimeSec);
                    return ts.Minutes + "min " + ts.Seconds + "sec";
                }

                return "Calculating..";
            }
        }

        public virtual void SetActionComplete()
        {
            // Invokes every ActionComplete subscriber with this object while holding a lock on the
            // instance; does nothing when there are no subscribers.
            lock (this)
            {
                // If we have subscribers, let them know, otherwise do nothing
                if (m_ActionComplete != null)
                    m_ActionComplete(this);
            }
        }

        /// <summary>
        /// Drops all ActionComplete subscribers at once, so a later SetActionComplete notifies no
        /// one. This is a plain field write outside the compare-and-swap loops.
        /// </summary>
        public virtual void CancelAction()
        {
            // If anyone subscribed - remove them
            m_ActionComplete = null;
        }

        /// <summary>
        /// SetActionComplete
        /// </summary>
        public event Action<IActivityReporter> ActionComplete
        {
            // Add new subscribers
            add
            {
                // Lock-free add: take a snapshot of the field, build the combined delegate, and
                // swap it in only if the field still holds the snapshot. CompareExchange returns
                // the value it found; a mismatch means another thread changed the list, so the
                // loop retries from that value.
                Action<IActivityReporter> newDg;
                Action<IActivityReporter> oldDg = m_ActionComplete;

                do
                {
                    newDg = oldDg;
                    Action<IActivityReporter> newDg1 = oldDg + value;
                    oldDg = System.Threading.Interlocked.CompareExchange<Action<IActivityReporter>>(
                        ref m_ActionComplete, newDg1, newDg);

                }
                while (oldDg != newDg);
            }

            // Remove subcriber
            remove
            {
                // Same retry loop as add, but removing the handler; removing a handler that isn't
                // subscribed leaves the list unchanged.
                Action<IActivityReporter> newDg;
                Action<IActivityReporter> oldDg = m_ActionComplete;

                do
                {
                    newDg = oldDg;
                    Action<IActivityReporter> newDg1 = oldDg - value;
                    oldDg = System.Threading.Interlocked.CompareExchange<Action<IActivityReporter>>(
                        ref m_ActionComplete, newDg1, newDg);

                }
                while (oldDg != newDg);
            }
        }

        /// <summary>
        ///  PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Add new subscribers
            add
            {
                // Same compare-and-swap pattern as ActionComplete, applied to PropertyChanged
                // subscribers.
                PropertyChangedEventHandler newDg;
                PropertyChangedEventHandler oldDg = m_PropertyChanged;

                do
                {
                    newDg = oldDg;
                    PropertyChangedEventHandler newDg1 = oldDg + value;
                    oldDg = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                        ref m_PropertyChanged, newDg1, newDg);

                }
                while (oldDg != newDg);
            }

            // Remove subcriber
            remove
            {
                PropertyChangedEventHandler newDg;
                PropertyChangedEventHandler oldDg = m_PropertyChanged;

                do
                {
                    newDg = oldDg;
                    PropertyChangedEventHandler newDg1 = oldDg - value;
                    oldDg = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(
                        ref m_PropertyChanged, newDg1, newDg);

                }
                while (oldDg != newDg);
            }
        }

        /// <summary>
        /// OnPropertyChanged - only fires when there are event subcribers
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            // If we have subscribers, let them know, otherwise do nothing
            if (m_PropertyChanged != null)
            {
                // Builds new args on each call, named by the string passed in. For WPF bindings to
                // react, that string must match a public property name.
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propName);

                // Notify subscribers
                try
                {
                    // Exceptions from handlers are swallowed so that a failing subscriber cannot
                    // break a property setter. A throwing handler still stops later handlers in
                    // the same invocation list from running.
                    m_PropertyChanged(this, args);
                }
                catch { }
            }
        }

        #endregion

    }
}
