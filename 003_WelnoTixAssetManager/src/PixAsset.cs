using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using WelnoTix.Base;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Base class for all the assets supported by Welnotix's content
    /// delivery platform
    /// </summary>
    public abstract class PixAsset : WelnoTix.Base.IActivityReporter, INotifyPropertyChanged
    {
        #region Public Properties
        /// <summary>
        /// ID of the Asset. Should be unique per instance.
        /// </summary>
        public string ID
        {
            get { return s_ID; }
        }

        /// <summary>
        /// Name of the Asset. Specifies a Handy designation for the
        /// purpose of displaying it in the user interface.
        /// </summary>
        public string Name
        {
            // Changing Name does not recompute any file path, including the name-based path that
            // DemoPhoto builds at construction.
            get { return s_Name; }
            set { s_Name = value; }
        }

        ///<summary>
        /// Gets or sets the description of the Asset. Can be used to provide wordy explanation
        /// of the Asset in the user interface.
        ///</summary>
        public string Description
        {
            get { return s_Description; }
            set { s_Description = value; }
        }

        /// <summary>
        /// Name of the group that the asset items belongs to.
        /// </summary>
        public string GroupName
        {
            get { return s_GroupName; }
        }

        /// <summary>
        /// Gets the path of the full version of the asset
        /// </summary>
        public string AssetFilePath
        {
            get { return s_AssetFilePath; }
        }

        /// <summary>
        /// Gets the Uri to the thumbnail version of the asset
        /// </summary>
        public string ThumbnailPath
        {
            get { return s_ThumbnailPath; }
        }

        /// <summary>
        /// Gets the lor-res version of the asset
        /// </summary>
        public string LowResAssetFilePath
        {
            get { return s_LowResAssetFilePath; }
        }

        /// <summary>
        /// Gets or sets the uri to the remote thumbnail if any
        /// </summary>
        public string ThumbnailURL
        {
            get { return s_ThumbnailURL; }
            set { s_ThumbnailURL = value; }
        }

        /// <summary>
        /// Gets or sets the uri to the dowload location of the asset
        /// </summary>
        public string AssetURL
        {
            get { return s_AssetURL; }
            set { s_AssetURL = value; }
        }

        /// <summary>
        /// Gets or sets the file extensions of this asset file
        /// such as jpg, png, xaml, cel
        /// </summary>
        public string Extension
        {
            get { return s_Extension; }
            set { s_Extension = value; }
        }

        /// <summary>
        /// Gets or sets the asset data field
        /// </summary>
        public string AssetData
        {
            get { return s_AssetData; }
            set { s_AssetData = value; }
        }

        /// <summary>
        /// Gets or sets the popularity value of the asset
        /// </summary>
        public int Popularity
        {
            get { return i_Popularity; }
            set { i_Popularity = value; }
        }

        /// <summary>
        /// Gets or sets the size of the asset in KB
        /// </summary>
        public int AssetSize
        {
            get { return i_AssetSize; }
            set { i_AssetSize = value; }
        }

        public PixAssetType Type
        {
            get { return m_AssetType; }
        }

        public LicenseType LicenseLevel
        {
            get { return m_LicenseLevel; }
            set { m_LicenseLevel = value; }
        }

        /// <summary>
        /// Stores the copyright license type for this asset.
        /// </summary>
        public PixContentCopyrightType CopyRight
        {
            get { return m_Copyright; }
            set { m_Copyright = value; }
        }

        /// <summary>
        /// Version of the actual asset data including the files etc.
        /// </summary>
        public int AssetDataVersion
        {
            get { return i_AssetDataVersion; }
            set { i_AssetDataVersion = value; }
        }

        /// <summary>
        /// Version of the thumbanil image
        /// </summary>
        public int AssetThumbVersion
        {
            get { return i_AssetThumbVersion; }
            set { i_AssetThumbVersion = value; }
        }

        /// <summary>
        /// Version of the info that includes the Name, Portion of ID, Copyright, etc
        /// </summary>
        public int AssetInfoVersion
        {
            get { return i_AssetInfoVersion; }
            set { i_AssetInfoVersion = value; }
        }

        /// <summary>
        /// Specifies whether the high res version of the asset is available for client use.
        /// </summary>
        public bool HighResAssetAvialble
        {
            get
            {
                return b_AssetAvailable;
            }
            set 
            {
                b_AssetAvailable = value;
                OnPropertyChanged("HighResAssetAvialble");
            }
        }

        /// <summary>
        /// Specifies if the low resolution version of the asset is available
        /// </summary>
        public bool LowResAssetAvialble
        {
            // Always true when the high-resolution file is available, whatever the low-resolution
            // flag says.
            get
            {
                if (b_AssetAvailable)
                    return b_AssetAvailable;
                return b_LowResAssetAvailable;
            }
            set
            {
                b_LowResAssetAvailable = value;
                OnPropertyChanged("LowResAssetAvialble");
            }
        }

        /// <summary>
        /// Specifies of the asset is for premium membership only. Derived from the license level.
        /// </summary>
        public bool IsPremium
        {
            get
            {
                // Only AvailableToPremium counts as premium. A missing or unknown lic_level leaves
                // the default enum value.
                if (m_LicenseLevel != LicenseType.AvailableToPremium)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Specifies whether a downloading action of this asset is already in progress.
        /// </summary>
        public bool IsDownloading
        {
            get { return b_Downloading; }
            internal set { b_Downloading = value; }
        }

        /// <summary>
        /// Gets or sets what the download start time is
        /// </summary>
        public DateTime DownloadStartTime
        {
            get { return dt_DownloadStartTime; }
            internal set { dt_DownloadStartTime = value; }
        }

        /// <summary>
        /// Stores the amount to download in KB
        /// </summary>
        public int DownloadSize
        {
            get { return i_TotalDownloadSize; }
            internal set 
            {
                // TotalActionSize is derived from this value, so it is notified as well.
                i_TotalDownloadSize = value;
                OnPropertyChanged("DownloadSize");
                OnPropertyChanged("TotalActionSize");
            }
        }
        /// <summary>
        /// Stores what part of the file has been downloaded so far
        /// </summary>
        public int DownloadAmount
        {
            get { return i_AmountDownloaded; }
            internal set
            {
                // Every progress figure is derived from the downloaded amount, so all of them are
                // re-announced together.
                i_AmountDownloaded = value;
                OnPropertyChanged("DownloadAmount");
                OnPropertyChanged("ActionCompletedSize");
                OnPropertyChanged("PercentComplete");
                OnPropertyChanged("EstTimeToComplete");
                OnPropertyChanged("ProgressRate");
            }
        }

        public BitmapImage Thumbnail
        {
            get
            {
                // When the file is missing, a download is queued and a placeholder image is
                // cached. Because the placeholder is non-null, later reads do not reload, so the
                // real image must arrive through the internal setter.
                if (m_Thumbnail == null)
                    GetThumbnail();
                return m_Thumbnail;
            }
            internal set 
            {
                m_Thumbnail = value;
                this.OnPropertyChanged("Thumbnail");
            }
        }

        #endregion

        #region private and internal variables
        protected string s_ID;
        protected string s_Name;
        protected string s_Description;
        protected string s_GroupName;
        protected string s_ThumbnailPath;
        protected string s_AssetFilePath;
        protected string s_LowResAssetFilePath;
        protected string s_ThumbnailURL;
        protected string s_AssetURL;
        protected string s_Extension;
        protected string s_ThumbExt = "";
        protected string s_Attribution;
        protected string s_AssetData;
        protected int i_AssetSize;
        protected int i_Popularity;
        protected PixAssetType m_AssetType;
        protected LicenseType m_LicenseLevel;
        protected PixContentCopyrightType m_Copyright;
        protected int i_AssetDataVersion;
        protected int i_AssetThumbVersion;
        protected int i_AssetInfoVersion;
        protected bool b_AssetAvailable;
        protected bool b_LowResAssetAvailable;
        protected bool b_Downloading;
        protected BitmapImage m_Thumbnail;
        private int i_TotalDownloadSize;
        private int i_AmountDownloaded;
        /// <summary>
        /// If the start time is never set, ProgressRate divides by the span since DateTime.MinValue
        /// and shows close to zero.
        /// </summary>
        private DateTime dt_DownloadStartTime = DateTime.MinValue;
        #endregion

        public PixAsset(XmlElement asset, PixAssetType assetType, string groupName, string path)
        {
            // With no element and an existing file, path names a single-asset XML file. A file
            // with zero or several ASSET elements loads nothing and leaves every field at its
            // default. With no element and no file, LoadInfo throws.
            if ((asset == null) && File.Exists(path)) // if an "AssetList" is not given
            {
                XmlDocument xd = new XmlDocument();
                xd.Load(path);
                XmlNodeList elements = xd.GetElementsByTagName("ASSET");
                if (elements != null && elements.Count == 1)
                {
                    string dir = Path.GetDirectoryName(path);
                    // GetDirectoryName returns "" for a bare file name. In that case no separator
                    // is added and the paths become relative to the working directory.
                    if (dir.Length > 0 && !dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        dir += Path.DirectorySeparatorChar;
                    LoadInfo(elements[0] as XmlElement, groupName, assetType, dir);
                }
            }
            else
            {
                // Here path is a directory prefix that file names are appended to directly, so it
                // needs a trailing separator. For example, "C:\a\" + "42" + ".png".
                LoadInfo(asset, groupName, assetType, path);
            }
        }

        /// <summary>
        /// Helper to fill out the values based on the source XmlElement
        /// </summary>
        /// <param name="asset"></param>
        private void LoadInfo(XmlElement asset, string groupName, PixAssetType assetType, string dirPath)
        {
            if (asset == null)
                throw new ArgumentNullException("XMLElement containing the asset is null.");

            s_ID = asset.GetAttribute("id");
            s_Name = asset.GetAttribute("name");
            s_Description = asset.GetAttribute("desc");
            s_GroupName = groupName;
            s_ThumbnailURL = asset.GetAttribute("thumb_url");
            s_AssetURL = asset.GetAttribute("data_url");
            s_Extension = asset.GetAttribute("ext");
            s_Attribution = asset.GetAttribute("attribution");
            s_AssetData = asset.GetAttribute("asset_data");

            // Version attributes are parsed strictly. A missing or non-numeric value throws
            // FormatException, whereas size and popularity below fall back to 0.
            this.i_AssetInfoVersion = int.Parse(asset.GetAttribute("info_ver"));
            this.i_AssetThumbVersion = int.Parse(asset.GetAttribute("thumb_ver"));
            this.i_AssetDataVersion = int.Parse(asset.GetAttribute("data_ver"));

            s_ThumbExt = asset.GetAttribute("thumb_ext");

            // Names are validated before they are joined into paths, so the ID and extensions
            // cannot hold separators, "." or "..".
            CheckFileName(s_ID);
            CheckFileName(s_Extension);
            CheckFileName(s_ThumbExt);
            CheckFileName(s_ID + s_Extension);

            // No dot is inserted, so extensions carry their own. For example, dir "C:\a\", ID "42"
            // and thumb_ext ".jpg" give "C:\a\42_thumb.jpg".
            s_ThumbnailPath = dirPath + s_ID + "_thumb" + s_ThumbExt;

            // default the asset file path
            s_AssetFilePath = dirPath + s_ID + s_Extension;
            // The prefix goes before the ID. For example, "C:\a\_lr42.png".
            s_LowResAssetFilePath = dirPath + "_lr" + s_ID + s_Extension;

            int.TryParse(asset.GetAttribute("size"), out i_AssetSize);
            int.TryParse(asset.GetAttribute("popularity"), out i_Popularity);

            m_AssetType = assetType;

            // propagate the copyright and license level
            switch (asset.GetAttribute("copyright"))
            {
                case "PublicDomain":
                    m_Copyright = PixContentCopyrightType.PublicDomain;
                    break;
                case "CreativeCommons_Attribution":
                    m_Copyright = PixContentCopyrightType.CreativeCommons_Attribution;
                    break;
                case "CreativeCommons_Attribution_NoDerivs":
                    m_Copyright = PixContentCopyrightType.CreativeCommons_Attribution_NoDerivs;
                    break;
                case "CreativeCommons_Attribution_ShareAlike":
                    m_Copyright = PixContentCopyrightType.CreativeCommons_Attribution_ShareAlike;
                    break;
                case "GFDL":
                    m_Copyright = PixContentCopyrightType.GFDL;
                    break;
            }

            switch (asset.GetAttribute("lic_level"))
            {
                case "AvailableToAll":
                    m_LicenseLevel = LicenseType.AvailableToAll;
                    break;
                case "AvailableToFans":
                    m_LicenseLevel = LicenseType.AvailableToFans;
                    break;
                case "AvailableToPremium":
                    m_LicenseLevel = LicenseType.AvailableToPremium;
                    break;
            }
            // Availability is detected only once, at load. These flags are set here and never
            // cleared.
            if (File.Exists(s_AssetFilePath))
                this.b_AssetAvailable = true;
            if (File.Exists(s_LowResAssetFilePath))
                this.b_LowResAssetAvailable = true;
        }

        /// <summary>
        /// Ensures a name taken from the asset description denotes a single file name
        /// within the asset folder.
        /// </summary>
        private static void CheckFileName(string name)
        {
            if (name == null)
                return;
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")
                throw new InvalidDataException("Invalid asset file name: " + name);
        }

        /// <summary>
        /// Opportunistically allow the multi-res thumbnail to be used.
        /// I.e Request the thumbnail as part of deferred load queue.
        /// </summary>
        void GetThumbnail()
        {
            if (File.Exists(s_ThumbnailPath))
            {
                m_Thumbnail = WelnoTix.Base.Utils.ExtractThumbnail(s_ThumbnailPath);
            }
            else
            {
                AssetManager.Instance.GetThumbnail(this);
                m_Thumbnail = AssetManager.Instance.DownloadingThumbnail;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handler exceptions are swallowed so progress setters keep working. An exception from one
        /// handler also skips the handlers after it.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                var changed = new PropertyChangedEventArgs(propName);
                try
                {
                    PropertyChanged(this, changed);
                }
                catch { }
            }
        }
        #region IActivityReporter Members

        public string ObjectName
        {
            get { return s_Name; }
        }

        public string ObjectType
        {
            get { return m_AssetType.ToString(); }
        }

        public string ObjectDomain
        {
            get { return "";}
        }

        public string ActionVerb
        {
            get { return "Downloading"; }
        }

        public string TotalActionSize
        {
            get 
            {
                // Integer division truncates. For example, 1536 shows "1KB" and anything under
                // 1024 shows "0KB". N0 adds culture-specific group separators.
                if (i_TotalDownloadSize > 0)
                    return (i_TotalDownloadSize / 1024).ToString("N0") + "KB";
                return "0KB";
            }
        }

        public string ActionCompletedSize
        {
            get 
            {
                if (i_AmountDownloaded > 0)
                    return (i_AmountDownloaded / 1024).ToString("N0") + "KB";
                return "0KB";
            }
        }

        public string SizeUnits
        {
            get { return "KB"; }
        }

        public double PercentComplete
        {
            get 
            {
                // Returns a fraction, not a percentage. For example, 512 of 2048 gives 0.25.
                if (i_AmountDownloaded > 0)
                {
                    return ((double)i_AmountDownloaded / (double)i_TotalDownloadSize);
                }
                return 0.0;
            }
        }

        private double d_Rate;

        public string ProgressRate
        {
            get 
            {
                if (i_AmountDownloaded > 0)
                {
                    // Also stores the rate that EstTimeToComplete reads. The KB figure is
                    // truncated before dividing, so 3072 bytes over 2 s gives 1.5 KBps.
                    TimeSpan sp = DateTime.UtcNow - this.dt_DownloadStartTime;
                    d_Rate = i_AmountDownloaded / 1024 / sp.TotalSeconds;
                    return d_Rate.ToString("N1") + "KBps";
                }
                return "0KBps";
            }
        }

        public string EstTimeToComplete
        {
            get 
            {
                // Uses the rate from the last ProgressRate read and shows "Calculating.." until
                // one exists. For example, 3072 bytes remaining at 1.5 KBps gives "0min 2sec".
                if (i_AmountDownloaded > 0 && d_Rate > 0)
                {
                    double remain = (i_TotalDownloadSize - i_AmountDownloaded) / 1024d;
                    double est = remain / d_Rate;
                    TimeSpan sp = TimeSpan.FromSeconds(est);
                    return sp.Minutes + "min " + sp.Seconds + "sec";
                }
                return "Calculating..";
            }
        }

        private event Action<WelnoTix.Base.IActivityReporter> m_ActionComplete;

        public event Action<WelnoTix.Base.IActivityReporter> ActionComplete
        {
            // Subscription changes share a lock with SetDownloadComplete, so they wait while
            // completion handlers are running.
            add { lock (this) m_ActionComplete += value; }
            remove { lock (this) m_ActionComplete -= value; }
        }

        internal void SetDownloadComplete()
        {
            lock (this)
            {
                if (m_ActionComplete != null)
                    m_ActionComplete(this);
            }
            // LowResAssetAvialble depends on the high-resolution flag, so both properties are
            // re-announced.
            this.b_AssetAvailable = true;
            this.OnPropertyChanged("HighResAssetAvialble");
            this.OnPropertyChanged("LowResAssetAvialble");
        }
        #endregion

        /// <summary>
        /// Downloading of the asset
        /// </summary>
        /// <param name="isLowResolution"></param>
        public void DownloadAsset(bool isLowResolution)
        {
            AssetManager.Instance.DownloadAssetAsync(this, isLowResolution);
        }

        public void CancelAction()
        {
            // Only drops the completion subscribers. Nothing here stops the transfer itself.
            this.m_ActionComplete = null;
        }

        internal void ThumbNailDownloadComplete()
        {
            // Announces ThumbnailPath, not Thumbnail, once the thumbnail file exists.
            this.OnPropertyChanged("ThumbnailPath");
        }
    }
}
