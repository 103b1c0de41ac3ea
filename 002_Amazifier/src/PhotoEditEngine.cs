/*
 * Keeps one open photo in memory as two pixel buffers: m_Original holds the committed image and
 * m_WorkingCopy holds the preview that effects and renders write into. Apply copies the working
 * copy into the original and marks a save as pending. Undo and redo are two observable collections
 * used as stacks with the newest entry at index 0, and each entry can point at a snapshot file in
 * a per-photo scratch folder. A shared instance is created lazily through Instance. LoadFile must
 * run before most other members, because they dereference the photo and both buffers without
 * checking; CloseFile or ShutDown releases everything again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Runtime.CompilerServices;
using System.IO;

using WelnoTix.Base;
using WelnoTix.Base.Win32;
using WelnoTix.Imaging;
using WelnoTix.PhotoEffects;
using WelnoTix.AssetManager;
 
/// <summary>
/// PhotoEditEngine - this is a singleton class.
///                   it provides various abilities to manipulate a photo
/// </summary>
namespace Amazifier
{
    /// <summary>
    /// Raises PropertyChanged so bound views can refresh after a load, save, apply or close.
    /// </summary>
    public class PhotoEditEngine : IPhotoEditEngine, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;        
        /// <summary>
        /// Any exception thrown by a subscriber is swallowed, so one failing handler cannot abort
        /// the load, save or apply that raised the notification.
        /// </summary>
        protected void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propName);
                try
                {
                    PropertyChanged(this, e);
                }
                catch { }
            }
        }

        /// <summary>
        /// Members
        /// </summary>
        private static PhotoEditEngine m_Singleton = null;
        /// <summary>
        /// Guards only the lazy creation in Instance; no other member here takes this lock.
        /// </summary>
        private static Object m_Lock = new Object();      
        /// <summary>
        /// Null until LoadFile runs and again after CloseFile or ShutDown; most methods dereference
        /// it without a check.
        /// </summary>
        private IPhoto m_Photo;
        /// <summary>
        /// Committed pixels. They are overwritten only by Apply and are the source for whole-image
        /// and rectangle undo snapshots.
        /// </summary>
        private PixBitmap m_Original;
        /// <summary>
        /// Preview pixels. Renders and restored undo data land here first; Apply copies them into
        /// m_Original, and Cancel copies m_Original back over them.
        /// </summary>
        private PixBitmap m_WorkingCopy;
        /// <summary>
        /// Scratch folder for undo and redo snapshot files. It is empty until LoadFile sets it, and
        /// CloseFile and ShutDown delete it.
        /// </summary>
        private String s_WorkingFolder = "";
        private BitmapImage m_ThumbNail;
        /// <summary>
        /// Used as a stack: Insert(0, ...) pushes and First() with RemoveAt(0) pops, so Last() is
        /// the oldest entry, which CleanUpUndoDir evicts first.
        /// </summary>
        private ObservableCollection<UndoData> m_UndoStack = new ObservableCollection<UndoData>();
        private ObservableCollection<UndoData> m_RedoStack = new ObservableCollection<UndoData>();
        /// <summary>
        /// Newest first, capped at MaxRecentFiles by LoadFile, and mirrored to the config by
        /// SaveRecentFiles.
        /// </summary>
        private ObservableCollection<RecentFile> m_RecentFiles = new ObservableCollection<RecentFile>();
        private ObservableCollection<PhotoEffect> lst_PhotoEffects = new ObservableCollection<PhotoEffect>();
        private ObservableCollection<PhotoEffect> lst_TouchupEffects = new ObservableCollection<PhotoEffect>();
        /// <summary>
        /// Set by Apply, RegisterUndo, CreateUndoDataPixElement and SetSavePending; cleared by
        /// LoadFile and SaveFile.
        /// </summary>
        private Boolean b_PendingSave = false;
        /// <summary>
        /// Folder holding a thumbnail copy for each recent entry.
        /// </summary>
        private String s_RecentFilesDir = null;

        /// <summary>
        /// Constructor
        /// </summary>
        private PhotoEditEngine()
        {
            // Plain concatenation, so WorkingFolder is expected to end with a separator; for
            // example, "C:\\Work\\" becomes "C:\\Work\\Recent\\".
            s_RecentFilesDir = WelnoTixConfig.Instance.WorkingFolder + "Recent\\";
            if (!Directory.Exists(s_RecentFilesDir)) Directory.CreateDirectory(s_RecentFilesDir);
            // Rebuilds the recent list from the stored paths. Each thumbnail is looked up by file
            // name in the recent folder, so "D:\\Pics\\cat.jpg" maps to s_RecentFilesDir +
            // "cat.jpg".
            List<String> lst = WelnoTixConfig.Instance.RecentFiles;
            foreach (String s in lst)
            {
                m_RecentFiles.Add(new RecentFile(s, s_RecentFilesDir + Path.GetFileName(s)));
            }
            
            //Fill Photo Effects
            lst_PhotoEffects.Add((PhotoEffect)(new BlackAndWhiteEffect()));
            // The order of these Add calls is the order of items in the PhotoEffects collection.
            lst_PhotoEffects.Add((PhotoEffect)(new SepiaEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new GrayScaleEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new InvertColorEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new MonochromeEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new SoftenEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new SharpenEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new PixelateEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new PencilSketchEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new SketchGraniteEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new EmbossEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new ZoomBlurEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new DirectionBlurEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new WaveWarperEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new LightStreakEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new SmoothMagnifyEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new BandsEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new OldMovie()));
            lst_PhotoEffects.Add((PhotoEffect)(new TilerEffect()));            
            lst_PhotoEffects.Add((PhotoEffect)(new VignetteEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new ToonShaderEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new HSBEffect()));
            lst_PhotoEffects.Add((PhotoEffect)(new GammaCorrectionEffect()));

            //Fill Touch up Effects
            lst_TouchupEffects.Add((PhotoEffect)(new RedEyeRemoveEffect()));
            // Touch-up effects go into their own collection, exposed separately through
            // TouchupEffects.
            lst_TouchupEffects.Add((PhotoEffect)(new WhitenTeeth()));
            lst_TouchupEffects.Add((PhotoEffect)(new ScratchRemove()));
            lst_TouchupEffects.Add((PhotoEffect)(new WrinkleSmoother()));
            lst_TouchupEffects.Add((PhotoEffect)(new EyeColor()));
            lst_TouchupEffects.Add((PhotoEffect)(new HairColor()));
            lst_TouchupEffects.Add((PhotoEffect)(new LipColor()));
            lst_TouchupEffects.Add((PhotoEffect)(new Blush()));
            lst_TouchupEffects.Add((PhotoEffect)(new PumpUp()));
            lst_TouchupEffects.Add((PhotoEffect)(new SlimDown()));                        
        }

        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static PhotoEditEngine Instance
        {
            get
            {
                // Every access takes the lock, so the constructor, which touches the disk and the
                // config, runs exactly once even when the first calls come from several threads.
                lock (m_Lock)
                {
                    if (m_Singleton == null)
                    {
                        m_Singleton = new PhotoEditEngine();
                    }
                    return m_Singleton;
                }
            }
        }

        /// <summary>
        /// CurrentPhoto
        /// </summary>
        public IPhoto CurrentPhoto
        {
            get { return m_Photo; }
        }

        /// <summary>
        /// Original
        /// </summary>
        public PixBitmap Original
        {
            get { return m_Original; }
        }

        /// <summary>
        /// WorkingCopy
        /// </summary>
        public PixBitmap WorkingCopy
        {
            get { return m_WorkingCopy; }            
        }

        /// <summary>
        /// Thumbnail
        /// </summary>
        public BitmapImage ThumbNail
        {
            get { return m_ThumbNail; }
        }

                        
        /// <summary>
        /// SavePending (Pending Changes to be saved)
        /// </summary>
        public Boolean SavePending
        {
            get { return b_PendingSave; }
        }

        /// <summary>
        /// ImageTitle
        /// </summary>
        public String ImageTitle
        {
            get
            {
                // Null with no photo loaded. Otherwise it returns a non-empty Title, falling back
                // to Name.
                if (m_Photo == null) return null;
                if (!String.IsNullOrEmpty(m_Photo.Title)) return m_Photo.Title;
                else return m_Photo.Name;
            }
        }

        /// <summary>
        /// PhotoWidth
        /// </summary>
        public Double PhotoWidth
        {
            get
            {
                // NaN rather than 0 signals that no image is loaded.
                if (m_Original != null) return m_Original.PixelWidth;
                return Double.NaN;
            }
        }

        /// <summary>
        /// PhotoHeight
        /// </summary>
        public Double PhotoHeight
        {
            get
            {
                if (m_Original != null) return m_Original.PixelHeight;
                return Double.NaN;
            }
        }

        /// <summary>
        /// PhotoAspect
        /// </summary>
        public Double PhotoAspect
        {
            get
            {
                // A 1600x1200 image gives 1600 / 1200 = 1.333...
                if (m_Original != null) return (Double)m_Original.PixelWidth / (Double)m_Original.PixelHeight;
                return Double.NaN;
            }
        }

        /// <summary>
        /// UndoStack (Bindable Data)
        /// </summary>
        public ObservableCollection<UndoData> UndoStack
        {
            get { return m_UndoStack; }
        }

        /// <summary>
        /// RedoStack (Bindable Data)
        /// </summary>
        public ObservableCollection<UndoData> RedoStack
        {
            get { return m_RedoStack; }
        }

        /// <summary>
        /// RecentFiles (Bindable)
        /// </summary>
        public ObservableCollection<RecentFile> RecentFiles
        {
            get { return m_RecentFiles; }
        }

        /// <summary>
        /// PhotoEffects (Bindable)
        /// </summary>
        public ObservableCollection<PhotoEffect> PhotoEffects
        {
            get { return lst_PhotoEffects; }
        }

        /// <summary>
        /// TouchupEffects (Bindable)
        /// </summary>
        public ObservableCollection<PhotoEffect> TouchupEffects
        {
            get { return lst_TouchupEffects; }
        }

        /// <summary>
        /// CommonImageSizes
        /// </summary>
        public List<CommonImageSize> CommonImageSizes
        {
            get { return CommonImageSize.KnownSizes; }
        }

        /// <summary>
        /// Load File
        /// </summary>
        /// <param name="p"></param>
        public void LoadFile(IPhoto p)
        {
            //Set the Photo
            m_Photo = p;
            // p must not be null, and its local copy must exist, because File.Open with
            // FileMode.Open throws otherwise.
            String sPath = m_Photo.LocalCopyFullPath;

            // Reset before decoding so the new photo starts with nothing pending.
            b_PendingSave = false;
            BitmapDecoder mBitmapDecoder = null;
            BitmapSource srcImage = null;
            using (FileStream fs = File.Open(sPath, FileMode.Open)) 
            {
                // BitmapCacheOption.OnLoad decodes fully while the stream is open, so the frame
                // stays usable after the using block closes the file. Only the first frame is
                // taken.
                mBitmapDecoder = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                srcImage = mBitmapDecoder.Frames[0];
            }
            // Two separate PixBitmaps are built from one source, so previews drawn into the
            // working copy leave the original untouched until Apply.
            m_Original = PixBitmap.Create(srcImage);
            m_WorkingCopy = PixBitmap.Create(srcImage);
            // Drops the decoder references and forces a collection so the decoded source can be
            // reclaimed before the scratch and recent-file work.
            mBitmapDecoder = null;
            srcImage = null;
            GC.Collect();

            //Start new session
            s_WorkingFolder = WelnoTixConfig.Instance.WorkingFolder + "Editor\\Scratch\\" + Path.GetFileNameWithoutExtension(sPath) + "\\";
            // The scratch folder is keyed by the file name without its extension; for example,
            // "cat.jpg" gives WorkingFolder + "Editor\\Scratch\\cat\\".
            if (!Directory.Exists(s_WorkingFolder)) { Directory.CreateDirectory(s_WorkingFolder); }

            //Add to recent files
            String recentFilePath = s_RecentFilesDir + m_Photo.Name;

            RecentFile rf = null;
            // The thumbnail copy is named after m_Photo.Name inside the recent folder.
            RecentFile nrf = new RecentFile(m_Photo.FullName, recentFilePath);

            //Search recent files for a matching path and remove. Re-Add later
            String cp = nrf.FullPath.ToLowerInvariant();
            // The match ignores case, so reopening a file moves its entry to the front instead of
            // adding a duplicate.
            foreach (RecentFile rfSearch in m_RecentFiles)
            {
                if (rfSearch.FullPath.ToLowerInvariant() == cp) { rf = rfSearch; break; }
            }
            if (rf != null) m_RecentFiles.Remove(rf);
                            
            //Save thumbnail while we have the chance
            if (!File.Exists(recentFilePath))
            {
                // The thumbnail is copied only the first time. A failed copy is ignored and
                // loading goes on without it.
                try { File.Copy(m_Photo.ThumbnailFullPath, recentFilePath, true); }
                catch { }
            }

            m_RecentFiles.Insert(0, nrf);
            // Only the last item is trimmed, which is enough when the list was within the cap
            // before this insert: with a cap of 10 and 10 entries, the insert makes 11 and the
            // trim brings it back to 10.
            if (m_RecentFiles.Count > WelnoTixConfig.Instance.MaxRecentFiles) { m_RecentFiles.RemoveAt(m_RecentFiles.Count - 1); }
            // Written back to the config on every load.
            SaveRecentFiles();

            // The photo's recorded size comes from the decoded pixels; GetOldCopy later decodes
            // with these values.
            m_Photo.Height = m_Original.PixelHeight;
            m_Photo.Width = m_Original.PixelWidth;                
            m_ThumbNail = Utils.ExtractThumbnail(sPath);

            // Metadata loads on a thread-pool thread, at the same time as the rest of this method
            // and whatever the caller does next.
            ThreadPool.QueueUserWorkItem(new WaitCallback(LoadMetaDataAsync));

            //Triger all properties to get all the screens updated
            TriggerAllPropertiesChanged();                
        }

        /// <summary>
        /// Save File
        /// </summary>
        public void SaveFile(Boolean copyMetaData)
        {
            // Returns without writing anything when no change is pending.
            if (b_PendingSave == false) return;
            // m_Original is encoded, not the working copy, as PNG over the photo's local copy,
            // whatever extension that path has.
            String sPath = m_Photo.LocalCopyFullPath;

            //Save image to disk            
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            if (encoder != null)
            {
                // FileMode.Create truncates an existing file before the new data is written.
                using (FileStream fs = new FileStream(sPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    encoder.Frames.Add(BitmapFrame.Create(m_Original.BmpSource));
                    encoder.Save(fs);
                }
            }
            encoder = null;

            // Cleared only after the encoder has finished, so a throwing save leaves the flag set.
            b_PendingSave = false;
            OnPropertyChanged("SavePending");
            OnPropertyChanged("ImageTitle");
        }

        /// <summary>
        /// Close File
        /// </summary>
        public void CloseFile()
        {
            // Buffers are released and set to null, so property getters such as PhotoWidth report
            // NaN afterwards.
            if (m_Original != null) { m_Original.Dispose(); m_Original = null; }
            if (m_WorkingCopy != null) { m_WorkingCopy.Dispose(); m_WorkingCopy = null; }
            // Both stacks delete their snapshot files first, then the scratch folder itself is
            // removed.
            ClearUndoData();
            ClearRedoData();
            if (m_Photo != null) { m_Photo.DeleteLocalCopy(); m_Photo = null; }
            // The existence check lets this run even when the folder was never created or is
            // already gone.
            if (Directory.Exists(s_WorkingFolder)) { Utils.DeleteDir(s_WorkingFolder); }
            m_Photo = null;
            TriggerAllPropertiesChanged();
        }

        /// <summary>
        /// CreateUndoDataWholeImage
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="description"></param>
        /// <param name="img"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public UndoData CreateUndoDataWholeImage(string actionName, string description, BitmapSource img, double width, double height)
        {
            //Create Save File and Save the Image
            UndoData ud = new UndoData();
            // The snapshot of img is written to disk now and the entry is pushed onto the undo
            // stack. The redo stack is not cleared and SavePending is not set here; RenderAndApply
            // and ApplyFromImage clear redo before calling this.
            ud.Action = ActionType.WholeImageUndo;

            String saveAs = SaveUndoFile(img);
            FileInfo fi = new FileInfo(saveAs);
            // Records the snapshot's size on disk.
            ud.UndoFileSize = fi.Length;
            ud.FileName = saveAs;

            ud.ActionName = actionName;
            ud.Description = description;
            ud.Width = width;
            ud.Height = height;
            m_UndoStack.Insert(0, ud);            
            return ud;
        }

        /// <summary>
        /// CreateUndoDataRectRegion
        /// </summary>
        /// <returns></returns>
        public UndoData CreateUndoDataRectRgn(string actionName, string description, Int32Rect rect)
        {
            //Create Save File and Save the Image
            UndoData ud = new UndoData();
            ud.Action = ActionType.RectRegionUndo;

            // Four bytes per pixel with a stride of Width * 4, so a 100x50 rectangle needs 20000
            // bytes and a 400-byte stride; the bytes are then labelled Bgra32.
            byte[] ba = new byte[rect.Width * rect.Height * 4];
            // Reads from m_Original, the committed state, so undoing restores the rectangle as it
            // was before the pending edit.
            m_Original.CopyPixels(rect, ba, rect.Width * 4, 0);
            BitmapSource im = BitmapSource.Create(rect.Width, rect.Height, 96.0, 96.0, PixelFormats.Bgra32, null, ba, rect.Width * 4);

            String saveAs = SaveUndoFile(im);
            
            FileInfo fi = new FileInfo(saveAs);
            ud.UndoFileSize = fi.Length;
            ud.ActionName = actionName;

            ud.FileName = saveAs;

            ud.Description = description;
            ud.Height = rect.Height;
            ud.Width = rect.Width;
            // The rectangle's origin is stored so RestoreState can write the pixels back at the
            // same place.
            ud.StartingPoint = new System.Windows.Point(rect.X, rect.Y);
            m_UndoStack.Insert(0, ud);
            return ud;
        }

        /// <summary>
        /// CreateUndoDataPixElement
        /// </summary>
        /// <param name="pud"></param>
        /// <returns></returns>
        public UndoData CreateUndoDataPixElement(PixElementUndo pud)
        {
            // For example, an action of Add with AssetType Stickers gives "Add Sticker"; every
            // other asset type gives "Add Seal".
            String descr = pud.PeActionType.ToString() + " ";
            descr += (pud.AssetType == PixAssetType.Stickers) ? "Sticker" : "Seal";

            UndoData ud = new UndoData();
            // No snapshot file is written. Undo pops entries of this action type and returns
            // without touching the redo stack; UndoPixElement is the path that moves them to redo.
            ud.Action = ActionType.PixElementUndo;                        
            ud.ActionName = descr;
            ud.AddPixElementUndo(pud);
            // Unlike the image snapshots, this marks the photo as changed.
            b_PendingSave = true;
            m_UndoStack.Insert(0, ud);            
            return ud;
        }

        /// <summary>
        /// CreateCombineAllUndo
        /// </summary>
        /// <param name="peList"></param>
        /// <param name="bsInkSheet"></param>
        /// <returns></returns>
        public UndoData CreateCombineAllUndo(List<PixElementUndo> peList, BitmapSource bsInkSheet)
        {
            //Create Save File and Save the Image
            UndoData ud = new UndoData();
            // A combine-all entry keeps the element states, an optional snapshot of the drawing
            // sheet and a full snapshot of m_Original, each in its own field.
            ud.Action = ActionType.CombineAllUndo;
            ud.ActionName = "Combine All";

            //Add Managed Elements to be restored
            ud.PixUndoList.AddRange(peList);

            //Save the drawing sheet image
            if (bsInkSheet != null)
            {
                // Stored separately from FileName. ClearUndoData, ClearRedoData and CleanUpUndoDir
                // handle only FileName.
                ud.DrawingSurfaceFileName = SaveUndoFile(bsInkSheet);
            }
            

            // Snapshot of the committed image before the combine is applied; RestoreState copies
            // it back byte for byte.
            String saveAs = SaveUndoFile(m_Original.BmpSource);
            FileInfo fi = new FileInfo(saveAs);
            ud.UndoFileSize = fi.Length;
            ud.FileName = saveAs;
            m_UndoStack.Insert(0, ud);            
            return ud;
        }

        /// <summary>
        /// Register Undo (such as the drawing of an element
        /// </summary>
        /// <param name="ud"></param>
        public void RegisterUndo(UndoData ud)
        {
            // Pushes an entry the caller built itself and marks the photo as changed.
            b_PendingSave = true;
            m_UndoStack.Insert(0, ud);
        }

        /// <summary>
        /// CreateUndoDataScribble
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public UndoData CreateUndoDataScribble(byte[] data)
        {
            //Create Save File and Save the Points Array
            UndoData ud = new UndoData();
            // The raw stroke bytes are written to a file, but the entry is not pushed;
            // UndoScribbleStroke and RedoScribbleStroke push it onto the opposite stack.
            ud.Action = ActionType.ScribbleUndo;

            String saveAs = SaveUndoFile(data);
            
            FileInfo fi = new FileInfo(saveAs);
            ud.UndoFileSize = fi.Length;
            ud.FileName = saveAs;
            ud.ActionName = "Drawing Stroke";
            ud.Description = "";                        
            return ud;
        }

        /// <summary>
        /// Undo
        /// </summary>
        public void Undo()
        {                  
            // An empty undo stack makes this a no-op.
            if (m_UndoStack.Count < 1) return; //We don't have any undo data!!

            UndoData ud = m_UndoStack.First();
            m_UndoStack.RemoveAt(0);
            // urd captures the state as it is now, before the restore, so a later Redo can return
            // to it.
            UndoData urd = new UndoData();
            urd.ActionName = ud.ActionName;
            urd.Action = ud.Action;

            urd.Description = ud.Description;
            switch (ud.Action)
            {
                case ActionType.WholeImageUndo:
                    //Get Boundaries
                    BitmapSource bsw = m_Original.BmpSource;
                    urd.Width = m_Original.Width;
                    urd.Height = m_Original.Height;

                    urd.FileName = SaveUndoFile(bsw); //UNDO DATA
                    FileInfo fiw = new FileInfo(urd.FileName);
                    urd.UndoFileSize = fiw.Length;
                    break;

                case ActionType.RectRegionUndo:
                    //Get Boundaries
                    byte[] ba = new byte[(int)(ud.Width * ud.Height * 4)];
                    m_Original.CopyPixels(new Int32Rect((int)ud.StartingPoint.X, (int)ud.StartingPoint.Y, (int)ud.Width, (int)ud.Height), ba, (int)ud.Width * 4, 0);
                    BitmapSource bs = BitmapSource.Create((int)ud.Width, (int)ud.Height, 96.0, 96.0, PixelFormats.Bgra32, null, ba, (int)ud.Width * 4);

                    urd.FileName = SaveUndoFile(bs); //UNDO DATA
                    FileInfo fi = new FileInfo(urd.FileName);
                    ud.UndoFileSize = fi.Length;
                    urd.Width = ud.Width;
                    urd.Height = ud.Height;
                    urd.StartingPoint = ud.StartingPoint;
                    break;

                // The entry has already been popped, so it is simply discarded: nothing is pushed
                // to redo and no state is restored.
                case ActionType.PixElementUndo:
                    return;
            }
            // Action types without a case here, such as scribble and combine-all, reach this point
            // with urd carrying only the name, action and description.
            m_RedoStack.Insert(0, urd);
            // RestoreState writes ud's snapshot into the working copy, commits it through Apply
            // and deletes ud's file.
            RestoreState(ud);
        }

        //We can undo PixElements without restoring state
        public void UndoPixElement(PixElementUndo rd)
        {
            // Acts only when the top entry is a PixElement entry; otherwise both stacks stay
            // unchanged.
            if (m_UndoStack.Count < 1) return; //We don't have any undo data!!                     

            UndoData ud = m_UndoStack.First();
            if (ud.Action != ActionType.PixElementUndo) return;               
            m_UndoStack.RemoveAt(0);

            // The same entry object moves to the redo stack, now holding only the state the caller
            // passed in. No pixels change and SavePending is left alone.
            ud.PixUndoList.Clear();
            ud.PixUndoList.Add(rd);            
            m_RedoStack.Insert(0, ud);            
        }

        /// <summary>
        /// UndoScribbleStroke
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] UndoScribbleStroke(byte[] data)
        {
            // A null return means there is nothing to undo, either because the stack is empty or
            // because the top entry is not a stroke.
            if (m_UndoStack.Count < 1) return null; //We don't have any undo data!!
            UndoData ud = m_UndoStack.First();
            if (ud.Action != ActionType.ScribbleUndo) return null; //The top item on the stack is not a scribble            
            m_UndoStack.RemoveAt(0);

            // The caller's current stroke bytes become a new redo entry with its own file.
            UndoData urd = CreateUndoDataScribble(data);            
            m_RedoStack.Insert(0, urd);

            // The stroke bytes stored in the popped entry are returned for the caller to redraw;
            // that entry's file is not deleted here.
            byte[] oldData = GetUndoStrokeData(ud.FileName);
            return oldData;
        }

        /// <summary>
        /// Redo
        /// </summary>
        public void Redo()
        {
            if (m_RedoStack.Count < 1) return; //We don't have any redo data

            // Trims the undo folder before anything is pushed back onto the undo stack, which can
            // evict the oldest undo entries.
            CleanUpUndoDir();

            UndoData ud = m_RedoStack.First();
            m_RedoStack.RemoveAt(0);

            // Action is copied to urd, so the undo entry pushed back restores the same way.
            UndoData urd = new UndoData();
            urd.ActionName = ud.ActionName;
            urd.Action = ud.Action;
            urd.Description = ud.Description;
            switch (ud.Action)
            {
                case ActionType.WholeImageUndo:
                    //Get Boundaries
                    BitmapSource bsw = m_Original.BmpSource;
                    urd.Width = m_Original.Width;
                    urd.Height = m_Original.Height;
                    urd.FileName = SaveUndoFile(bsw);
                    FileInfo fiw = new FileInfo(urd.FileName);
                    ud.UndoFileSize = fiw.Length;
                    break;

                case ActionType.RectRegionUndo:
                    //Get Boundaries
                    byte[] ba = new byte[(int)(ud.Width * ud.Height * 4)];
                    // The rectangle is read from m_WorkingCopy before RestoreState overwrites it.
                    m_WorkingCopy.CopyPixels(new Int32Rect((int)ud.StartingPoint.X, (int)ud.StartingPoint.Y, (int)ud.Width, (int)ud.Height), ba, (int)ud.Width * 4, 0);
                    BitmapSource bs = BitmapSource.Create((int)ud.Width, (int)ud.Height, 96.0, 96.0, PixelFormats.Bgra32, null, ba, (int)ud.Width * 4);

                    urd.FileName = SaveUndoFile(bs);
                    FileInfo fi = new FileInfo(urd.FileName);
                    ud.UndoFileSize = fi.Length;
                    urd.Width = ud.Width;
                    urd.Height = ud.Height;
                    urd.StartingPoint = ud.StartingPoint;
                    break;

                // A popped PixElement entry is dropped here without going back onto the undo
                // stack.
                case ActionType.PixElementUndo:
                    return;
            }
            m_UndoStack.Insert(0, urd);            
            // Applies the redo snapshot to the working copy, commits it and deletes that snapshot
            // file.
            RestoreState(ud);
        }


        /// <summary>
        /// RedoPixElement
        /// </summary>
        /// <param name="ud"></param>
        public void RedoPixElement(PixElementUndo ud)
        {
            // Mirror of UndoPixElement: acts only when the top redo entry is a PixElement entry,
            // and moves it back with the caller's state.
            if (m_RedoStack.Count < 1) return; //We don't have any redo data            

            CleanUpUndoDir();

            UndoData urd = m_RedoStack.First();
            if (urd.Action != ActionType.PixElementUndo) return;
            m_RedoStack.RemoveAt(0);

            urd.PixUndoList.Clear();
            urd.PixUndoList.Add(ud);
            m_UndoStack.Insert(0, urd);            
        }


        /// <summary>
        /// RedoScribbleStroke
        /// </summary>
        /// <param name="points"></param>
        public void RedoScribbleStroke(byte[] points)
        {
            if (m_RedoStack.Count < 1) return; //We don't have any undo data!!
            CleanUpUndoDir();
            UndoData ud = m_RedoStack.First();
            // Leaves both stacks as they are unless the top redo entry is a stroke.
            if (ud.Action != ActionType.ScribbleUndo) return; //The top item on the stack is not a scribble            
            m_RedoStack.RemoveAt(0);

            // The caller's stroke bytes become a new undo entry. The popped redo entry's file is
            // neither read nor deleted here.
            UndoData urd = CreateUndoDataScribble(points);
            m_UndoStack.Insert(0, urd);

        }

        /// <summary>
        /// RedoCombineAll
        /// </summary>
        internal void RedoCombineAll()
        {
            if (m_RedoStack.Count < 1) return; //We don't have any undo data!!
            CleanUpUndoDir();
            UndoData ud = m_RedoStack.First();
            // Only pops a combine-all entry: nothing goes onto the undo stack and no pixels are
            // restored.
            if (ud.Action != ActionType.CombineAllUndo) return; //The top item on the stack is not a combine all
            m_RedoStack.RemoveAt(0);
        }

        /// <summary>
        /// RemoveRecentFile
        /// </summary>
        /// <param name="path"></param>
        public void RemoveRecentFile(String path)
        {            
            // Throws on a null path. The match ignores case, in the same way as LoadFile.
            String cp = path.ToLowerInvariant();
            RecentFile rf = null;
            foreach (RecentFile rfSearch in m_RecentFiles)
            {
                if (cp == rfSearch.FullPath.ToLowerInvariant()) { rf = rfSearch; break; }
            }
            if (rf != null) m_RecentFiles.Remove(rf);
            //Delete the thumbnail file too
            if (rf != null)
            {
                // If the thumbnail cannot be deleted now, for example because it is in use,
                // deletion is requested at the next reboot through MoveFileEx with
                // MOVEFILE_DELAY_UNTIL_REBOOT.
                try { File.Delete(rf.ThumbnailPath); }
                catch { Win32.MoveFileEx(rf.ThumbnailPath, "", MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT); }
            }
            
            // The config is rewritten even when no entry matched.
            SaveRecentFiles();
        }



        /// <summary>
        /// Apply
        /// </summary>
        public void Apply(String actionName, String desc)
        {
            if (actionName != null)//We don't want to create undo data for all actions like when resizing a photo because it adds a lot of unnecessary undo items that don't manage state correctly
            {
                // With a name, the committed image is snapshotted before it is overwritten. The
                // redo stack is left as it is.
                CreateUndoDataWholeImage(actionName, desc, m_Original.BmpSource, m_Original.Width, m_Original.Height);
            }
            if ((m_WorkingCopy.PixelHeight == m_Original.PixelHeight) && (m_WorkingCopy.PixelWidth == m_Original.PixelWidth))
            {
                // With equal sizes, the working copy's pixels are copied straight into
                // m_Original's existing buffer.
                m_WorkingCopy.CopyPixels(new Int32Rect(0, 0, m_WorkingCopy.PixelWidth, m_WorkingCopy.PixelHeight), m_Original.Buffer, m_Original.BufferSize, m_Original.Stride);
            }
            else //We can't just "CopyPixels" and cross fingers and hope that it works, Dispose first. Then carefully re-create the buffer
            {
                // A different size, as after a crop, resize or rotate, means m_Original is rebuilt
                // from the working copy. Size-dependent properties change, so all bindings are
                // notified.
                m_Original.Dispose(); m_Original = null;
                GC.Collect();
                m_Original = PixBitmap.Create(m_WorkingCopy.BmpSource);
                TriggerAllPropertiesChanged();
            }
            // The thumbnail is taken from the local copy on disk, which only SaveFile rewrites, so
            // it shows the last saved content.
            m_ThumbNail = Utils.ExtractThumbnail(m_Photo.LocalCopyFullPath);
            b_PendingSave = true;
            // m_Original is invalidated so that views built on it pick up the new pixels.
            m_Original.Invalidate();
        }

        /// <summary>
        /// RenderAndApply
        /// </summary>
        /// <param name="fe"></param>
        public void RenderAndApply(FrameworkElement fe, string actionName, string desc)
        {
            // Forces a layout pass so ActualWidth and ActualHeight are current before the render.
            fe.UpdateLayout();

            Size size = new Size(fe.ActualWidth, fe.ActualHeight);            
            System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
            r.Width = size.Width;
            r.Height = size.Height;
            r.Fill = new VisualBrush(fe);
            // The size is rounded to whole pixels; for example, 799.6 becomes 800. At 96 dpi one
            // layout unit is one pixel.
            int width = (int)Math.Round(size.Width);
            int height = (int)Math.Round(size.Height);
            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Default);
            // Renders fe itself into the bitmap.
            rtb.Render(fe);

            // Any other named action discards the redo history and snapshots m_Original, so this
            // edit becomes one undo step.
            if (!String.IsNullOrEmpty(actionName) && actionName != "Combine All")
            { //Don't create an undo for Combine All and other runtime created types of where we add undo manually)
                ClearRedoData();
                CreateUndoDataWholeImage(actionName, desc, m_Original.BmpSource, m_Original.Width, m_Original.Height);
            }
            // At 96 dpi, the DIP Width of the render target equals its pixel width, so this
            // compares pixel sizes.
            if ((rtb.Width == m_WorkingCopy.Width) && (rtb.Height == m_WorkingCopy.Height))
            {
                rtb.CopyPixels(new Int32Rect(0, 0, (int)rtb.Width, (int)rtb.Height), m_WorkingCopy.Buffer, m_WorkingCopy.BufferSize, m_WorkingCopy.Stride);
            }
            else //We can't just "CopyPixels" and cross fingers and hope that it works, Dispose first. Then carefully re-create the buffer
            {                
                m_WorkingCopy.Dispose(); m_WorkingCopy = null;
                GC.Collect();
                m_WorkingCopy = PixBitmap.Create(rtb);
            }
            // Commits the working copy into m_Original without a second undo entry, since any
            // entry was already created above.
            Apply(null, null);
            
            m_WorkingCopy.Invalidate();
        }

        /// <summary>
        /// ApplyFromImage - applies the changes from the source image to the content to the existing photo
        /// </summary>
        public void ApplyFromImage(BitmapSource src, string actionName, string desc)
        {
            // Same flow as RenderAndApply, but with a bitmap the caller supplies instead of a
            // rendered element.
            if (actionName != null && actionName != "")
            { //Don't create an undo for Combine All and other runtime created types of where we add undo manually)
                ClearRedoData();
                CreateUndoDataWholeImage(actionName, desc, m_Original.BmpSource, m_Original.Width, m_Original.Height);
            }            
            if ((src.PixelWidth == m_WorkingCopy.Width) && (src.Height == m_WorkingCopy.Height))
            {
                src.CopyPixels(new Int32Rect(0, 0, src.PixelWidth, src.PixelHeight), m_WorkingCopy.Buffer, m_WorkingCopy.BufferSize, m_WorkingCopy.Stride);
            }
            else //We can't just "CopyPixels" and cross fingers and hope that it works, Dispose first. Then carefully re-create the buffer
            {
                m_WorkingCopy.Dispose(); m_WorkingCopy = null;
                GC.Collect();
                // A size mismatch rebuilds the working copy from src; Apply then rebuilds
                // m_Original to match.
                m_WorkingCopy = PixBitmap.Create(src);
            }
            Apply(null, null);
       
            m_WorkingCopy.Invalidate();
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public void Cancel()
        {
            // Does nothing when no photo is loaded.
            if ((m_Original == null) || (m_WorkingCopy == null)) return;
            // Throws away the preview by copying the committed pixels back over the working copy.
            m_Original.CopyPixels(new Int32Rect(0, 0, m_Original.PixelWidth, m_Original.PixelHeight), m_WorkingCopy.Buffer, m_WorkingCopy.BufferSize, m_WorkingCopy.Stride);            
            m_WorkingCopy.Invalidate();
        }

        /// <summary>
        /// ShutDown - free memory, release all resources 
        /// </summary>
        public void ShutDown()
        {
            // Same cleanup as CloseFile, but no property notifications are raised.
            if (m_Original != null) { m_Original.Dispose(); m_Original = null; }
            if (m_WorkingCopy != null) { m_WorkingCopy.Dispose(); m_WorkingCopy = null; }
            ClearUndoData();
            ClearRedoData();            
            if (m_Photo != null) {m_Photo.DeleteLocalCopy();}                       
            if (Directory.Exists(s_WorkingFolder)) { Utils.DeleteDir(s_WorkingFolder); }            
            m_Photo = null;
        }

        /// <summary>
        /// SetSavePending
        /// </summary>
        public void SetSavePending()
        {
            b_PendingSave = true;
        }        

        /// <summary>
        /// SaveTransparent
        /// </summary>
        public void SaveTransparent(Boolean val)
        {
            // Needs a loaded photo, since m_Photo is dereferenced directly.
            m_Photo.ShouldSupportTransparency = val;
        }

        /// <summary>
        /// GetOldCopy - returns a copy of the current photo on disk
        /// </summary>
        /// <returns></returns>
        public BitmapSource GetOldCopy()
        {
            // Decodes the photo's local copy at its recorded size, so it returns the last saved
            // state, not the in-memory edits.
            BitmapImage bi = new BitmapImage();
            using (FileStream fs = new FileStream(m_Photo.LocalCopyFullPath, FileMode.Open))
            {
                bi.BeginInit();
                bi.StreamSource = fs;
                bi.DecodePixelHeight = m_Photo.Height;
                bi.DecodePixelWidth = m_Photo.Width;
                // OnLoad decoding keeps the image usable after the using block closes the stream.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.None;
                bi.EndInit();
            }
            return bi;
        }

        /// <summary>
        /// Clear Recent Files
        /// </summary>
        public void ClearRecentFiles()
        {
            // Only the in-memory list is cleared and thumbnails stay on disk; the config changes
            // at the next SaveRecentFiles call, made by LoadFile or RemoveRecentFile.
            lock (m_RecentFiles) { m_RecentFiles.Clear(); }
        }
        
        /// <summary>
        /// Save Recent Files
        /// </summary>
        private void SaveRecentFiles()
        {
            List<String> lst = new List<String>(m_RecentFiles.Count);
            // Stores full paths newest first, the order in which the constructor reads them back.
            foreach (RecentFile rf in m_RecentFiles) { lst.Add(rf.FullPath); }
            WelnoTixConfig.Instance.RecentFiles = lst;
        }
        
        /// <summary>
        /// TriggerAllPropertiesChanged - trigger property change on all properties such that the UI can be updated
        /// </summary>
        private void TriggerAllPropertiesChanged()
        {
            // Raised after loads, closes and size changes so every view bound to these properties
            // re-reads them.
            OnPropertyChanged("ImageTitle");
            OnPropertyChanged("Original");
            OnPropertyChanged("WorkingCopy");
            OnPropertyChanged("PhotoHeight");
            OnPropertyChanged("PhotoWidth");
            OnPropertyChanged("PhotoAspect");
            OnPropertyChanged("CurrentPhoto");
        }

        /// <summary>
        /// LoadMetaDataAsync
        /// </summary>
        /// <param name="state"></param>
        private void LoadMetaDataAsync(Object state)
        {
            // Exceptions are swallowed, since an unhandled exception on a thread-pool thread ends
            // the process.
            try { m_Photo.LoadMetaData(); }
            catch { }
        }
        
        /// <summary>
        /// SaveUndoFile
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        private String SaveUndoFile(BitmapSource img)
        {
            // The file is named from the current UTC tick count and has no extension, so each
            // snapshot sits directly in s_WorkingFolder.
            String file = DateTime.UtcNow.Ticks.ToString();
            String saveAs = s_WorkingFolder + file;
            // Recreates the scratch folder if it is missing, for example after the folder was
            // removed while entries are still being made.
            if (!Directory.Exists(Path.GetDirectoryName(saveAs)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(saveAs));
            }
            
            using (FileStream fs= new FileStream(saveAs, FileMode.Create)) //Create the file and open for writing            
            {
                PngBitmapEncoder Encoder = new PngBitmapEncoder();
                // The snapshot is stored as interlaced PNG, and GetUndoImageData and GetUndoImage
                // read it back with PngBitmapDecoder.
                Encoder.Interlace = PngInterlaceOption.On;
                Encoder.Frames.Add(BitmapFrame.Create(img));
                Encoder.Save(fs);
                Encoder = null;
            }
            
            return saveAs;
        }

        /// <summary>
        /// SaveUndoFile
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        private String SaveUndoFile(byte[] ba)
        {
            String file = DateTime.UtcNow.Ticks.ToString();
            String saveAs = s_WorkingFolder + file;

            if (!Directory.Exists(Path.GetDirectoryName(saveAs)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(saveAs));
            }
            // The bytes are written as they are, with no header, so GetUndoStrokeData returns
            // exactly what was passed in.
            using (FileStream fs = new FileStream(saveAs, FileMode.Create)) 
            {
                //Write the Points Array
                fs.Write(ba, 0, ba.Length);                
            }
            return saveAs;
        }

        /// <summary>
        /// GetUndoStrokeData
        /// </summary>
        /// <param name="undoFile"></param>
        /// <returns></returns>
        public byte[] GetUndoStrokeData(String undoFile)
        {
            byte[] ba = null;
            // Reads the whole file into memory; a missing file throws.
            ba = File.ReadAllBytes(undoFile);
            return ba;
        }

        /// <summary>
        /// GetUndoImageData
        /// </summary>
        /// <param name="undoFile"></param>
        /// <returns></returns>
        private byte[] GetUndoImageData(String undoFile)
        {
            byte[] ba = null;
            using (Stream mStream = new FileStream(undoFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // PreservePixelFormat keeps the stored format, and OnLoad decodes everything
                // before the stream closes.
                PngBitmapDecoder Decoder = new PngBitmapDecoder(mStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                BitmapSource bsrc = Decoder.Frames[0];
                // Sized at four bytes per pixel with a stride of PixelWidth * 4; for example, a
                // 100x50 snapshot gives 20000 bytes.
                ba = new byte[bsrc.PixelHeight * bsrc.PixelWidth * 4];
                bsrc.CopyPixels(ba, bsrc.PixelWidth * 4, 0);
            }
            return ba;
        }

        /// <summary>
        /// GetUndoImage
        /// </summary>
        /// <param name="undoFile"></param>
        /// <returns></returns>
        public BitmapSource GetUndoImage(String undoFile)
        {
            BitmapSource ba = null;
            using (Stream mStream = new FileStream(undoFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                PngBitmapDecoder Decoder = new PngBitmapDecoder(mStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                // OnLoad caching means the returned frame remains usable after the using block
                // closes the stream.
                ba = Decoder.Frames[0];
            }
            return ba;
        }

        /// <summary>
        /// CleanUpUndoDir
        /// </summary>
        private void CleanUpUndoDir()
        {
            // Returns early when no scratch folder exists, for example before any photo is loaded.
            if (!Directory.Exists(s_WorkingFolder)) return;
            
            String[] ar = Directory.GetFiles(s_WorkingFolder, "*.*");
            long total = 0;
            FileInfo l;
            foreach (String s in ar)
            {
                l = new FileInfo(s);
                // Adds up the size of every file in the scratch folder, including redo and
                // drawing-sheet files.
                total += l.Length;
            }
            UndoData ud = null;
            String s1;
            FileInfo si;
            // 104857600 bytes is 100 * 1024 * 1024. The loop evicts the oldest undo entries until
            // the total drops to the limit or the stack is empty; for example, 110 MB with a 12 MB
            // oldest file stops after one eviction at 98 MB.
            while (total > 104857600L)
            {
                //Disk space allocated for Undo is 100MB
                lock (m_UndoStack)
                {
                    if (m_UndoStack.Count == 0) break;
                    ud = m_UndoStack.Last();
                    m_UndoStack.Remove(ud);
                }
                s1 = ud.FileName;
                // Entries without a FileName, such as PixElement entries, are removed without
                // lowering the total.
                if (!String.IsNullOrEmpty(s1))
                {
                    si = new FileInfo(s1);
                    total -= si.Length;
                    if (File.Exists(s1))
                    {
                        File.Delete(s1);
                    }
                }
            }
        }

        /// <summary>
        /// RestoreState
        /// </summary>
        /// <param name="ud"></param>
        private unsafe void RestoreState(UndoData ud)
        {
            // Entries whose file is missing restore nothing, and File.Exists returns false for a
            // null name.
            if (!File.Exists(ud.FileName)) return;
            String readFile = ud.FileName;
            switch (ud.Action)
            {
                case ActionType.WholeImageUndo:
                    // These geometry actions can change the image size, so the working copy is
                    // rebuilt from the snapshot instead of being copied into the existing buffer.
                    if (ud.ActionName == "Crop Photo" || ud.ActionName == "Rotate Photo" || ud.ActionName == "Resize Photo" || ud.ActionName == "Photo Frame")
                    {
                        m_WorkingCopy.Dispose(); m_WorkingCopy = null;
                        GC.Collect();
                        BitmapSource bsnew = GetUndoImage(readFile);
                        m_WorkingCopy = PixBitmap.Create(bsnew);
                    }
                    else
                    {
                        byte[] imageBuffer = GetUndoImageData(readFile);
                        // Copies BufferSize bytes from the decoded snapshot into the working
                        // buffer through a pointer, which relies on the snapshot having the same
                        // size as the working copy.
                        byte* dest = (byte*)m_WorkingCopy.Buffer;
                        for (int index = 0; index < m_WorkingCopy.BufferSize; index++)
                        {
                            dest[index] = imageBuffer[index];
                        }
                    }
                    break;

                case ActionType.RectRegionUndo:
                    
                    byte[] ba = GetUndoImageData(readFile);

                    // The region is written back through a WriteableBitmap copy of the working
                    // copy, and the whole bitmap is then copied back into the working buffer with
                    // a stride of PixelWidth * 4.
                    WriteableBitmap wb = new WriteableBitmap(m_WorkingCopy.BmpSource);                    
                    wb.WritePixels(new Int32Rect((int)ud.StartingPoint.X, (int)ud.StartingPoint.Y, (int)ud.Width, (int)ud.Height), 
                        ba, (int)ud.Width * 4, 0);
                    wb.CopyPixels(new Int32Rect(0, 0, wb.PixelWidth, wb.PixelHeight), m_WorkingCopy.Buffer, wb.PixelHeight * wb.PixelWidth * 4, wb.PixelWidth * 4);
                    
                    break;                                    

                case ActionType.CombineAllUndo:                    
                    byte[] bac = GetUndoImageData(readFile);
                    // A combine-all entry restores the full snapshot of m_Original that was taken
                    // before the combine.
                    byte* destc = (byte*)m_WorkingCopy.Buffer;
                    for (int index = 0; index < m_WorkingCopy.BufferSize; index++)
                    {
                        destc[index] = bac[index];
                    }
                    
                    break;
            }
            
            // Commits the restored working copy into m_Original without creating another undo
            // entry.
            Apply(null, null);
            m_WorkingCopy.Invalidate();

            // The snapshot has been applied and the opposite stack already holds its own file, so
            // this one is deleted.
            File.Delete(ud.FileName);
        }
        
        /// <summary>
        /// ClearRedoData
        /// </summary>
        private void ClearRedoData()
        {
            foreach (UndoData ud in m_RedoStack)
            {
                // Deletes each entry's snapshot file and ignores failures, so clearing never
                // throws because of the file system.
                if (!String.IsNullOrEmpty(ud.FileName) && File.Exists(ud.FileName))
                {
                    try { File.Delete(ud.FileName); }
                    catch { }
                }
            }
            m_RedoStack.Clear();
        }

        /// <summary>
        /// ClearUndoData
        /// </summary>
        private void ClearUndoData()
        {
            // Same cleanup as ClearRedoData, applied to the undo stack.
            foreach (UndoData ud in m_UndoStack)
            {
                if (!String.IsNullOrEmpty(ud.FileName) && File.Exists(ud.FileName))
                {
                    try { File.Delete(ud.FileName); }
                    catch { }
                }
            }
            m_UndoStack.Clear();
        }
    }
}
