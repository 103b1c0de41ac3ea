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
        private Encoding _encoder;
        private decimal _ntt_Size;
        /// <summary>
        /// Screen DPI used for bitmap sizes: 96 DPI gives one pixel per device-independent unit.
        /// </summary>
        const int SCREEN_RESOLUTION = 96;
        const int WALL_PAPER_SIZE = 2400;
        const int CELLDSIZE = 2;
        /// <summary>
        /// NTtCapacity, HTtCapacity and VTtCapacity are each 500 entries. VTtCapacity sizes VTrak1
        /// below.
        /// </summary>
        const int NTtCapacity = 500;
        const int HTtCapacity = 500;
        const int VTtCapacity = 500;
        /// <summary>
        /// Milliseconds the transition message stays up before TransitionWindowClose hides it.
        /// </summary>
        const int LG_MSG_TIMEOUT = 1750;

        double imgScale;
        double imgOrgX, imgOrgY;

        Cursor btnCursor;
        Cursor cSelect;
        Cursor MiniAmziGrab;
        Cursor MiniAmziZoom;
        VTPData VTrak1 = new VTPData(VTtCapacity);
        /// <summary>
        /// Growth factor applied to text sizing.
        /// </summary>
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

        /// <summary>
        /// Shared default brushes, all fully opaque (alpha 255).
        /// </summary>
        SolidColorBrush grayBrush = new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
        SolidColorBrush greenBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
        SolidColorBrush blackBrush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));

        #endregion

        #region Scribble Brush Data

        /// <summary>
        /// One generator is shared by all brush previews.
        /// </summary>
        BrushPreviewDataGenerator BrushDataGenerator = new BrushPreviewDataGenerator();

        string RootBrushesPath;

        #endregion

        #region Text and Seal Overlay rendering canvas
        TextAndStickerCanvasHandler TSCanvasHandler;
        #endregion

        #region Misc rendering fields

        DispatcherTimer ImageControlProgChange = new DispatcherTimer();
        double tmpViewWt;
        BitmapSource editMediaInfo;

        /// <summary>
        /// The touchup operation currently being painted.
        /// </summary>
        PaintOperation CurrentTouchupMode;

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
        /// The single undo/redo store for the editor. The Undo and Redo lists bind to its
        /// collections.
        /// </summary>
        PhotoEditingBelt MasterBelt = new PhotoEditingBelt();

        string _ImageHandlerID;

        #endregion

        #region Report Bug Data

        #endregion

        #endregion

        /// <summary>
        /// Creates and wires every timer without starting any of them; each one runs only once
        /// something calls Start.
        /// </summary>
        void SubscribeTimers()
        {
            timerNotifyMouseMove = new DispatcherTimer();
            timerNotifyMouseMove.Interval = TimeSpan.FromSeconds(0.9);
            timerNotifyMouseMove.Tick += timerNotifyMouseMove_Tick;

            // Uses LG_MSG_TIMEOUT, 1750 ms, for how long the transition message stays on screen.
            // Its Tick stops the timer, so each Start shows the message once.
            TransitionWindowClose = new DispatcherTimer();
            TransitionWindowClose.Interval = TimeSpan.FromMilliseconds(LG_MSG_TIMEOUT);
            TransitionWindowClose.Tick += timerUsMessageDisplay_Tick;

            // The hover delay comes from Misc.HOVER_DELAY, so changing it there changes this timer
            // too.
            _screenHover = new DispatcherTimer();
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
        /// FindResource throws when a key is missing, so every storyboard name here must match a
        /// resource key in the XAML.
        /// </summary>
        private void InitializeAmazifier()
        {
            // Stored as Base64 so the raw token bytes can be kept as text in the environment
            // table.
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

            HistogramAdvisor_Fade.Begin();

            Misc.MarkAppLoad(AmazifierLaunchMode.Debugging);
        }

        /// <summary>
        /// Builds the editor. The order matters: _Env exists before any step that reads it, named
        /// XAML elements exist only after InitializeComponent, and the Loaded handler is attached
        /// last.
        /// </summary>
        public PhotoEditorCtrl()
        {
            // Created before InitializeComponent so that InitializeAmazifier can write into it
            // further down.
            _Env = new AmaEnv(this);

            InitializeComponent();
            // Must follow InitializeComponent, because every control it hooks is a field that
            // InitializeComponent assigns; called earlier, these fields would still be null.
            HookLayoutEvents();
            CurrentMediaHandler = new PictorFormatHandler();

            // Both crop arrays hold 8 entries, one X and one Y per crop handle, and are indexed in
            // parallel.
            _cropPointsX = new double[8];
            _cropPointsY = new double[8];

            //Subscribe to timer events
            SubscribeTimers();

            #region Init Coding

            // ISO-8859-1 maps every byte value 0–255 to exactly one character, so byte data
            // converted through this encoding comes back unchanged.
            _encoder = Encoding.GetEncoding("ISO-8859-1");

            // Subscribed before the lists are bound, so any belt update after this point raises
            // the handler.
            MasterBelt.OnBeltUpdated += MasterBelt_OnBeltUpdated;

            // The lists show the belt's own collections rather than copies, so Undo/Redo clicks
            // are reflected without extra refresh code.
            listRedoData.ItemsSource = MasterBelt.RedoBelt;
            listUndoData.ItemsSource = MasterBelt.UndoBelt;

            // FunctionAdjustPanels also gets its own hover and size handlers in HookLayoutEvents.
            FunctionCanvasParent = FunctionAdjustPanels;

            UseAutoCrop = true;

            // Runs after the belt and panels are wired, because it looks up storyboards and starts
            // HistogramAdvisor_Fade, both of which need the loaded XAML.
            InitializeAmazifier();
            PopulateDrawingToolItems();

            // The alert window is shown straight away, before the overlays, colours and services
            // below are populated.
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

            // Settings are read only after all controls and palettes exist, so applied settings
            // find their targets.
            SettingsDiscovery();

            PopulateLocalServices();

            // Attached last; the handler runs once the control is in the visual tree, after
            // everything above has completed.
            Loaded += new RoutedEventHandler(_OnUcLoaded);
        }

        #region Layout Event Wiring

        void HookLayoutEvents()
        {
            KeyUp += UserControl_KeyUp;

            //Function selectors
            rbbRotate.Checked += FunctionRBChecked;
            rbbCrop.Checked += FunctionRBChecked;
            rbbResize.Checked += FunctionRBChecked;
            rbbScribble.Checked += FunctionRBChecked;
            rbbExposure.Checked += FunctionRBChecked;
            rbbTouchup.Checked += FunctionRBChecked;

            //Bottom panel
            BtnZoom.MouseEnter += BtnZoom_MouseEnter;
            BtnCombine.Click += BtnCombine_Click;
            BtnInfo.Checked += BtnInfo_Checked;
            BtnInfo.Unchecked += BtnInfo_Unchecked;
            BtnHistogram.Click += BtnHistogram_Checked;
            BtnConfig.MouseEnter += BtnConfig_MouseEnter;

            //Editing surface
            EditViewPort.ScrollChanged += EditViewPort_ScrollChanged;
            EditSpace.MouseWheel += DefaultView_MouseWheel;
            EditSpace.MouseLeftButtonUp += DefaultView_MouseLeftButtonUp;
            EditSpace.MouseLeftButtonDown += DefaultView_MouseLeftButtonDown;
            EditSpace.MouseMove += DefaultView_MouseMove;
            EditSpace.MouseLeave += DefaultView_MouseLeave;
            DefaultView.SizeChanged += DefaultView_SizeChanged;
            ((UIElement)InkSheet).MouseWheel += InkSheet_MouseWheel;
            EffectsView.MouseWheel += EffectsView_MouseWheel;
            EffectsView.MouseLeftButtonDown += EffectsView_MouseLeftButtonDown;

            //Side tool panels
            BtnStickers.MouseEnter += FunctionBtnEnter;
            BtnTextNSeals.MouseEnter += FunctionBtnEnter;
            BtnFrames.MouseEnter += FunctionBtnEnter;
            BtnEffects.MouseEnter += FunctionBtnEnter;
            BtnTouchup.MouseEnter += FunctionBtnEnter;
            BtnScribble.MouseEnter += FunctionBtnEnter;
            btnFBShare.Click += btnFBShare_Click;
            BtnFamousMe.MouseEnter += FunctionBtnEnter;
            BtnFamousPals.MouseEnter += FunctionBtnEnter;

            //Operation panels and main menu
            OperationCtrlPanels.MouseEnter += OpCtrlPanels_MouseEnter;
            OperationCtrlPanels.MouseLeave += OpCtrlPanels_MouseLeave;
            OperationCtrlPanels.SizeChanged += OperationCtrlPanels_SizeChanged;
            btnFrontPlateAmzi.Click += btnFrontPlateAmzi_Click;
            BtnFileOpen.MouseEnter += MainMnuBtn_MouseEnter;
            BtnFileSave.MouseEnter += MainMnuBtn_MouseEnter;
            BtnUndo.MouseEnter += MainMnuBtn_MouseEnter;
            BtnUndo.Click += BtnUndo_Click;
            BtnRedo.MouseEnter += MainMnuBtn_MouseEnter;
            BtnRedo.Click += BtnRedo_Click;
            BtnPrint.Click += BtnPrint_Click;
            BtnPrint.MouseEnter += MainMnuBtn_MouseEnter;
            BtnFullScreen.Click += BtnFullScreen_Click;
            BtnFullScreen.MouseEnter += MainMnuBtn_MouseEnter;
            BtnFullScreen.MouseLeave += BtnFullScreen_MouseLeave;

            //File open drop down
            OpenFileDropDown.MouseLeave += OpenFileDropDown_MouseLeave;
            ListRecentFiles.SelectionChanged += ListRecentFiles_SelectionChanged;
            TextBoxOnlineSearch.KeyDown += TextBoxOnlineSearch_KeyDown;
            BtnOnlinePhotoSearchGo.Click += BtnOnlinePhotoSearchGo_Click;
            BtnOpenFile.Click += BtnOpenFile_Click;
            // All open-service buttons, Local included, share BtnOpenFile_Click with BtnOpenFile.
            // The handler tells the source apart by sender.
            foreach (Button serviceBtn in new[] { BtnOpenFile_Local, BtnOpenFile_FB, BtnOpenFile_Flickr,
                BtnOpenFile_Picasa, BtnOpenFile_Myspace, BtnOpenFile_Photobucket })
            {
                serviceBtn.Click += BtnOpenFile_Click;
                serviceBtn.MouseEnter += FileOpen_ServiceIcon_MouseEnter;
                serviceBtn.MouseLeave += FileOpen_ServiceIcon_MouseLeave;
            }

            //File save drop down
            SaveFileDropDown.MouseLeave += SaveFileDropDown_MouseLeave;
            BtnSaveFileNow.Click += BtnSaveFileNow_Click;
            BtnSaveAs.Click += BtnSaveAs_Click;
            BtnSetWallpaper.Click += BtnSetWallpaper_Click;
            BtnCloseFile.Click += BtnCloseFile_Click;
            BtnPubToFBWall.Click += BtnPubToFBWall_Click;
            BtnEmailPostCard.Click += BtnEmailPostCard_Click;
            // All save-service buttons share BtnSaveFile_Click, which tells the service apart by
            // sender.
            foreach (Button serviceBtn in new[] { BtnSaveFile_FB, BtnSaveFile_Flickr, BtnSaveFile_Picasa,
                BtnSaveFile_Myspace, BtnSaveFile_Photobucket, BtnSaveFile_Twitter })
            {
                serviceBtn.Click += BtnSaveFile_Click;
                serviceBtn.MouseEnter += FileOpen_ServiceIcon_MouseEnter;
                serviceBtn.MouseLeave += FileOpen_ServiceIcon_MouseLeave;
            }

            //Undo and redo stacks
            UndoStackBorder.MouseLeave += UndoStackBorder_MouseLeave;
            listUndoData.SelectionChanged += listUndoData_SelectionChanged;
            UndoBtnOvl.MouseDown += UndoBtnOvl_MouseDown;
            RedoStackBorder.MouseLeave += RedoStackBorder_MouseLeave;
            listRedoData.SelectionChanged += listRedoData_SelectionChanged;
            RedoBtnOvl.MouseDown += RedoBtnOvl_MouseDown;

            //Print options
            PrintOptsDropDown.MouseLeave += PrintOptsDropDown_MouseLeave;
            BtnGreetingsPrint.Click += BtnGreetingsPrint_Click;
            BtnCoolPrint.Click += BtnCoolPrint_Click;
            BtnStdPrint.Click += BtnStdPrint_Click;

            //Crop panel
            BtnAcceptCrop.Click += BtnAcceptCrop_Click;
            BtnCancelCrop.Click += BtnCancelCrop_Click;
            CmboCropCommonSizes.SelectionChanged += CmboCropCommonSizes_SelectionChanged;
            numericCropWidth.ValueChanged += numericCropWidth_ValueChanged;
            numericCropHeight.ValueChanged += numericCropHeight_ValueChanged;
            ckbCropMaintainSize.Checked += ckbCropMaintainSize_Checked;
            ckbCropMaintainSize.Unchecked += ckbCropMaintainSize_Unchecked;
            ckbCropMaintainProportions.Unchecked += ckbCropMaintainProportions_Unchecked;
            ckbCropMaintainProportions.Checked += ckbCropMaintainProportions_Checked;

            //Resize panel
            CmboResizeCommonSizes.SelectionChanged += CmboResizeCommonSizes_SelectionChanged;
            ResizeHeightSlider.ValueChanged += ResizeHeightSlider_ValueChanged;
            ResizeWidthSlider.ValueChanged += ResizeWidthSlider_ValueChanged;
            ResizeResetBtn.Click += ResizeResetBtn_Click;
            BtnAcceptResize.Click += BtnAcceptResize_Click;
            BtnCancelResize.Click += BtnCancelResize_Click;

            //Exposure panel
            ExposureContrastSlider.ValueChanged += ExposureContrastSlider_ValueChanged;
            ExposureBrightnessSlider.ValueChanged += ExposureBrightnessSlider_ValueChanged;
            BtnAcceptExposure.Click += BtnAcceptExposure_Click;
            BtnCancelExposure.Click += BtnCancelExposure_Click;
            ExposureResetBtn.Click += ExposureResetBtn_Click;
            ExposureTemperatureSlider.ValueChanged += ExposureTemperatureSlider_ValueChanged;
            ExposureSaturationSlider.ValueChanged += ExposureSaturationSlider_ValueChanged;
            ExposureAutofixBtn.Click += ExposureAutofixBtn_Click;

            //Touchup panel
            TouchupControlPanel.DataContextChanged += TouchupControlPanel_DataContextChanged;
            TouchUpStrengthSlider.ValueChanged += TouchUpStrengthSlider_ValueChanged;
            BtnApplyTouchup.Click += BtnApplyTouchup_Click;
            BtnCancelTouchup.Click += BtnCancelTouchup_Click;
            TouchupCustomColorBtn.MouseEnter += TouchupCustomColorBtn_MouseEnter;
            TouchupEraserBtn.Click += TouchupEraserBtn_Click;
            HookTouchupColorButtons(LipGlossColorsPanel);
            HookTouchupColorButtons(HairColorsPanel);
            HookTouchupColorButtons(BlushColorsPanel);
            HookTouchupColorButtons(EyeColorsPanel);
            TouchupColorPickerBorder.MouseLeave += TouchupColorPickerBorder_MouseLeave;
            TouchupColorPicker.ColorChanged += TouchupColorPicker_ColorChanged;

            //Scribble panel
            btnScribbleErase.Click += btnScribbleMode_Click;
            btnScribbleClose.Click += btnScribbleClose_Click;
            btnScribbleApply.Click += btnScribbleApply_Click;
            btnScribbleClear.Click += btnScribbleClear_Click;
            StrokeColorRect.MouseEnter += StrokeColorRect_MouseEnter;
            StrokeColorPicker.MouseLeave += StrokeColorPicker_MouseLeave;
            StrokeColorPickerCtrl.ColorChanged += StrokeColorPickerCtrl_ColorChanged;
            StencilColorRect.MouseEnter += StencilColorRect_MouseEnter;
            ScribbleToggleRandColor.Click += ScribbleToggleRandColor_Click;
            ScribbleToggleRandOpacity.Click += ScribbleToggleRandOpacity_Click;
            ScribbleToggleRandAngle.Click += ScribbleToggleRandAngle_Click;
            ScribbleToggleRandScatter.Click += ScribbleToggleRandScatter_Click;
            StencilBrushPicker.MouseLeave += StencilBrushPicker_MouseLeave;
            StencilColorPicker.ColorChanged += StencilColorPicker_ColorChanged;
            btnScribbleRedo.Click += btnScribbleRedo_Click;
            btnScribbleUndo.Click += btnScribbleUndo_Click;

            //Function adjust panels
            FunctionAdjustPanels.MouseEnter += OpCtrlPanels_MouseEnter;
            FunctionAdjustPanels.MouseLeave += OpCtrlPanels_MouseLeave;
            FunctionAdjustPanels.SizeChanged += FunctionAdjustPanels_SizeChanged;

            //Sticker adjustments
            StickerAdjustPnl.DataContextChanged += StickerAdjustPnl_DataContextChanged;
            StickerShadowSlider.ValueChanged += StickerShadowSlider_ValueChanged;
            StickerToggleFlipHoriz.Click += StickerFlipToggle;
            StickerToggleFlipVert.Click += StickerFlipToggle;
            // The six sticker action buttons share one handler, which picks the action from the
            // sender.
            foreach (Button actionBtn in new[] { StickerResetBtn, StickerDeleteBtn, StickerSendToBackBtn,
                StickerSendBackwdBtn, StickerBringForwardBtn, StickerBringToFrontBtn })
                actionBtn.Click += StickerActionBtn_Click;

            //Text and seal adjustments
            TextSealAdjustPnl.DataContextChanged += TextSealAdjustPnl_DataContextChanged;
            TextShadowSlider.ValueChanged += TextShadowSlider_ValueChanged;
            SealHueSlider.ValueChanged += SealHueSlider_ValueChanged;
            SealSatSlider.ValueChanged += SealSatSlider_ValueChanged;
            TextEffectBold.Click += BoldEffectClicked;
            TextEffectItalic.Click += ItalicEffectClicked;
            TextEffectUnderline.Click += UnderlineEffectClicked;
            TextSealText1.GotKeyboardFocus += TextSealText_GotKeyboardFocus;
            TextSealText2.GotKeyboardFocus += TextSealText_GotKeyboardFocus;
            TextSealText3.GotKeyboardFocus += TextSealText_GotKeyboardFocus;
            FontBorder.MouseEnter += TextFonts_MouseEnter;
            TxtColorRectOverlay.MouseEnter += TxtColorRectOverlay_MouseEnter;
            // Same scheme as the sticker actions: one handler for all six text and seal actions.
            foreach (Button actionBtn in new[] { TextSealResetBtn, TextSealDeleteBtn, TextSealSendToBackBtn,
                TextSealSendBackwdBtn, TextSealBringForwardBtn, TextSealBringToFrontBtn })
                actionBtn.Click += TextSealActionBtn_Click;

            //Celeb adjustments
            CelebAdjustPnl.DataContextChanged += CelebAdjustPnl_DataContextChanged;
            CelebToggleFlipHoriz.Click += CelebFlipToggle;
            CelebDeleteBtn.Click += CelebDeleteBtn_Click;

            //Photo frame adjustments
            FrameAdjustPnl.DataContextChanged += CelebAdjustPnl_DataContextChanged;
            PhotoFrameHueSlider.ValueChanged += PhotoFrameHueSlider_ValueChanged;
            PhotoFrameSaturationSlider.ValueChanged += PhotoFrameSaturationSlider_ValueChanged;
            PhotoFrameBrightnessSlider.ValueChanged += PhotoFrameBrightnessSlider_ValueChanged;
            BtnAcceptFrame.Click += BtnAcceptFrame_Click;
            BtnCancelFrame.Click += BtnCancelFrame_Click;
            PhotoFrameBkgBrushDisplay.MouseEnter += PhotoFrameBkgBrushDisplay_MouseEnter;
            ckbFrameBkgTransparent.Click += ckbFrameBkgTransparent_Click;

            //Photo effect adjustments
            PhotoEffectAdjustPnl.DataContextChanged += CelebAdjustPnl_DataContextChanged;
            BtnAcceptEffect.Click += BtnAcceptEffect_Click;
            BtnCancelEffect.Click += BtnCancelEffect_Click;
            EffectBrushEraseToggleBtn.Click += EffectBrushEraseToggleBtn_Click;
            EffectBrushInvertToggleBtn.Click += EffectBrushInvertToggleBtn_Click;
            EffectBrushSize.ValueChanged += EffectBrushSize_ValueChanged;
            // The brush toggles, sliders and labels share one enter and leave pair, so the help
            // shown depends on the sender.
            foreach (UIElement brushCtrl in new UIElement[] { EffectBrushEraseToggleBtn, EffectBrushInvertToggleBtn,
                EffectBrushSize, EffectBrushStrength, EffectBrushSoftness })
            {
                brushCtrl.MouseEnter += EffectBrush_MouseEnter;
                brushCtrl.MouseLeave += EffectBrush_MouseLeave;
            }
            // The brush labels are found through the slider's parent. If EffectBrushSize has no
            // logical parent, the labels get no hover handlers.
            DependencyObject brushParamsParent = LogicalTreeHelper.GetParent(EffectBrushSize);
            if (brushParamsParent != null)
            {
                // Only direct Label children of that parent are hooked; labels nested deeper are
                // not.
                foreach (Label paramLabel in LogicalTreeHelper.GetChildren(brushParamsParent).OfType<Label>())
                {
                    paramLabel.MouseEnter += EffectBrush_MouseEnter;
                    paramLabel.MouseLeave += EffectBrush_MouseLeave;
                }
            }

            //Overlay pickers
            OverlayFonts.MouseLeave += OverlayFonts_MouseLeave;
            FontListBox.SelectionChanged += FontListBox_SelectionChanged;
            OverlayColorPicker.MouseLeave += OverlayColorPicker_MouseLeave;
            TextColorPicker.ColorChanged += TextColorPicker_ColorChanged;
            OverlayBrushPicker.MouseLeave += OverlayBrushPicker_MouseLeave;

            //Rotate panel
            RotateSlider.ValueChanged += RotateSlider_ValueChanged;
            BtnFlipVert.Click += BtnFlipVert_Click;
            BtnFlipHor.Click += BtnFlipHor_Click;
            BtnRotate90CCW.Click += BtnRotate90CCW_Click;
            BtnRotate90CW.Click += BtnRotate90CW_Click;
            BtnAcceptRotate.Click += BtnAcceptRotate_Click;
            BtnCancelRotate.Click += BtnCancelRotate_Click;
            BtnResetRotate.Click += BtnResetRotate_Click;

            //Stickers menu
            StickersMenu.MouseLeave += MenuMouseLeave;
            ListStickerGroups.SelectionChanged += ListStickerGroups_SelectionChanged;
            ListStickerGroups.MouseLeave += ListStickerGroups_MouseLeave;
            BtnStickerGroupsScrollLeft.Click += BtnStickerGroupsScrollLeft_Click;
            BtnStickerGroupsScrollRight.Click += BtnStickerGroupsScrollRight_Click;
            btnStickersClose.Click += btnStickersClose_Click;
            StickerGroupListBox.SelectionChanged += StickerGroupListBox_SelectionChanged;
            btnStickersGroupClose.Click += btnStickerGroupClose_Click;

            //Text and seals menu
            TextSealsMenu.MouseLeave += MenuMouseLeave;
            TextSealGroupsDisplay.SelectionChanged += TextSealGroupsDisplay_SelectionChanged;
            TextSealGroupsDisplay.MouseLeave += TextSealGroupsDisplay_MouseLeave;
            BtnTextSealGroupsScrollLeft.Click += BtnTextSealGroupsScrollLeft_Click;
            BtnTextSealGroupsScrollRight.Click += BtnTextSealGroupsScrollRight_Click;
            btnTextSealsClose.Click += btnTextSealsClose_Click;
            TextSealsDisplay.SelectionChanged += TextSealsDisplay_SelectionChanged;
            btnTextSealsDisplayClose.Click += btnTextSealsDisplayClose_Click;

            //Celebs menu
            CelebsMenu.MouseLeave += MenuMouseLeave;
            CelebGroupsDisplay.SelectionChanged += CelebGroupsDisplay_SelectionChanged;
            CelebGroupsDisplay.MouseLeave += CelebGroupsDisplay_MouseLeave;
            BtnCelebGroupsScrollLeft.Click += BtnCelebGroupsScrollLeft_Click;
            BtnCelebGroupsScrollRight.Click += BtnCelebGroupsScrollRight_Click;
            btnCelebsClose.Click += btnCelebsClose_Click;
            CelebsDisplay.SelectionChanged += CelebsDisplay_SelectionChanged;
            btnCelebsDisplayClose.Click += btnCelebsDisplayClose_Click;

            //Photo frames menu
            PhotoFramesMenu.MouseLeave += MenuMouseLeave;
            PhotoFrameGroupsDisplay.SelectionChanged += PhotoFrameGroupsDisplay_SelectionChanged;
            PhotoFrameGroupsDisplay.MouseLeave += PhotoFrameGroupsDisplay_MouseLeave;
            BtnPhotoFrameGroupsScrollLeft.Click += BtnPhotoFrameGroupsScrollLeft_Click;
            BtnPhotoFrameGroupsScrollRight.Click += BtnPhotoFrameGroupsScrollRight_Click;
            btnPhotoFramesClose.Click += btnPhotoFramesClose_Click;
            PhotoFramesDisplay.SelectionChanged += PhotoFramesDisplay_SelectionChanged;
            btnPhotoFramesDisplayClose.Click += btnPhotoFramesDisplayClose_Click;

            //Effects and touchup menus
            PhotoEffectsMenu.MouseLeave += MenuMouseLeave;
            btnEffectsClose.Click += btnEffectsClose_Click;
            PhotoEffectsListBox.SelectionChanged += PhotoEffectsListBox_SelectionChanged;
            TouchupMenu.MouseLeave += MenuMouseLeave;
            // Both close buttons in the effects and touchup menus go to btnEffectsClose_Click.
            btnEffectsClose1.Click += btnEffectsClose_Click;
            TouchupListBox.SelectionChanged += TouchupEffectsListBox_SelectionChanged;

            //Scribble menu
            ScribbleMenu.MouseLeave += MenuMouseLeave;
            // The scribble menu's close button reuses the sticker menu's close handler.
            btnTextClose.Click += btnStickersClose_Click;
            ScribbleBrushList.SelectionChanged += ScribbleBrushList_SelectionChanged;
            BtnBrushScrollLeft.Click += BtnBrushScrollLeft_Click;
            BtnBrushScrollRight.Click += BtnBrushScrollRight_Click;
            ScribbleStencilList.SelectionChanged += ScribbleStencilList_SelectionChanged;

            //Configuration panel
            ConfigurationPanel.MouseLeave += ConfigurationPanel_MouseLeave;
            cbShowTray.Click += cbShowTray_Click;
            btnConfigClearRecentFiles.Click += btnConfigClearRecentFiles_Click;
            btnConfigClearAutoLogin.Click += btnConfigClearAutoLogin_Click;
            MaxRecentFilesSlider.ValueChanged += MaxRecentFilesSlider_ValueChanged;

            //Zoom options
            ZoomOptions.MouseLeave += ZoomOptions_MouseLeave;
            // All zoom presets and fit modes share Zoom_Button_Click, which must tell them apart
            // by sender.
            foreach (Button zoomBtn in new[] { BtnZoom12PC, BtnZoom25PC, BtnZoom33PC, BtnZoom50PC, BtnZoom67PC,
                BtnZoom100PC, BtnZoom150PC, BtnZoom200PC, BtnZoom400PC, BtnZoom800PC, BtnZoom1600PC,
                BtnZoomFitToWnd, BtnZoomFitAlt, BtnZoomActualSize })
                zoomBtn.Click += Zoom_Button_Click;
            TxtCustomZoom.PreviewKeyDown += TxtCustomZoom_PreviewKeyDown;
            TxtCustomZoom.GotKeyboardFocus += TxtCustomZoom_GotKeyboardFocus;
        }

        /// <summary>
        /// Every Button anywhere under the panel, at any depth, gets the same Click handler. The
        /// handler has to use the sender to find the chosen colour.
        /// </summary>
        void HookTouchupColorButtons(DependencyObject colorsPanel)
        {
            foreach (Button colorBtn in FindLogicalChildren<Button>(colorsPanel))
                colorBtn.Click += TouchupColorBtn_Click;
        }

        /// <summary>
        /// Walks the logical tree depth first. It yields a matching element and then still searches
        /// inside it, so nested matches are returned too. Children that are not DependencyObjects,
        /// such as plain string content, are skipped.
        /// </summary>
        static IEnumerable<T> FindLogicalChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // The results are produced lazily, so callers attach handlers while the tree is still
            // being walked.
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject element = child as DependencyObject;
                if (element == null) continue;

                T match = element as T;
                if (match != null) yield return match;

                foreach (T descendant in FindLogicalChildren<T>(element))
                    yield return descendant;
            }
        }

        #endregion

        #region Misc Subroutines

        /// <summary>
        /// Subscribed in the constructor, so it runs on every belt update even though it has no
        /// body.
        /// </summary>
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
        /// RedoClick returns null when nothing can be redone, and then the editor is left as it
        /// was.
        /// </summary>
        private void BtnRedo_Click(object sender, RoutedEventArgs e)
        {
            //Redo stuff here
            if (MasterBelt.RedoClick() == null)
                return;

            // Overlays are cleared before the restored item is loaded, so overlays from the
            // previous state do not stay on top of it.
            ClearAllOverlays();
            // Set before ProxyItemToEditor, so the flag is already true while the item is being
            // loaded.
            UndoRedoDataUpdated = true;
            ProxyItemToEditor(MasterBelt.ActiveItem);
        }

        /// <summary>
        /// Mirrors BtnRedo_Click. A null from UndoClick means there is nothing to undo.
        /// </summary>
        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            //Undo stuff here
            if (MasterBelt.UndoClick() == null)
                return;

            // Overlays are cleared before the restored state is proxied, as in redo.
            ClearAllOverlays();
            UndoRedoDataUpdated = true;
            ProxyItemToEditor(MasterBelt.ActiveItem);
        }

        #endregion

        #region GUI Drawing Functions

        /// <summary>
        /// The width is recorded first, so it updates on every resize whatever the current group
        /// control is.
        /// </summary>
        void DefaultView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            tmpViewWt = DefaultView.ActualWidth;

            if (_CurrentGroupControl != FunctionControl.Transitions)
                return;
        }

        #endregion
        #region Common Event Subroutines

        /// <summary>
        /// Shared by timers used as one-shot delays: stopping the sender means each Start gives
        /// exactly one tick.
        /// </summary>
        void timerUsMessageDisplay_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();

            HelpPanel.Visibility = Visibility.Hidden;

            // The operation panels come back only when the function mode is Transitions.
            if (_CurrentFunctionMode.Equals(FunctionControl.Transitions))
            {
                OperationCtrlPanels.Visibility = Visibility.Visible;
            }

            // The group control is reset only if it is still Transitions, so a group chosen in the
            // meantime is kept.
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
        /// A stroke still in progress is ended when the pointer leaves the surface. Otherwise,
        /// releasing the button outside the surface would never reach DefaultView_MouseLeftButtonUp
        /// to close it.
        /// </summary>
        private void DefaultView_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_CurrentFunctionActivity == FunctionMode.DrawAction && _MouseAction == MouseButtomAction.Drawing)
            {
                smartInk.ForceEndStroke();
            }
        }

        private void BtnCombine_Click(object sender, RoutedEventArgs e)
        {
            CombineImages();
        }

        #region Composition Methods

        /// <summary>
        /// The MemoryStream is left open because a BitmapImage with the default cache option may
        /// read the stream after EndInit.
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
        /// The timer is stopped and the field cleared before the view is switched to BitmapHandler.
        /// </summary>
        private void FrameRateCounter_Completed(object sender, EventArgs e)
        {
            ImageControlProgChange.Stop();
            ImageControlProgChange = null;
            DefaultView.Source = BitmapHandler;
        }
    }
}
