/*
 * Holds much of the state for the photo editor control and the constructor that builds it: colour
 * palettes, default brushes, timers, storyboards, online-service handles and the undo/redo belt.
 * The constructor must create _Env before InitializeComponent, because InitializeAmazifier later
 * writes into it. It then runs InitializeComponent, because resource lookups and named elements
 * used afterwards need the loaded XAML. It then creates the timers, binds the undo and redo lists
 * to MasterBelt and runs the remaining setup steps in a fixed order. Undo and redo step MasterBelt
 * and push its active item back into the editor. The timer and mouse handlers restore panels or
 * close strokes as the UI state changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Runtime;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security.Policy;

using WelnoTix.Imaging;
using WelnoTix.Imaging.FilterEffects;
using Amazifier.AppItems;
using Amazifier.Resources;
using WelnoTix.UIControls;
using Amazifier.Controls;

using WelnoTix.FileBrowser;
using WelnoTix.Printing;
using Amazifier.Multitouch;
using System.Windows.Media.Animation;
using WelnoTix.UIControls.Adorners;
using Microsoft.Win32;
using WelnoTix.Facebook;
using WelnoTix.ShaderEffects;
using WelnoTix.DataConverters;
using AM = WelnoTix.PhotoEffects.Models;
using System.Windows.Markup;
using System.Windows.Media.TextFormatting;

namespace Amazifier
{
    using FwMisc = Amazifier.Misc;
    using Control = System.Windows.Controls.Control;
    using Color = System.Windows.Media.Color;
    using MessageBox = System.Windows.MessageBox;

    #region Image Editing Enumerators
    #endregion


    public partial class PhotoEditorCtrl : System.Windows.Controls.UserControl, INotifyPropertyChanged, IPixElementHost
    {
        #region Private Fields (139)

        private string _MacAddress;
        private string _MemoryAddress;
        private byte[] _MotherboardSerialNumber;
        private long _PhysicalMemory;
        private string _ProcessorId;
        private string _VolumeSerialNumber;
        /// <summary>
        /// Set in the constructor to ISO-8859-1 (Latin-1), a single-byte encoding in which each
        /// character 0–255 maps to exactly one byte and back, so text and byte arrays convert
        /// one-to-one.
        /// </summary>
        private Encoding _encoder;
        private decimal _ntt_Size;
        /// <summary>
        /// WPF measures in device-independent units of 1/96 inch, so a value of 96 makes one unit
        /// equal one pixel.
        /// </summary>
        const int SCREEN_RESOLUTION = 96;
        const int WALL_PAPER_SIZE = 2400;
        const int CELLDSIZE = 2;
        const int NTtCapacity = 500;
        const int HTtCapacity = 500;
        const int VTtCapacity = 500;
        /// <summary>
        /// Used as the TransitionWindowClose interval in milliseconds, so a message stays up for
        /// 1.75 s before timerUsMessageDisplay_Tick hides it.
        /// </summary>
        const int LG_MSG_TIMEOUT = 1750;

        double imgScale;
        double imgOrgX, imgOrgY;

        Cursor btnCursor;
        Cursor cSelect;
        Cursor MiniAmziGrab;
        Cursor MiniAmziZoom;
        /// <summary>
        /// Sized with VTtCapacity, so VTrak1 is built with a capacity of 500.
        /// </summary>
        VTPData VTrak1 = new VTPData(VTtCapacity);
        const double textGrowth = 2.2;

        #region UserDefinedColorPalettes

        //Text Overlay Colors - Font Brush and outline
        FillColorHandler txtColors = new FillColorHandler();

        //LipStick Effect colors
        FillColorHandler LipStickColors = new FillColorHandler(new Color[] {
            Color.FromArgb(255, 128, 000, 128),
            Color.FromArgb(255, 255, 051, 051),
            Color.FromArgb(255, 255, 192, 192),
            Color.FromArgb(255, 255, 010, 010),
            Color.FromArgb(255, 222, 000, 064),
            Color.FromArgb(255, 255, 051, 133),
            Color.FromArgb(255, 255, 153, 187),
            Color.FromArgb(255, 255, 104, 139),
            Color.FromArgb(255, 127, 028, 028),
            Color.FromArgb(255, 169, 022, 054),
            Color.FromArgb(255, 200, 050, 072),
            Color.FromArgb(255, 230, 078, 090),
            Color.FromArgb(255, 232, 150, 133),
            Color.FromArgb(255, 255, 150, 150)
        });


        //HairColor Effect colors
        FillColorHandler hairColors = new FillColorHandler(new Color[] {
        	Color.FromArgb(255, 051, 025, 000),
            Color.FromArgb(255, 128, 064, 000),
            Color.FromArgb(255, 104, 066, 015),
            Color.FromArgb(255, 135, 054, 000),
            Color.FromArgb(255, 230, 184, 000),
            Color.FromArgb(255, 255, 214, 086),
            Color.FromArgb(255, 255, 241, 183),
            Color.FromArgb(255, 153, 002, 002),
            Color.FromArgb(255, 193, 082, 000),
            Color.FromArgb(255, 122, 030, 160),
            Color.FromArgb(255, 102, 102, 102),
            Color.FromArgb(255, 204, 204, 204),
        });


        //Celeb Skin Tanning Tones
        FillColorHandler SkinPalette = new FillColorHandler(new Color[] {
        	Color.FromArgb(255, 255, 232, 224),
        	Color.FromArgb(255, 255, 180, 160),
        	Color.FromArgb(255, 240, 150, 128),
        	Color.FromArgb(255, 240, 208, 192),
        	Color.FromArgb(255, 225, 180, 150),
        	Color.FromArgb(255, 224, 190, 177),
        	Color.FromArgb(255, 217, 175, 179),
        	Color.FromArgb(255, 184, 158, 150),
        	Color.FromArgb(255, 160, 128, 84),
        	Color.FromArgb(255, 149, 134, 122),
        	Color.FromArgb(255, 100, 032, 20),
        	Color.FromArgb(255, 127, 000, 32),
        });


        //Blush splotch Effect colors
        FillColorHandler BlushColors = new FillColorHandler(new Color[] {
            Color.FromArgb(255, 202, 110, 108),
            Color.FromArgb(255, 230, 120, 120),
            Color.FromArgb(255, 220, 120, 130),
            Color.FromArgb(255, 240, 160, 160),
            Color.FromArgb(255, 255, 153, 153),
            Color.FromArgb(255, 255, 170, 170),
            Color.FromArgb(255, 255, 180, 180),
            Color.FromArgb(255, 255, 190, 190),
            Color.FromArgb(255, 200, 150, 150),
            Color.FromArgb(255, 190, 130, 130),
            Color.FromArgb(255, 150, 100, 100),
            Color.FromArgb(255, 102, 051, 051),
            Color.FromArgb(255, 151, 051, 051)
        });


        //Eye colors
        FillColorHandler EyeColors = new FillColorHandler(new Color[] {
            Color.FromArgb(255, 051, 051, 051),
            Color.FromArgb(255, 051, 009, 051),
            Color.FromArgb(255, 011, 051, 051),
            Color.FromArgb(255, 051, 005, 000),
            Color.FromArgb(255, 051, 039, 000),
            Color.FromArgb(255, 000, 051, 022),
            Color.FromArgb(255, 015, 051, 000),
            Color.FromArgb(255, 149, 134, 122),
            Color.FromArgb(255, 041, 016, 005),
            Color.FromArgb(255, 080, 033, 010),
            Color.FromArgb(255, 010, 076, 100),
            Color.FromArgb(255, 000, 128, 000),
        });

        #endregion

        #region Default Drawing Brushes

        SolidColorBrush grayBrush = new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
        SolidColorBrush greenBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
        SolidColorBrush blackBrush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));

        #endregion

        #region Scribble Brush Data

        BrushPreviewDataGenerator BrushDataGenerator = new BrushPreviewDataGenerator();

        string RootBrushesPath;

        #endregion

        #region Text and Seal Overlay rendering canvas
        TextAndStickerCanvasHandler TSCanvasHandler;
        #endregion

        #region Misc rendering fields

        /// <summary>
        /// Created at construction, but FrameRateCounter_Completed stops it and sets it to null, so
        /// any code that runs after that must handle a null reference here.
        /// </summary>
        DispatcherTimer ImageControlProgChange = new DispatcherTimer();
        double tmpViewWt;
        BitmapSource editMediaInfo;

        PaintOperation CurrentTouchupMode;

        /// <summary>
        /// Filled from application settings in InitializeAmazifier; RootBrushesPath is read the
        /// same way near the end of the constructor, from the StencilBrushesRoot setting.
        /// </summary>
        string RootOSPath;

        #endregion

        #region Animation Item Members

        Storyboard FlickrLoginWindowAnimator;
        Storyboard UIPanelLoginWindowAnimator;
        bool UIPanelLoginWindowVisible;
        const double LoginWindowWt = 0;

        Storyboard LoginScroll;
        Storyboard SlideShowAnimation;

        Storyboard PhotoFrameLoadingDisplayAnimator;


        #endregion

        #region Timers
        /// <summary>
        /// These fields stay null until SubscribeTimers runs in the constructor, so no handler may
        /// use them before that call.
        /// </summary>
        DispatcherTimer timerMediaRetry;
        DispatcherTimer timerLoadRetry;
        DispatcherTimer timerLoadMessageDisplay;
        DispatcherTimer timerNTtag;
        DispatcherTimer timerHTtag;
        DispatcherTimer timerVTtag;
        DispatcherTimer TransitionWindowClose;

        DispatcherTimer timerHelpScreensActivate;
        DispatcherTimer timerHelpScreensDeactivate;
        DispatcherTimer timerNotifyMouseMove;

        DispatcherTimer timerUpdateMM;
        #endregion

        #region Image Editing Data
        //Resizing Settings struct
        resizingSettings resizingMethod;

        //cropping tool
        CropRectHandler CropBoundInfo;

        //Multitouch Request
        enumMultitouch MTRequest;

        //Multitouch Mode
        mtModes MTMode = mtModes.Simple_A;
        #endregion

        #region Online Services and Settings Members

        WelnoTix.Facebook.FB_ProfileInfo myProfile;

        string postcardUrl;

        ImageOnlineService currentFileOSvc;
        ImageOnlineService currentSaveOSvc;

        //Online Service Handlers
        WelnoTix.Flickr.FlickrAuthenticate FlickrHandler;
        WelnoTix.Facebook.FacebookHandler fbHandler;
        WelnoTix.Facebook.FB_Request fbReq;

        OnlineServiceSignIn PicasaSignIn;
        OnlineServiceSignIn MyspaceSignIn;
        OnlineServiceSignIn PhotobucketSignIn;

        OnlineServiceSignIn TwitterSignIn;

        bool fbAppInstalled;

        #endregion

        #region Storyboard Animated UI Controls
        Storyboard ActivateScreens;
        Storyboard DeactivateScreens;
        Storyboard WindowBkgActivator;
        Storyboard WindowBkgDeactivator;
        Storyboard EdPhotoJustifier;

        #endregion

        #region Animation Methods
        #endregion

        #region Grouped Function Overlays

        OverlaysPanelSlider OverlaysPanel_Stickers;
        OverlaysPanelSlider OverlaysPanel_TextSeals;
        OverlaysPanelSlider OverlaysPanel_Celebs;

        OverlaysPanelSlider OverlaysPanel_Frames;

        OverlaysPanelSlider OverlaysPanel_Brushes;

        #endregion

        #region Undo Redo Belt

        /// <summary>
        /// The constructor binds listUndoData and listRedoData to this belt's UndoBelt and RedoBelt
        /// collections, so the two lists show what the belt holds.
        /// </summary>
        PhotoEditingBelt MasterBelt = new PhotoEditingBelt();

        string _ImageHandlerID;

        #endregion

        #region Report Bug Data

        #endregion

        #endregion

        /// <summary>
        /// Creates each timer, sets its Interval and attaches its Tick handler, but starts none of
        /// them. A DispatcherTimer does nothing until Start is called, and its Tick runs on the UI
        /// dispatcher thread, so the handlers may touch controls directly. Units differ between
        /// timers: FromSeconds(0.9) gives 900 ms, while FromMilliseconds(3.2) gives 3.2 ms.
        /// </summary>
        void SubscribeTimers()
        {
            timerNotifyMouseMove = new DispatcherTimer();
            timerNotifyMouseMove.Interval = TimeSpan.FromSeconds(0.9);
            timerNotifyMouseMove.Tick += timerNotifyMouseMove_Tick;

            TransitionWindowClose = new DispatcherTimer();
            TransitionWindowClose.Interval = TimeSpan.FromMilliseconds(LG_MSG_TIMEOUT);
            // Its handler stops the timer that raised it, so each Start yields a single tick.
            TransitionWindowClose.Tick += timerUsMessageDisplay_Tick;

            _screenHover = new DispatcherTimer();
            // Misc.HOVER_DELAY is taken as a count of milliseconds.
            _screenHover.Interval = TimeSpan.FromMilliseconds(Misc.HOVER_DELAY);
            _screenHover.Tick += _screenHover_Tick;

            timerHelpScreensActivate = new DispatcherTimer();
            timerHelpScreensActivate.Interval = TimeSpan.FromSeconds(1);
            timerHelpScreensActivate.Tick += timerHelpScreensActivate_Tick;

            timerHelpScreensDeactivate = new DispatcherTimer();
            timerHelpScreensDeactivate.Interval = TimeSpan.FromMilliseconds(3.5);
            timerHelpScreensDeactivate.Tick += timerHelpScreensDeactivate_Tick;

            timerMediaRetry = new DispatcherTimer();
            timerMediaRetry.Interval = TimeSpan.FromMilliseconds(50);
            timerMediaRetry.Tick += timerMediaRetry_Tick;

            timerLoadRetry = new DispatcherTimer();
            timerLoadRetry.Interval = TimeSpan.FromMilliseconds(0.15);
            timerLoadRetry.Tick += timerLoadRetry_Tick;

            timerLoadMessageDisplay = new DispatcherTimer();
            timerLoadMessageDisplay.Interval = TimeSpan.FromSeconds(0.9);
            timerLoadMessageDisplay.Tick += timerLoadMessageDisplay_Tick;

            timerNTtag = new DispatcherTimer();
            timerNTtag.Interval = TimeSpan.FromMilliseconds(3.2);
            timerNTtag.Tick += timerNTtag_Tick;

            timerHTtag = new DispatcherTimer();
            timerHTtag.Interval = TimeSpan.FromMilliseconds(3.2);
            timerHTtag.Tick += timerHTtag_Tick;

            timerVTtag = new DispatcherTimer();
            timerVTtag.Interval = TimeSpan.FromMilliseconds(3);
            timerVTtag.Tick += timerVTtag_Tick;

            timerUpdateMM = new DispatcherTimer();
            timerUpdateMM.Interval = TimeSpan.FromMilliseconds(0.85);
            timerUpdateMM.Tick += timerUpdateMM_Tick;
        }

        /// <summary>
        /// Must run after _Env exists and after InitializeComponent, since it writes into _Env and
        /// looks up XAML resources. FindResource throws if a key cannot be found, and each cast
        /// throws if the resource is not a Storyboard, so every key below must resolve to a
        /// Storyboard.
        /// </summary>
        private void InitializeAmazifier()
        {
            // Base64-encodes the byte array returned by _TPM.ComputerAccessToken for _DeviceId and
            // stores the text in the environment under the key "HwInfo".
            _Env["HwInfo"] = Convert.ToBase64String(_TPM.ComputerAccessToken(_DeviceId, 24));
            RootOSPath = Amazifier.Properties.Settings.Default.AmazifierRoot;

            //Local Animation Storyboard
            FlickrLoginWindowAnimator = (Storyboard)FindResource("LoginMsgAnimator");
            LoginScroll = (Storyboard)FindResource("animationInfoScreen");
            SlideShowAnimation = (Storyboard)FindResource("SlideShow");

            PhotoFrameLoadingDisplayAnimator = (Storyboard)FindResource("gnrPhotoFrameLoadingDisplayAnimator");

            UIPanelLoginWindowAnimator = (Storyboard)FindResource("UIPanelLoginWindowAnimator");

            ActivateScreens = (Storyboard)FindResource("GenericScreenActivateAnimator");
            DeactivateScreens = (Storyboard)FindResource("GenericScreenDeactivateAnimator");
            WindowBkgActivator = (Storyboard)FindResource("WindowBkgActivator");
            WindowBkgDeactivator = (Storyboard)FindResource("WindowBkgDeactivator");
            EdPhotoJustifier = (Storyboard)FindResource("EdPhotoJustifierInfoScreen");

            // The first storyboard to run. It starts here during construction, before the Loaded
            // event.
            HistogramAdvisor_Fade.Begin();

            // Marks the application load with the Debugging launch mode.
            Misc.MarkAppLoad(AmazifierLaunchMode.Debugging);
        }

        /// <summary>
        /// Order matters throughout. _Env comes first because InitializeAmazifier writes into it.
        /// InitializeComponent comes before any named element or resource is used. Timers are
        /// created before anything that might start them. The Loaded handler is attached last.
        /// </summary>
        public PhotoEditorCtrl()
        {
            _Env = new AmaEnv(this);

            InitializeComponent();
            HookLayoutEvents();
            CurrentMediaHandler = new PictorFormatHandler();

            // Crop work uses eight points, with the X and Y coordinates kept in parallel arrays of
            // length eight.
            _cropPointsX = new double[8];
            _cropPointsY = new double[8];

            //Subscribe to timer events
            SubscribeTimers();

            #region Init Coding

            _encoder = Encoding.GetEncoding("ISO-8859-1");

            // Subscribed before the lists are bound, so every belt change after this point raises
            // OnBeltUpdated.
            MasterBelt.OnBeltUpdated += MasterBelt_OnBeltUpdated;

            listRedoData.ItemsSource = MasterBelt.RedoBelt;
            listUndoData.ItemsSource = MasterBelt.UndoBelt;

            FunctionCanvasParent = FunctionAdjustPanels;

            // Auto-crop starts switched on.
            UseAutoCrop = true;

            InitializeAmazifier();
            PopulateDrawingToolItems();

            // The window is created with this control passed in and is shown at once, while the
            // editor is still being constructed.
            MissionControl = new WorkAlertDeliveryWindow(this);
            MissionControl.Show();
            PopulateGroupedOverlays();
            SubscribeCelebGUI();
            BtnStickers.Focus();

            CheckWindowsVersion();

            SubscribeTouchupBrushes();
            PopulateLipglossColors();
            PopulateTouchupColors();
            CheckOSDrawingTablet();
            RootBrushesPath = Amazifier.Properties.Settings.Default.StencilBrushesRoot;

            #endregion

            SettingsDiscovery();

            PopulateLocalServices();

            // The handler runs once WPF has laid out and rendered the control, after every step
            // above has finished.
            Loaded += new RoutedEventHandler(_OnUcLoaded);
        }

        #region Misc Subroutines

        void MasterBelt_OnBeltUpdated(object sender, EventArgs e)
        {
        }

        #endregion

        #region Loading Routine(s)

        #endregion

        #region Event Callbacks & Handlers

        void FunctionAdjustPanels_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        void OperationCtrlPanels_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        void StickerAdjustPnl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        void TextSealAdjustPnl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Online Demand Service Handlers

        #region Generic Login Stuff. Common to all online services
        #endregion

        #endregion

        #region Main UI Elements - Button Handlers and sliders etc.

        #region Main Control Button Handlers

        /// <summary>
        /// Redo. RedoClick returning null means there is nothing to redo, so the method returns and
        /// the editor stays as it is. Otherwise the overlays are cleared first, so the restored
        /// item appears without overlays placed on the previous state. UndoRedoDataUpdated is then
        /// set, and the belt's new ActiveItem is handed to the editor.
        /// </summary>
        private void BtnRedo_Click(object sender, RoutedEventArgs e)
        {
            //Redo stuff here
            if (MasterBelt.RedoClick() == null)
                return;

            ClearAllOverlays();
            UndoRedoDataUpdated = true;
            ProxyItemToEditor(MasterBelt.ActiveItem);
        }

        /// <summary>
        /// Undo works the same way as BtnRedo_Click, but steps back with UndoClick; a null result
        /// leaves the editor as it is.
        /// </summary>
        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            //Undo stuff here
            if (MasterBelt.UndoClick() == null)
                return;

            ClearAllOverlays();
            UndoRedoDataUpdated = true;
            ProxyItemToEditor(MasterBelt.ActiveItem);
        }

        #endregion

        #region GUI Drawing Functions

        void DefaultView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The view's current width is recorded on every resize, whatever function is active.
            tmpViewWt = DefaultView.ActualWidth;

            if (_CurrentGroupControl != FunctionControl.Transitions)
                return;
        }

        #endregion
        #region Common Event Subroutines

        /// <summary>
        /// Closes the transient message. It stops the sending timer so the message hides once,
        /// hides HelpPanel, and shows the operation panels again when the Transitions function is
        /// active. It also resets the group control from Transitions to None. The sender must be a
        /// DispatcherTimer, or the cast throws.
        /// </summary>
        void timerUsMessageDisplay_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();

            HelpPanel.Visibility = Visibility.Hidden;

            if (_CurrentFunctionMode.Equals(FunctionControl.Transitions))
            {
                OperationCtrlPanels.Visibility = Visibility.Visible;
            }

            if (_CurrentGroupControl.Equals(FunctionControl.Transitions))
                _CurrentGroupControl = FunctionControl.None;
        }

        #endregion

        #region Online Services

        #region Printing Services

        #endregion
        #endregion

        #region Misc UI Subroutines

        #endregion

        #endregion

        #region Image Size Assessment

        #endregion

        #region Background Loading

        #endregion

        #region Background Saving

        #endregion

        #region Image Transcoding

        #endregion

        #region Image Handlers
        #endregion

        #region Web Authentication
        #endregion

        #region Image Editing - Conducts some processing, on a per need basis

        #region File Open/Save Operations

        #endregion

        #endregion

        /// <summary>
        /// If a stroke is being drawn when the pointer leaves the view, the stroke is ended at once
        /// instead of being left open.
        /// </summary>
        private void DefaultView_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_CurrentFunctionActivity == FunctionMode.DrawAction && _MouseAction == MouseButtomAction.Drawing)
            {
                smartInk.ForceEndStroke();
            }
        }

        /// <summary>
        /// Combining is handed off entirely to CombineImages.
        /// </summary>
        private void BtnCombine_Click(object sender, RoutedEventArgs e)
        {
            CombineImages();
        }

        #region Composition Methods

        /// <summary>
        /// imageData must hold an encoded image that a WPF decoder recognises, not raw pixels,
        /// since the format is detected from the bytes. A null array makes the MemoryStream
        /// constructor throw ArgumentNullException. The stream is kept as the bitmap's
        /// StreamSource.
        /// </summary>
        public static BitmapImage LoadImage(int width, int height, byte[] imageData)
        {
            BitmapImage biImg = new BitmapImage();
            MemoryStream ms = new MemoryStream(imageData);
            biImg.BeginInit();
            biImg.StreamSource = ms;
            biImg.EndInit();
            return biImg;
        }

        #endregion

        /// <summary>
        /// Runs when the frame-rate storyboard completes. It stops and discards the progress timer,
        /// then shows the current BitmapHandler image in DefaultView.
        /// </summary>
        private void FrameRateCounter_Completed(object sender, EventArgs e)
        {
            ImageControlProgChange.Stop();
            ImageControlProgChange = null;
            DefaultView.Source = BitmapHandler;
        }
    }
}
