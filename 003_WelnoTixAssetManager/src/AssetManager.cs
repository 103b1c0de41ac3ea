using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using WelnoTix.Base;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Loads the asset list, keeps the asset groups that the screens list, and downloads assets
    /// and thumbnails from Welnotix's content delivery platform.
    /// The list (Defs.ASSET_LIST_FILENAME in the assets folder) holds ASSET_GROUP elements, each
    /// with a "type" attribute naming its PixAssetType and ASSET child elements. Every type keeps
    /// its groups' thumbnails and its asset files in its own GlobalDefs.DIR_* folder. The version
    /// attribute of the list's root element goes with the error reports.
    /// </summary>
    public class AssetManager
    {
        #region Constructors

        /// <summary>
        /// The instance is created lazily under m_Lock, so the first calls from the UI and worker
        /// threads all get the same object.
        /// </summary>
        private static AssetManager m_Singleton = null;
        private static object m_Lock = new object();

        public static AssetManager Instance
        {
            get
            {
                lock (m_Lock)
                {
                    if (m_Singleton == null)
                    {
                        m_Singleton = new AssetManager();
                    }

                    return m_Singleton;
                }
            }
        }

        /// <summary>
        /// Init must run before any other member is used, because the assets folder and dispatcher
        /// are unset until then.
        /// </summary>
        private AssetManager()
        {
        }

        #endregion

        #region private variables
        private string s_AssetsRoot;
        private string s_ListVersion = "";
        private Dispatcher m_Dispatcher;
        private bool b_ShuttingDown;
        private object m_DownloadLock = new object();
        /// <summary>
        /// This queue is also the lock for i_ThumbThreads and the b_ShuttingDown check.
        /// </summary>
        private Queue<ThumbInfo> m_ThumbQueue = new Queue<ThumbInfo>();
        private int i_ThumbThreads;
        private BitmapImage m_DownloadingThumbnail;

        private ObservableCollection<StickerGroup> lst_Stickers = new ObservableCollection<StickerGroup>();
        private ObservableCollection<TextSealGroup> lst_Seals = new ObservableCollection<TextSealGroup>();
        private ObservableCollection<FrameGroup> lst_PhotoFrames = new ObservableCollection<FrameGroup>();
        private ObservableCollection<CelebrityGroup> lst_Celebrities = new ObservableCollection<CelebrityGroup>();
        private ObservableCollection<AdGroup> lst_Ads = new ObservableCollection<AdGroup>();
        private ObservableCollection<PrintTemplateGroup> lst_PrintTemplates = new ObservableCollection<PrintTemplateGroup>();
        private ObservableCollection<Stencil> lst_Stencils = new ObservableCollection<Stencil>();
        private ObservableCollection<DemoPhoto> lst_DemoPhotos = new ObservableCollection<DemoPhoto>();
        private Dictionary<string, HelpPanel> dict_HelpPanels = new Dictionary<string, HelpPanel>();
        #endregion

        #region Public Properties
        public ObservableCollection<StickerGroup> Stickers
        {
            get { return lst_Stickers; }
        }

        public ObservableCollection<TextSealGroup> Seals
        {
            get { return lst_Seals; }
        }

        public ObservableCollection<FrameGroup> PhotoFrames
        {
            get { return lst_PhotoFrames; }
        }

        public ObservableCollection<CelebrityGroup> Celebrities
        {
            get { return lst_Celebrities; }
        }

        public ObservableCollection<AdGroup> Ads
        {
            get { return lst_Ads; }
        }

        public ObservableCollection<PrintTemplateGroup> PrintTemplates
        {
            get { return lst_PrintTemplates; }
        }

        public ObservableCollection<Stencil> Stencils
        {
            get { return lst_Stencils; }
        }

        /// <summary>
        /// Demo photos in the order of the asset list.
        /// </summary>
        public ObservableCollection<DemoPhoto> DemoPhotos
        {
            get { return lst_DemoPhotos; }
        }

        /// <summary>
        /// Help panels keyed by their topic ID; "0.0.0.0" is the general one.
        /// </summary>
        public Dictionary<string, HelpPanel> HelpPanels
        {
            get { return dict_HelpPanels; }
        }

        /// <summary>
        /// Shown in place of a thumbnail that is still being downloaded.
        /// </summary>
        public BitmapImage DownloadingThumbnail
        {
            get
            {
                if (m_DownloadingThumbnail == null)
                {
                    BitmapImage bmp = new BitmapImage(new Uri("pack://application:,,,/WelnoTix.AssetManager;component/Images/DownloadingThumbnail.png"));
                    // Freezing lets the shared bitmap be used from threads other than the one that
                    // created it.
                    bmp.Freeze();
                    m_DownloadingThumbnail = bmp;
                }
                return m_DownloadingThumbnail;
            }
        }
        #endregion

        /// <summary>
        /// Loads the stored asset list, and fetches the latest one in the background when there is
        /// none or the last check is older than GlobalDefs.CHECK_ASSET_UPDATE_INTERVAL.
        /// Called on the UI thread, whose dispatcher then applies the fetched list.
        /// </summary>
        public void Init()
        {
            // This is the calling (UI) thread's dispatcher. UpdateAssetList uses it to run
            // LoadAssetList there, where the bound collections live.
            m_Dispatcher = Dispatcher.CurrentDispatcher;
            // Paths are joined by plain concatenation, so the folder constants must end with their
            // own separator.
            s_AssetsRoot = WelnoTixConfig.Instance.WorkingFolder + GlobalDefs.DIR_ASSETS;
            if (!Directory.Exists(s_AssetsRoot))
                Directory.CreateDirectory(s_AssetsRoot);

            string listPath = s_AssetsRoot + Defs.ASSET_LIST_FILENAME;
            if (File.Exists(listPath))
            {
                // A stored list that fails to parse is logged. It is fetched again only when the
                // condition below holds.
                try
                {
                    XmlDocument xd = new XmlDocument();
                    xd.Load(listPath);
                    LoadAssetList(xd);
                }
                catch (Exception x)
                {
                    // LogError sends the report: off the UI thread.
                    ThreadPool.QueueUserWorkItem(delegate { WelnoTixConfig.Instance.LogError(x, s_ListVersion); });
                }
            }

            // Ticks are 100 ns units, so CHECK_ASSET_UPDATE_INTERVAL is in ticks. For example, one
            // hour is 36,000,000,000.
            if (!File.Exists(listPath) ||
                DateTime.Now.Ticks - WelnoTixConfig.Instance.LastAssetUpdateCheckAt.Ticks > GlobalDefs.CHECK_ASSET_UPDATE_INTERVAL)
            {
                // A background thread does not keep the process alive at exit.
                Thread updateThread = new Thread(UpdateAssetList);
                updateThread.IsBackground = true;
                updateThread.Start();
            }
        }

        public void ShutDown()
        {
            // After this, no thumbnails are queued and waiting ones are dropped. Worker threads
            // finish the item in hand, then exit on the empty queue. Asset downloads already
            // started are not stopped.
            b_ShuttingDown = true;
            lock (m_ThumbQueue)
                m_ThumbQueue.Clear();
        }

        /// <summary>
        /// The asset of the type with the ID; group names the group for grouped types.
        /// Null when the list holds no such asset.
        /// </summary>
        public PixAsset GetAsset(PixAssetType type, string id, string group)
        {
            // For a grouped type, an unknown group name gives an empty sequence, so the method
            // returns null.
            foreach (PixAsset pa in GetAssets(type, group))
            {
                if (pa.ID == id)
                    return pa;
            }
            return null;
        }

        /// <summary>
        /// Queues the download of the asset's thumbnail. The asset's Thumbnail is set when the
        /// file has arrived.
        /// </summary>
        public void GetThumbnail(PixAsset pa)
        {
            ThumbInfo ti = new ThumbInfo(pa.ID, pa.GroupName, pa.Type, pa.ThumbnailPath, pa.ThumbnailURL, pa.AssetThumbVersion);
            ti.Tag = pa;
            QueueThumbnail(ti);
        }

        /// <summary>
        /// Downloads the asset, or its low resolution version, on a worker thread. The asset's
        /// ActionComplete is raised on that thread when the file has arrived; a failed download
        /// is logged and raises nothing, as the callers open the asset's file.
        /// </summary>
        public void DownloadAssetAsync(PixAsset pa, bool lowRes)
        {
            // The test and set happen under one lock, so concurrent calls for the same asset start
            // only one download. Later calls return at once.
            lock (m_DownloadLock)
            {
                if (pa.IsDownloading)
                    return;
                pa.IsDownloading = true;
            }
            ThreadPool.QueueUserWorkItem(delegate { DownloadAsset(pa, lowRes); });
        }

        /// <summary>
        /// Unpacks the asset's package file into the folder named after its ID beside it.
        /// A package is GlobalDefs.WELNOTIX_PKG_HEADER, then per file its name (a length-prefixed
        /// UTF-8 string), its length (Int32) and its bytes, then the name
        /// GlobalDefs.WELNOTIX_PKG_TERMINATOR. Returns false, leaving no folder, on any other content.
        /// </summary>
        public bool UnpackAssetFile(PixAsset pa)
        {
            // DeleteOutdatedFiles builds the same folder path, so both must change together.
            string dir = Path.GetDirectoryName(pa.AssetFilePath) + "\\" + pa.ID + "\\";
            try
            {
                using (BinaryReader br = new BinaryReader(File.OpenRead(pa.AssetFilePath), Encoding.UTF8))
                {
                    // On a file shorter than the header, ReadBytes returns fewer bytes, the
                    // comparison fails and the method returns false without throwing.
                    byte[] header = br.ReadBytes(GlobalDefs.WELNOTIX_PKG_HEADER.Length);
                    if (Encoding.ASCII.GetString(header) != GlobalDefs.WELNOTIX_PKG_HEADER)
                        return false;

                    // The folder is created only after the header matches, so a non-package file
                    // leaves no folder.
                    Directory.CreateDirectory(dir);
                    // ReadString reads a 7-bit encoded length, then UTF-8 bytes. A file ending
                    // before the terminator throws EndOfStreamException, and the catch removes the
                    // folder.
                    for (string name = br.ReadString(); name != GlobalDefs.WELNOTIX_PKG_TERMINATOR; name = br.ReadString())
                    {
                        // Rejecting empty names, separators, "." and ".." keeps every write inside
                        // dir.
                        if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name == "." || name == "..")
                            throw new InvalidDataException("Invalid file name in package: " + name);
                        // A negative length makes ReadBytes throw, which is handled by the catch
                        // below.
                        int len = br.ReadInt32();
                        byte[] data = br.ReadBytes(len);
                        // ReadBytes returns a short array at end of stream instead of throwing.
                        if (data.Length != len)
                            throw new EndOfStreamException();
                        // A name repeated in the package overwrites the earlier file.
                        File.WriteAllBytes(dir + name, data);
                    }
                }
                return true;
            }
            catch (Exception x)
            {
                // LogError sends the report: off the UI thread.
                ThreadPool.QueueUserWorkItem(delegate { WelnoTixConfig.Instance.LogError(x, s_ListVersion); });
                try
                {
                    // A partly written folder is removed. Cleanup errors are ignored, since the
                    // original error is already logged.
                    if (Directory.Exists(dir))
                        Utils.DeleteDir(dir);
                }
                catch { }
                return false;
            }
        }

        #region Asset list

        /// <summary>
        /// Fetches the latest asset list, applies it on the UI thread and stores it for the next start.
        /// </summary>
        private void UpdateAssetList()
        {
            try
            {
                string listPath = s_AssetsRoot + Defs.ASSET_LIST_FILENAME;
                // The list downloads to a separate file, so the stored list stays intact until the
                // new one has parsed and been applied.
                string newPath = s_AssetsRoot + GlobalDefs.NEW_VERSION_PREFIX + Defs.ASSET_LIST_FILENAME;
                DownloadFile(CreateRequest(Defs.URL_GET_LATEST_ASSET_LIST, null, PixAssetType.Unknown, null), newPath, null);

                XmlDocument xd = new XmlDocument();
                xd.Load(newPath);
                // Invoke waits for LoadAssetList on the UI thread and rethrows its exceptions
                // here. A list that fails to apply is then neither stored nor counted as checked.
                m_Dispatcher.Invoke(new Action<XmlDocument>(LoadAssetList), xd);

                // File.Move does not overwrite an existing file, hence copy with overwrite, then
                // delete.
                File.Copy(newPath, listPath, true);
                File.Delete(newPath);
                WelnoTixConfig.Instance.LastAssetUpdateCheckAt = DateTime.Now;
            }
            catch (Exception x)
            {
                WelnoTixConfig.Instance.LogError(x, s_ListVersion);
            }
        }

        /// <summary>
        /// Brings the groups in line with the list: an asset whose versions are unchanged is kept,
        /// a changed one is replaced (its outdated files deleted), and what the list no longer
        /// names is removed.
        /// </summary>
        private void LoadAssetList(XmlDocument xd)
        {
            // The version is read first, so errors logged during this load carry the new list's
            // version.
            s_ListVersion = xd.DocumentElement.GetAttribute("version");
            // Anything in the collections that is absent from these sets is removed after the
            // pass.
            HashSet<PixAssetGroup> listedGroups = new HashSet<PixAssetGroup>();
            HashSet<PixAsset> listedAssets = new HashSet<PixAsset>();

            foreach (XmlElement xg in xd.GetElementsByTagName("ASSET_GROUP"))
            {
                PixAssetType type;
                // Unknown type names are skipped. Enum.TryParse also accepts numeric strings.
                if (!Enum.TryParse(xg.GetAttribute("type"), out type))
                    continue;
                string dir = GetAssetDir(type);
                if (dir == null)
                    continue;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                string groupName = xg.GetAttribute("name");
                PixAssetGroup grp = FindGroup(type, groupName);
                IList groups = GetGroupList(type);
                // Only grouped types get a group. For Stencils, DemoPhotos and HelpPanels, grp
                // stays null.
                if (grp == null && groups != null)
                {
                    grp = CreateGroup(type, xg, dir);
                    groups.Add(grp);
                    // ID is null, so the thumbnail request sends only the type and group headers.
                    if (!File.Exists(grp.ThumbnailPath))
                    {
                        ThumbInfo ti = new ThumbInfo(null, groupName, type, grp.ThumbnailPath, grp.ThumbnailURL, grp.ThumbVersion);
                        ti.Tag = grp;
                        QueueThumbnail(ti);
                    }
                }
                if (grp != null)
                    listedGroups.Add(grp);

                foreach (XmlElement xa in xg.GetElementsByTagName("ASSET"))
                {
                    PixAsset pa = GetAsset(type, xa.GetAttribute("id"), groupName);
                    // int.Parse throws on a missing or non-numeric version attribute, which ends
                    // the whole load.
                    if (pa == null || !IsCurrent(pa, xa))
                    {
                        if (pa != null)
                        {
                            // The old object is removed before the new one is added. For help
                            // panels, both share the topic ID key.
                            RemoveAsset(grp, pa);
                            DeleteOutdatedFiles(pa, xa);
                        }
                        pa = CreateAsset(type, xa, groupName, dir);
                        AddAsset(grp, pa);
                    }
                    // This holds the objects now in the collections, whether kept or newly
                    // created.
                    listedAssets.Add(pa);
                }
            }

            foreach (PixAssetType type in Enum.GetValues(typeof(PixAssetType)))
            {
                IList groups = GetGroupList(type);
                if (groups != null)
                {
                    // The collections are copied because removal changes them during the loop.
                    foreach (PixAssetGroup grp in new List<PixAssetGroup>(FindGroups(type)))
                    {
                        if (!listedGroups.Contains(grp))
                            groups.Remove(grp);
                        else
                            RemoveUnlisted(grp, GetGroupAssets(grp), listedAssets);
                    }
                }
                else if (GetAssetDir(type) != null)
                {
                    // This reaches the ungrouped types that have a folder.
                    RemoveUnlisted(null, GetAssets(type, null), listedAssets);
                }
            }
        }

        private void RemoveUnlisted(PixAssetGroup grp, IEnumerable<PixAsset> assets, HashSet<PixAsset> listedAssets)
        {
            foreach (PixAsset pa in new List<PixAsset>(assets))
            {
                if (!listedAssets.Contains(pa))
                    RemoveAsset(grp, pa);
            }
        }

        private static bool IsCurrent(PixAsset pa, XmlElement xa)
        {
            // A change in any of the three versions replaces the asset object.
            return pa.AssetInfoVersion == int.Parse(xa.GetAttribute("info_ver")) &&
                pa.AssetThumbVersion == int.Parse(xa.GetAttribute("thumb_ver")) &&
                pa.AssetDataVersion == int.Parse(xa.GetAttribute("data_ver"));
        }

        /// <summary>
        /// Deletes the files of the replaced asset whose version the list has changed, so that
        /// they are downloaded again.
        /// </summary>
        private static void DeleteOutdatedFiles(PixAsset pa, XmlElement xa)
        {
            try
            {
                // A data version change deletes the full file, the low-res file and the unpacked
                // folder. A thumbnail version change deletes only the thumbnail. Errors are
                // ignored.
                if (pa.AssetDataVersion != int.Parse(xa.GetAttribute("data_ver")))
                {
                    File.Delete(pa.AssetFilePath);
                    File.Delete(pa.LowResAssetFilePath);
                    string unpacked = Path.GetDirectoryName(pa.AssetFilePath) + "\\" + pa.ID + "\\";
                    if (Directory.Exists(unpacked))
                        Utils.DeleteDir(unpacked);
                }
                if (pa.AssetThumbVersion != int.Parse(xa.GetAttribute("thumb_ver")))
                    File.Delete(pa.ThumbnailPath);
            }
            catch { }
        }

        /// <summary>
        /// The folder of an asset type that the program lists; null for the other types.
        /// </summary>
        private string GetAssetDir(PixAssetType type)
        {
            // Keep in step with GetGroupList, CreateGroup and CreateAsset. A type here but missing
            // there is created as null.
            switch (type)
            {
                case PixAssetType.Stickers: return s_AssetsRoot + GlobalDefs.DIR_STICKERS;
                case PixAssetType.Seals: return s_AssetsRoot + GlobalDefs.DIR_SEALS;
                case PixAssetType.PhotoFrames: return s_AssetsRoot + GlobalDefs.DIR_PHOTO_FRAMES;
                case PixAssetType.Celebrities: return s_AssetsRoot + GlobalDefs.DIR_CELEBRITIES;
                case PixAssetType.Ads: return s_AssetsRoot + GlobalDefs.DIR_ADS;
                case PixAssetType.PrintTemplates: return s_AssetsRoot + GlobalDefs.DIR_PRINT_TEMPLATES;
                case PixAssetType.Stencils: return s_AssetsRoot + GlobalDefs.DIR_STENCILS;
                case PixAssetType.DemoPhotos: return s_AssetsRoot + GlobalDefs.DIR_DEMO_PHOTOS;
                case PixAssetType.HelpPanels: return s_AssetsRoot + GlobalDefs.DIR_HELP_PANELS;
            }
            return null;
        }

        /// <summary>
        /// The group collection of a grouped type; null for the types kept without groups.
        /// </summary>
        private IList GetGroupList(PixAssetType type)
        {
            // Types in GetAssetDir but not here are kept flat and handled directly in GetAssets,
            // AddAsset and RemoveAsset.
            switch (type)
            {
                case PixAssetType.Stickers: return lst_Stickers;
                case PixAssetType.Seals: return lst_Seals;
                case PixAssetType.PhotoFrames: return lst_PhotoFrames;
                case PixAssetType.Celebrities: return lst_Celebrities;
                case PixAssetType.Ads: return lst_Ads;
                case PixAssetType.PrintTemplates: return lst_PrintTemplates;
            }
            return null;
        }

        private IEnumerable<PixAssetGroup> FindGroups(PixAssetType type)
        {
            IList groups = GetGroupList(type);
            // Returns an empty sequence for ungrouped types, so callers can iterate without a null
            // check.
            if (groups == null)
                return new PixAssetGroup[0];
            return groups.Cast<PixAssetGroup>();
        }

        private PixAssetGroup FindGroup(PixAssetType type, string name)
        {
            foreach (PixAssetGroup grp in FindGroups(type))
            {
                if (grp.Name == name)
                    return grp;
            }
            return null;
        }

        private static PixAssetGroup CreateGroup(PixAssetType type, XmlElement xg, string dir)
        {
            switch (type)
            {
                case PixAssetType.Stickers: return new StickerGroup(xg, dir);
                case PixAssetType.Seals: return new TextSealGroup(xg, dir);
                case PixAssetType.PhotoFrames: return new FrameGroup(xg, dir);
                case PixAssetType.Celebrities: return new CelebrityGroup(xg, dir);
                case PixAssetType.Ads: return new AdGroup(xg, dir);
                case PixAssetType.PrintTemplates: return new PrintTemplateGroup(xg, dir);
            }
            return null;
        }

        private static PixAsset CreateAsset(PixAssetType type, XmlElement xa, string groupName, string dir)
        {
            switch (type)
            {
                case PixAssetType.Stickers: return new Sticker(xa, type, groupName, dir);
                case PixAssetType.Seals: return new TextSeal(xa, type, groupName, dir);
                case PixAssetType.PhotoFrames: return new PhotoFrame(xa, type, groupName, dir);
                case PixAssetType.Celebrities: return new Celebrity(xa, type, groupName, dir);
                case PixAssetType.Ads: return new Ad(xa, type, groupName, dir);
                case PixAssetType.PrintTemplates: return new PrintTemplate(xa, type, groupName, dir);
                case PixAssetType.Stencils: return new Stencil(xa, type, groupName, dir);
                case PixAssetType.DemoPhotos: return new DemoPhoto(xa, type, groupName, dir);
                case PixAssetType.HelpPanels: return new HelpPanel(xa, type, groupName, dir);
            }
            return null;
        }

        private static IEnumerable<PixAsset> GetGroupAssets(PixAssetGroup grp)
        {
            if (grp is StickerGroup)
                return ((StickerGroup)grp).Stickers;
            if (grp is TextSealGroup)
                return ((TextSealGroup)grp).TextSeals;
            if (grp is FrameGroup)
                return ((FrameGroup)grp).Frames;
            if (grp is CelebrityGroup)
                return ((CelebrityGroup)grp).Celebrities;
            if (grp is AdGroup)
                return ((AdGroup)grp).Ads;
            if (grp is PrintTemplateGroup)
                return ((PrintTemplateGroup)grp).PrintTemplates;
            // A null group gives an empty sequence.
            return new PixAsset[0];
        }

        private IEnumerable<PixAsset> GetAssets(PixAssetType type, string group)
        {
            switch (type)
            {
                case PixAssetType.Stencils: return lst_Stencils;
                case PixAssetType.DemoPhotos: return lst_DemoPhotos;
                case PixAssetType.HelpPanels: return dict_HelpPanels.Values;
            }
            return GetGroupAssets(FindGroup(type, group));
        }

        private void AddAsset(PixAssetGroup grp, PixAsset pa)
        {
            switch (pa.Type)
            {
                case PixAssetType.Stickers: ((StickerGroup)grp).AddSticker((Sticker)pa); break;
                case PixAssetType.Seals: ((TextSealGroup)grp).AddTextSeal((TextSeal)pa); break;
                case PixAssetType.PhotoFrames: ((FrameGroup)grp).AddFrame((PhotoFrame)pa); break;
                case PixAssetType.Celebrities: ((CelebrityGroup)grp).AddCelebrity((Celebrity)pa); break;
                case PixAssetType.Ads: ((AdGroup)grp).AddAd((Ad)pa); break;
                case PixAssetType.PrintTemplates: ((PrintTemplateGroup)grp).AddTemplate((PrintTemplate)pa); break;
                case PixAssetType.Stencils: lst_Stencils.Add((Stencil)pa); break;
                case PixAssetType.DemoPhotos: lst_DemoPhotos.Add((DemoPhoto)pa); break;
                // A second panel with the same topic ID replaces the first.
                case PixAssetType.HelpPanels: dict_HelpPanels[((HelpPanel)pa).HelpTopicID] = (HelpPanel)pa; break;
            }
        }

        private void RemoveAsset(PixAssetGroup grp, PixAsset pa)
        {
            switch (pa.Type)
            {
                case PixAssetType.Stickers: ((StickerGroup)grp).RemoveSticker(pa.ID); break;
                case PixAssetType.Seals: ((TextSealGroup)grp).RemoveTextSeal(pa.ID); break;
                case PixAssetType.PhotoFrames: ((FrameGroup)grp).RemoveFrame(pa.ID); break;
                case PixAssetType.Celebrities: ((CelebrityGroup)grp).RemoveCelebrity(pa.ID); break;
                case PixAssetType.Ads: ((AdGroup)grp).RemoveAd(pa.ID); break;
                case PixAssetType.PrintTemplates: ((PrintTemplateGroup)grp).RemoveAd(pa.ID); break;
                case PixAssetType.Stencils: lst_Stencils.Remove((Stencil)pa); break;
                case PixAssetType.DemoPhotos: lst_DemoPhotos.Remove((DemoPhoto)pa); break;
                case PixAssetType.HelpPanels: dict_HelpPanels.Remove(((HelpPanel)pa).HelpTopicID); break;
            }
        }
        #endregion

        #region Downloads

        /// <summary>
        /// A request to the content server; the asset headers are left out for the list.
        /// </summary>
        private static HttpWebRequest CreateRequest(string url, string id, PixAssetType type, string group)
        {
            // The cast holds for http and https URLs; other schemes throw here.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Headers.Add("APP_NAME", GlobalDefs.APP_NAME);
            // Unknown marks the list request, which carries no asset headers.
            if (type != PixAssetType.Unknown)
                req.Headers.Add("ASSET_TYPE", type.ToString());
            if (!String.IsNullOrEmpty(group))
                req.Headers.Add("ASSET_GROUP", group);
            if (!String.IsNullOrEmpty(id))
                req.Headers.Add("ASSET_ID", id);
            return req;
        }

        /// <summary>
        /// Writes the reply to filePath, through a temporary file so that an interrupted download
        /// leaves no file behind. The progress goes to pa when one is given.
        /// </summary>
        private static void DownloadFile(HttpWebRequest req, string filePath, PixAsset pa)
        {
            // The temporary file sits beside the target, so the move stays on one volume.
            string tmpPath = filePath + ".tmp";
            using (WebResponse nwResp = req.GetResponse())
            {
                // Server errors come as an ERR_CODE header on a normal reply. This is checked
                // before any file is created.
                string errCode = nwResp.Headers["ERR_CODE"];
                if (errCode != null)
                    throw new WebException("ERR_CODE " + errCode + " from " + req.RequestUri);

                if (pa != null)
                    pa.DownloadSize = (int)nwResp.ContentLength;
                using (Stream strm = nwResp.GetResponseStream())
                using (FileStream fStrm = File.Create(tmpPath))
                {
                    byte[] readBuff = new byte[16384];
                    int total = 0;
                    int read;
                    while ((read = strm.Read(readBuff, 0, readBuff.Length)) > 0)
                    {
                        fStrm.Write(readBuff, 0, read);
                        total += read;
                        if (pa != null)
                            pa.DownloadAmount = total;
                    }
                }
            }
            // File.Delete ignores a missing file. The delete is needed because File.Move throws if
            // the target exists.
            File.Delete(filePath);
            File.Move(tmpPath, filePath);
        }

        private void DownloadAsset(PixAsset pa, bool lowRes)
        {
            try
            {
                // Progress is reset on every attempt, so a retry reports from zero.
                pa.DownloadStartTime = DateTime.UtcNow;
                pa.DownloadAmount = 0;
                // A per-asset URL takes precedence. Otherwise the common endpoint identifies the
                // asset by headers.
                HttpWebRequest req = CreateRequest(String.IsNullOrEmpty(pa.AssetURL) ? Defs.URL_GET_ASSET : pa.AssetURL,
                    pa.ID, pa.Type, pa.GroupName);
                // The header is always sent, as "True" or "False".
                req.Headers.Add("LOW_RES", lowRes.ToString());
                DownloadFile(req, lowRes ? pa.LowResAssetFilePath : pa.AssetFilePath, pa);
            }
            catch (Exception x)
            {
                WelnoTixConfig.Instance.LogError(x, s_ListVersion);
                // The caller's completion handlers go with the failed download, so a retry adds
                // its own and a later success runs each job once.
                pa.CancelAction();
                return;
            }
            finally
            {
                // The flag is cleared before SetDownloadComplete, so a completion handler can
                // start another download.
                pa.IsDownloading = false;
            }
            // This is reached only on success; the catch returns first.
            pa.SetDownloadComplete();
        }

        /// <summary>
        /// One thread works the thumbnail queue; another is started for every
        /// Defs.THUMB_THREAD_START_HELPER_ITEM_COUNT waiting items, up to
        /// Defs.MAX_DOWNLOAD_HELPER_THREADS helpers.
        /// </summary>
        private void QueueThumbnail(ThumbInfo ti)
        {
            lock (m_ThumbQueue)
            {
                if (b_ShuttingDown)
                    return;
                m_ThumbQueue.Enqueue(ti);
                // A thread starts when none runs, or when waiting items exceed the running count
                // times THUMB_THREAD_START_HELPER_ITEM_COUNT. For example, with 10 and one thread,
                // the 11th waiting item starts a second. The <= test allows one main thread plus
                // MAX_DOWNLOAD_HELPER_THREADS helpers.
                if (i_ThumbThreads == 0 ||
                    (m_ThumbQueue.Count > i_ThumbThreads * Defs.THUMB_THREAD_START_HELPER_ITEM_COUNT &&
                     i_ThumbThreads <= Defs.MAX_DOWNLOAD_HELPER_THREADS))
                {
                    i_ThumbThreads++;
                    Thread thumbThread = new Thread(DownloadThumbnails);
                    thumbThread.IsBackground = true;
                    thumbThread.Start();
                }
            }
        }

        private void DownloadThumbnails()
        {
            while (true)
            {
                ThumbInfo ti;
                lock (m_ThumbQueue)
                {
                    if (m_ThumbQueue.Count == 0)
                    {
                        // The count drops under the same lock as Enqueue, so an item queued after
                        // this sees zero threads and starts one.
                        i_ThumbThreads--;
                        return;
                    }
                    ti = m_ThumbQueue.Dequeue();
                }

                try
                {
                    string url = String.IsNullOrEmpty(ti.ThumbURL) ? Defs.URL_GET_ASSET_THUMB : ti.ThumbURL;
                    DownloadFile(CreateRequest(url, ti.ID, ti.AssetType, ti.AssetGroup), ti.ThumbnailPath, null);

                    PixAsset pa = ti.Tag as PixAsset;
                    if (pa != null)
                    {
                        // The thumbnail is decoded only after the file is fully in place.
                        pa.Thumbnail = Utils.ExtractThumbnail(ti.ThumbnailPath);
                        pa.ThumbNailDownloadComplete();
                    }
                    else
                        ((PixAssetGroup)ti.Tag).ThumbNailDownloadComplete();
                }
                catch (Exception x)
                {
                    WelnoTixConfig.Instance.LogError(x, s_ListVersion);
                }
                // The pause between requests throttles the server and applies after failures too.
                Thread.Sleep(Defs.THUMB_DOWNLOAD_THREAD_SLEEP);
            }
        }
        #endregion
    }
}
