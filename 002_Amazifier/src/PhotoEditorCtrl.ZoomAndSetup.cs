/*
 * Runs the photo editor control's zoom, pan and startup wiring: it builds the crop and
 * text/sticker adorners, hooks every named control to its handler and keeps the scroll viewer
 * centred as the zoom changes. Zoom changes go through the ZoomScale setter, which records the
 * centre of the current view as a fraction, rescales ZoomElement, re-lays out EditViewPort and
 * calls CenterImgAndSetZoom to scroll that fraction back to the middle. SetAdornerZoom then passes
 * the new scale to the adorners and cursor planes. Init must run after the constructor so the
 * EditEngine events, auto-scroll lists and ink handlers are attached. The file also covers
 * combining all canvas elements into the photo, placing dropped stickers and the keyboard
 * shortcuts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Windows.Markup;


using WelnoTix.Base;
using WelnoTix.DataConverters;
using WelnoTix.FileBrowser;
using WelnoTix.Imaging;
using WelnoTix.PhotoEffects;
using WelnoTix.Printing;
using WelnoTix.Shaders;
using WelnoTix.UIControls;
using WelnoTix.UIControls.Adorners;
using WelnoTix.UIControls.Adorners.Frames;

using Artefact.Animation;
using WelnoTix.AssetManager;

namespace Amazifier
{
    /// <summary>
    /// Interaction logic for PhotoEditorCtrl.xaml
    /// </summary>
    public partial class PhotoEditorCtrl : UserControl, INotifyPropertyChanged, IPixElementHost
    {

        #region fields and properties

        // ================================================================
        //                     stickers and text/seals members
        // ================================================================
     
        internal readonly Adorner m_TextAndStickerAdorner = new Adorner();
        /// <summary>
        /// Frame drawn around the selected text or sticker element; the constructor attaches it to
        /// m_TextAndStickerAdorner.
        /// </summary>
        internal IAdornerFrame m_StickerAdornerFrame = new StickerFrame();
        /// <summary>
        /// Initialised in the constructor and filled in Init, where each scrollable menu list is
        /// registered with a speed and options.
        /// </summary>
        private AutoScrollManager m_AutoScrollMgr = new AutoScrollManager();

        // =================================================================
        //       adorners and members for panning and zooming
        // =================================================================

        // The point about which the current zoom will revolve when the mouse wheel is pressed
        private Point m_ImgZoomPoint = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Backing flag for PanningEnabled; set it through the property so the cursor stays in
        /// step.
        /// </summary>
        private bool b_EnablePanning = true;
        /// <summary>
        /// Mouse position in EditViewPort coordinates and the scroll offsets at the moment the left
        /// button went down, recorded by DefaultView_MouseLeftButtonDown as the starting point of a
        /// drag.
        /// </summary>
        private Point m_PanStartPoint = new Point();
        private Point m_PanStartOffset = new Point();

        /// <summary>
        /// Turning panning on or off also switches the DefaultView cursor, to a hand when on and an
        /// arrow when off.
        /// </summary>
        public bool PanningEnabled
        {
            get { return b_EnablePanning; }
            set
            {
                b_EnablePanning = value;
                if (b_EnablePanning)
                    DefaultView.Cursor = Cursors.Hand;
                else
                    DefaultView.Cursor = Cursors.Arrow;
            }
        }

        //*****************************************
        //* zooming
        //*****************************************

        public double MinZoomRatio
        {
            // Gives the largest scale at which the whole photo, plus a 100 pixel margin on each
            // axis, fits in the viewport, capped at 1.0 so it never asks to enlarge. Example: an
            // 800x600 viewport and a 1500x1000 photo give 800/1600 = 0.5 and 600/1100 ≈ 0.545, so
            // 0.5; a 300x200 photo gives 2.0, clamped to 1.0.
            get
            {
                try
                {
                    if (ZoomElement == null)
                        return 1.0;

                    double w = ZoomElement.ActualWidth;
                    double h = ZoomElement.ActualHeight;

                    // Before layout has run the element size may be NaN, so the photo's pixel size
                    // from the edit engine is used instead.
                    if (double.IsNaN(w) || double.IsNaN(h))
                    {
                        w = Host.EditEngine.PhotoWidth;
                        h = Host.EditEngine.PhotoHeight;
                    }

                    double wr = (EditViewPort.ActualWidth) / (w + 100);
                    double hr = (EditViewPort.ActualHeight) / (h + 100);
                    double min = wr < hr ? wr : hr;

                    if (min > 1.0)
                        min = 1.0;

                    return min;
                }
                catch { }
                return 1.0;
            }
        }

        public double MinZoomVal
        {
            // Same minimum expressed in slider units, converted by ZoomUtils.RatioToSliderVal, so
            // a zoom slider can bind to it.
            get { return ZoomUtils.RatioToSliderVal(MinZoomRatio); }
        }

        public double ZoomScale
        {
            // Reads the scale from ZoomElement's LayoutTransform; with no element or transform the
            // scale is taken as 1.0. Anything other than a uniform ScaleTransform (X and Y equal
            // within 0.0001) throws, because the rest of the zoom code assumes one shared factor.
            get
            {
                if ((ZoomElement == null) || (ZoomElement.LayoutTransform == null))
                    return 1.0;

                ScaleTransform st = ZoomElement.LayoutTransform as ScaleTransform;

                if (st == null)
                    throw new InvalidOperationException("bug in zoom scaling");

                if (!FloatingPointUtils.IsEquivalent(st.ScaleY, st.ScaleX, .0001))
                    throw new InvalidOperationException("bug in zoom scaling");

                return st.ScaleX;
            }
            set
            {
                // Accepts 0.01 to 64 inclusive; callers such as InitEditor clamp before assigning.
                if ((value > 64.0) || (value < .01))
                    throw new ArgumentOutOfRangeException("scale has to be within 0.01 to 64");

                ScaleTransform st = ZoomElement.LayoutTransform as ScaleTransform;

                if (st == null)
                    throw new WelnoTixException("bug in zoom scaling");

                if (st.ScaleX != st.ScaleY)
                    throw new WelnoTixException("bug in zoom scaling");

                // Create the point about which to zoom
                try
                {
                    // Stores the centre of the visible area as a fraction of the full extent,
                    // taken before rescaling. Example: offset 200, viewport width 800, extent 2000
                    // give (200 + 400) / 2000 = 0.3.
                    double x = (EditViewPort.HorizontalOffset + EditViewPort.ViewportWidth / 2) / EditViewPort.ExtentWidth;

                    double y = (EditViewPort.VerticalOffset + EditViewPort.ViewportHeight / 2) / EditViewPort.ExtentHeight;

                    m_ImgZoomPoint = new Point(x, y);
                }
                catch { }

                // Both axes get the same value, which keeps the getter's uniformity check
                // satisfied.
                st.ScaleX = value;
                st.ScaleY = value;

                // Forces layout now so ExtentWidth and ExtentHeight already reflect the new scale
                // when CenterImgAndSetZoom reads them.
                EditViewPort.UpdateLayout();
                OnPropertyChanged("ZoomScale");
                CenterImgAndSetZoom();

              
                SetAdornerZoom();
            }
        }

        /// <summary>
        /// Pushes the current scale to the crop adorner, the text/sticker adorner and both cursor
        /// planes so handles and cursors stay the same on-screen size at any zoom.
        /// </summary>
        private void SetAdornerZoom()
        {
            double zoom = this.ZoomScale;

            m_CropAdorner.SetZoom(zoom);
            m_TextAndStickerAdorner.SetZoom(zoom);
            TextAndStickerCursorPlane.Zoom = zoom;
            BasicTransCursorPlane.Zoom = zoom;
        }

        /// <summary>
        /// Wheel behaviour depends on the modifier held: Alt scrolls horizontally, Shift scrolls
        /// vertically, Ctrl resizes the active tool's brush and no modifier steps the zoom. Only
        /// the first matching modifier applies, so Alt+Shift acts as Alt.
        /// </summary>
        private void DefaultView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marked handled first so routed handlers further up that respect Handled do not act
            // on the same wheel turn.
            e.Handled = true;

            //bubble up ALT modified
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                // Delta is negative when rolling toward the user, so subtracting it moves the view
                // right; a standard notch of -120 scrolls 120 units.
                EditViewPort.ScrollToHorizontalOffset(EditViewPort.HorizontalOffset - e.Delta);

            }
            //bubble up SHIFT modified
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                EditViewPort.ScrollToVerticalOffset(EditViewPort.VerticalOffset - e.Delta);
            }
            //bubble up CTRL modified
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // adjust the slider value of the editor active, if any

                if (ScribbleControlPanel.IsVisible)
                {
                    // Step is a tenth of the slider value but at least 1. Example: size 35 steps
                    // by 3.5, size 6 steps by 1. Only one panel is changed, checked in the order
                    // scribble, photo effect, touch-up; if none is visible the wheel does nothing.
                    double rv = BaseSizeSlider.Value / 10;

                    if(rv < 1.0)
                        rv = 1.0;

                    BaseSizeSlider.Value += (e.Delta < 0 ? -rv : rv);
                    return;
                }
                if (PhotoEffectAdjustPnl.IsVisible)
                {
                    double rv = EffectBrushSize.Value / 10;

                    if (rv < 1.0)
                        rv = 1.0;

                    EffectBrushSize.Value += (e.Delta < 0 ? -rv : rv);
                    return;
                }
                if (TouchupControlPanel.IsVisible)
                {
                    double rv = TouchUpTargetSizeSlider.Value / 10;

                    if (rv < 1.0)
                        rv = 1.0;

                    TouchUpTargetSizeSlider.Value += (e.Delta < 0 ? -rv : rv);
                    return;
                }
            }
            else
            {
                //  previous/next zoom ratio in ZoomUtils
                // if at next zoom ratio and you delta >0........go to prev

                double ns = e.Delta < 0 ? ZoomUtils.GetNextZoomRatioByStep(ZoomScale, true) : ZoomUtils.GetNextZoomRatioByStep(ZoomScale, false);

                // The step is floored at the fit-to-window ratio so the wheel cannot shrink the
                // photo below MinZoomRatio.
                if (ns < MinZoomRatio)
                    ns = MinZoomRatio;

                ZoomScale = ns;
            }
        }

        /// <summary>
        /// Empty handler for wheel turns over the ink sheet.
        /// </summary>
        private void InkSheet_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //ignore
        }

        private void EffectsView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //ignore
        }

        /// <summary>
        /// Hooked to ScrollChanged in HookLayoutEvents but has no body.
        /// </summary>
        private void EditViewPort_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        
        }
      
        /// <summary>
        /// Scrolls so the fraction stored in m_ImgZoomPoint sits in the middle of the viewport, or,
        /// if none is stored (NaN), centres the content. An axis is scrolled only when the content
        /// is at least as large as the viewport on that axis. Example: stored X of 0.3, new extent
        /// 4000 and viewport 800 give 0.3 * 4000 - 400 = 800; with no stored point it would be
        /// (4000 - 800) / 2 = 1600.
        /// </summary>
        private void CenterImgAndSetZoom()
        {
            // This check is so that if this function is called before
            // the ZoomScale property is initialized it won't fail.

            double zm = this.ZoomScale;

            // if there is no photo loaded on the surface, than you don't have to do anything
            if (Host.EditEngine.WorkingCopy == null)
                return;



            // The following determines and applies the scrollviewer displacement
            // so that the image appears to zoom about its center            

            double hPix = EditViewPort.ExtentWidth;
            // Extent sizes are read after the layout pass, so they include the current zoom.
            double vPix = EditViewPort.ExtentHeight;

            if (EditViewPort.ViewportHeight <= vPix)
            {
                double ofst = (vPix - EditViewPort.ViewportHeight) / 2;

                if (!double.IsNaN(m_ImgZoomPoint.Y))
                    ofst = (m_ImgZoomPoint.Y * EditViewPort.ExtentHeight) - EditViewPort.ViewportHeight / 2;

                EditViewPort.ScrollToVerticalOffset(ofst);
            }

            if (EditViewPort.ViewportWidth <= hPix)
            {
                double ofst = (hPix - EditViewPort.ViewportWidth) / 2;

                if (!double.IsNaN(m_ImgZoomPoint.X))
                    ofst = m_ImgZoomPoint.X * EditViewPort.ExtentWidth - EditViewPort.ViewportWidth / 2;

                EditViewPort.ScrollToHorizontalOffset(ofst);
            }

            
            // Resets the stored point so later calls, such as those on resize, centre the content
            // instead of reusing an old zoom centre.
            m_ImgZoomPoint = new Point(double.NaN, double.NaN);

            // The viewport or photo may have changed, so bindings to the minimum zoom are told to
            // re-read it.
            OnPropertyChanged("MinZoomRatio");
            OnPropertyChanged("MinZoomVal");
        }

        //**------------------

        private void DefaultView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The panning flag is only raised when panning is enabled, but the selection is
            // cleared and the drag start recorded on every press.
            if (PanningEnabled)
                b_Paning = true;

            // Clicking bare photo area deselects any text, sticker or other element.
            SelectPixElement(null);

            m_PanStartPoint = e.GetPosition(EditViewPort);
            m_PanStartOffset = new Point(EditViewPort.HorizontalOffset, EditViewPort.VerticalOffset);

            DefaultView.Cursor = Cursors.ScrollAll;
        }

        private void DefaultView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button always ends panning and restores the hand cursor.
            b_Paning = false;
            DefaultView.Cursor = Cursors.Hand;
        }


        #endregion


        #region Crop Functions

        /// <summary>
        /// Starts as NaN, meaning no fixed aspect has been stored.
        /// </summary>
        private double d_CropFixedAspect = double.NaN;

        /// <summary>
        /// Adorner and frame used by the crop tool; the constructor places the adorner on
        /// TransCanvas and binds it to CropRect.
        /// </summary>
        internal readonly Adorner m_CropAdorner = new Adorner();
        internal readonly CropFrame m_CropAdornerFrame = new CropFrame();
  
        #endregion Crop Functions


        // =============================================
        //    adjust effect experimental stuff
        // =============================================

        private readonly WelnoTix.Shaders.HSBEffect m_ExposureHSBEffect = new WelnoTix.Shaders.HSBEffect();
        /// <summary>
        /// Effect objects created once with the control and kept for the exposure tools.
        /// </summary>
        private readonly ContrastAdjustEffect m_ExposureBrightnessContrastEffect = new ContrastAdjustEffect();
        private TemperatureAdjust m_TempAdjEffect = new TemperatureAdjust();

        // ==============================================
        //      scribble and stencil stuff
        // =============================================

        private List<GradientStop> lst_ScribbleStencilFillableShapes = new List<GradientStop>();
      

        // ==============================================
        //      Cutout Touchup Stuff
        // =============================================

        private Rectangle m_RectRgnTouchupEffectsRect = new Rectangle();

        // ==============================================
        //      slim down and pump up Stuff
        // =============================================

        private WelnoTix.Shaders.PinchEffect m_PumpUpPinchEffect = new WelnoTix.Shaders.PinchEffect();
        /// <summary>
        /// Two separate pinch effect instances, one for pump-up and one for slim-down, so each
        /// keeps its own settings.
        /// </summary>
        private WelnoTix.Shaders.PinchEffect m_SlimDownPinchEffect = new WelnoTix.Shaders.PinchEffect();

        // ==============================================
        //      photo frame Stuff
        // =============================================

        private List<WelnoTix.Shaders.HSBEffect> lst_PhotoFrameHSBPlanes = new List<WelnoTix.Shaders.HSBEffect>();

     

        #region Constructor
        /// <summary>
        /// Order matters: InitializeComponent creates the named elements that HookLayoutEvents and
        /// the adorner setup reference, and ZoomElement gets a 1.0 ScaleTransform because ZoomScale
        /// throws if any other transform is present.
        /// </summary>
        public PhotoEditorCtrl()
        {
            InitializeComponent();
            HookLayoutEvents();

            //
            // setup zoom
            //

            ZoomElement.LayoutTransform = new ScaleTransform(1.0, 1.0);


            //
            //      setup cropping
            // ========================================


            m_CropAdorner.Width = 0;
            // The adorner starts at zero size; it is fitted to its target once an object is
            // attached.
            m_CropAdorner.Height = 0;

            // Register the cropping adorner to get cursor input from the cursor plane
            BasicTransCursorPlane.SetSystemCursorElement(this.LayoutRoot);
            // Both cursor planes use LayoutRoot as the element for system cursors; the crop
            // adorner takes its input from BasicTransCursorPlane.
            m_CropAdorner.SetCursor(BasicTransCursorPlane);

            // Set the cropping frame
            m_CropAdorner.SetAdornerFrame(m_CropAdornerFrame);

        

            // setup new event for crop rectangle

            AdornedObject ao = new AdornedObject(CropRect);

            // The AdornedObject wrapper is stored in CropRect.Tag and read back below for
            // SetAdornedObject, so the Tag must hold it.
            CropRect.Tag = ao;


            // The crop adorner lives on TransCanvas, while the text/sticker adorner is placed on
            // TextAndStickerCanvas.
            TransCanvas.Children.Add(m_CropAdorner);

          


            // Updated reports crop rectangle changes; the wheel handler catches wheel turns over
            // the adorner itself.
            m_CropAdorner.Updated += new Adorner.UpdatedHandler(m_CropAdorner_Updated);
          
            m_CropAdorner.MouseWheel += new MouseWheelEventHandler(m_CropAdorner_MouseWheel);

            //register so we can get zoom messages

            m_CropAdorner.SetAdornedObject(CropRect.Tag as AdornedObject);

       
            //
            // setup text and stickers adorner
            //


            m_TextAndStickerAdorner.Width = 0;
            // Same zero-size start and cursor-plane setup as the crop adorner, using
            // TextAndStickerCursorPlane.
            m_TextAndStickerAdorner.Height = 0;

            // Register the adorner to get cursor input from the cursor plane
            TextAndStickerCursorPlane.SetSystemCursorElement(this.LayoutRoot);
            m_TextAndStickerAdorner.SetCursor(TextAndStickerCursorPlane);

            // Set the adorner frame
            m_TextAndStickerAdorner.SetAdornerFrame(m_StickerAdornerFrame);

            // place the adorner on top of the z-order
            m_TextAndStickerAdorner.SetValue(Canvas.ZIndexProperty, 2);

            // Z-index 2 keeps the adorner above the elements on the canvas; it is set both before
            // and after adding, and the adorner stays collapsed until something is selected.
            TextAndStickerCanvas.Children.Add(m_TextAndStickerAdorner);

            m_TextAndStickerAdorner.SetValue(Canvas.ZIndexProperty, 2);
            m_TextAndStickerAdorner.Visibility = System.Windows.Visibility.Collapsed;


            // Background priority ticks every 100 ms, about 10 a second, handled by m_DTimer_Tick,
            // and the timer runs for the life of the control.
            m_DTimer = new DispatcherTimer(DispatcherPriority.Background);
            m_DTimer.Interval = new TimeSpan(0/*Days*/, 0/*Hours*/, 0/*Mup*/, 0/*Sec*/, 100/*MilSec*/); //10 frames/sec
            m_DTimer.Tick += new EventHandler(m_DTimer_Tick);

         
            // The timer starts here and the auto-scroll manager is initialised, while list
            // registration waits for Init.
            m_DTimer.Start();

            m_AutoScrollMgr.Init();

        }
        #endregion

        #region Layout Event Wiring

        /// <summary>
        /// Attaches every control event to its handler in one place, grouped by panel. Several
        /// controls share a handler, such as all function radio buttons, the open/save service
        /// buttons and the zoom preset buttons, so those handlers must tell callers apart by
        /// sender.
        /// </summary>
        void HookLayoutEvents()
        {
            // Keyboard shortcuts are handled on key release for the whole control by
            // UserControl_KeyUp.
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
            // Mouse input for zooming and panning is taken from EditSpace, although the handlers
            // are named for DefaultView.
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
            // The plain open button and each service button share BtnOpenFile_Click and the
            // service icons' hover effects.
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
            // Every button anywhere below these four colour panels in the logical tree is wired to
            // TouchupColorBtn_Click.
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
            // Hover help is shown over the brush controls and also over every Label sharing
            // EffectBrushSize's logical parent, found at run time; if the slider has no logical
            // parent the labels get no handlers.
            foreach (UIElement brushCtrl in new UIElement[] { EffectBrushEraseToggleBtn, EffectBrushInvertToggleBtn,
                EffectBrushSize, EffectBrushStrength, EffectBrushSoftness })
            {
                brushCtrl.MouseEnter += EffectBrush_MouseEnter;
                brushCtrl.MouseLeave += EffectBrush_MouseLeave;
            }
            DependencyObject brushParamsParent = LogicalTreeHelper.GetParent(EffectBrushSize);
            if (brushParamsParent != null)
            {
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
            btnEffectsClose1.Click += btnEffectsClose_Click;
            TouchupListBox.SelectionChanged += TouchupEffectsListBox_SelectionChanged;

            //Scribble menu
            ScribbleMenu.MouseLeave += MenuMouseLeave;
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
            // All fourteen zoom preset buttons share Zoom_Button_Click.
            foreach (Button zoomBtn in new[] { BtnZoom12PC, BtnZoom25PC, BtnZoom33PC, BtnZoom50PC, BtnZoom67PC,
                BtnZoom100PC, BtnZoom150PC, BtnZoom200PC, BtnZoom400PC, BtnZoom800PC, BtnZoom1600PC,
                BtnZoomFitToWnd, BtnZoomFitAlt, BtnZoomActualSize })
                zoomBtn.Click += Zoom_Button_Click;
            TxtCustomZoom.PreviewKeyDown += TxtCustomZoom_PreviewKeyDown;
            TxtCustomZoom.GotKeyboardFocus += TxtCustomZoom_GotKeyboardFocus;
        }

        /// <summary>
        /// Wires every Button found under the given panel, at any depth, to the touch-up colour
        /// handler.
        /// </summary>
        void HookTouchupColorButtons(DependencyObject colorsPanel)
        {
            foreach (Button colorBtn in FindLogicalChildren<Button>(colorsPanel))
                colorBtn.Click += TouchupColorBtn_Click;
        }

        /// <summary>
        /// Walks the logical tree depth first and yields each element of type T, including matches
        /// nested inside other matches. Non-DependencyObject children, such as plain strings used
        /// as content, are skipped.
        /// </summary>
        static IEnumerable<T> FindLogicalChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject element = child as DependencyObject;
                // Only DependencyObjects can be searched further.
                if (element == null) continue;

                T match = element as T;
                if (match != null) yield return match;

                // Recursion continues into the child whether or not it matched.
                foreach (T descendant in FindLogicalChildren<T>(element))
                    yield return descendant;
            }
        }

        #endregion


        /// <summary>
        /// Returns the result of CheckCurrentPhoto, which decides whether the window may close.
        /// </summary>
        public bool CloseWindow()
        {
            return this.CheckCurrentPhoto();
        }

        //Handles the EditEngine's PropertyChanged event
        private void EditEngine_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new original or a size change re-runs the full editor setup, which also re-fits
            // the zoom; a new original additionally resets help and removes all canvas elements.
            if ((e.PropertyName == "Original") ||
                (e.PropertyName == "PhotoWidth") ||
                (e.PropertyName == "PhotoHeight"))
            {
                this.InitEditor();
            }

            if (e.PropertyName == "Original")
            {
                // Restores the default help topic used elsewhere when panels close.
                this.HelpDisplay.SetHelpTopic("4.1.0.0");
              

                ClearAllPixElements();
            }

            if (e.PropertyName == "ImageTitle")
            {
                // The window title is only updated when the host is a WindowHost; a null image
                // title gives the bare application name.
                WindowHost wh = Host as WindowHost;
                
                if (wh != null)
                {
                    if (EditEngine.ImageTitle != null)
                        wh.Title = "Amazifier - " + EditEngine.ImageTitle;
                    else
                        wh.Title = "Amazifier";
                }
            }
        }

        /// <summary>
        /// Call once after construction, once Host and EditEngine exist: it subscribes to engine
        /// property changes, runs the first InitEditor, registers the scrollable lists and attaches
        /// ink and adorner update handlers.
        /// </summary>
        public void Init()
        {
            this.EditEngine.PropertyChanged += new PropertyChangedEventHandler(EditEngine_PropertyChanged);

            this.InitEditor();

            // stickers
            m_AutoScrollMgr.RegisterForAutoScroll(ListStickerGroups, DEF_AUTOSCRL_SPD, true, 2);
            // Most lists use DEF_AUTOSCRL_SPD with a last argument of 2; the font list uses speed
            // 5 with 0 and the touch-up list uses 0.
            m_AutoScrollMgr.RegisterForAutoScroll(StickerGroupListBox, DEF_AUTOSCRL_SPD, false, 2);

            // texts&seals 
            m_AutoScrollMgr.RegisterForAutoScroll(TextSealGroupsDisplay, DEF_AUTOSCRL_SPD, true, 2);
            m_AutoScrollMgr.RegisterForAutoScroll(TextSealsDisplay, DEF_AUTOSCRL_SPD, false, 2);
            m_AutoScrollMgr.RegisterForAutoScroll(FontListBox, 5, false, 0);

            // photo frames
            m_AutoScrollMgr.RegisterForAutoScroll(PhotoFrameGroupsDisplay, DEF_AUTOSCRL_SPD, true, 2);
            m_AutoScrollMgr.RegisterForAutoScroll(PhotoFramesDisplay, DEF_AUTOSCRL_SPD, false, 2);

            // scribbles
            m_AutoScrollMgr.RegisterForAutoScroll(ScribbleBrushList, DEF_AUTOSCRL_SPD, true, 2);
            m_AutoScrollMgr.RegisterForAutoScroll(ScribbleStencilList, DEF_AUTOSCRL_SPD, true, 2); 

            // photo effects
            m_AutoScrollMgr.RegisterForAutoScroll(PhotoEffectsListBox, DEF_AUTOSCRL_SPD, false, 2);

            // touchup editor
            m_AutoScrollMgr.RegisterForAutoScroll(TouchupListBox, DEF_AUTOSCRL_SPD, false, 0);

        
            // load the ad group names
        
            AdRotatorPnl.AdGroupName = "InEditor120x150";

            // Ink strokes and adorner updates are only tracked from here on, so edits before Init
            // are not seen by these handlers.
            this.InkSheet.StrokeAdded += new EventHandler<DrawingBoardStrokeAddedEventArgs>(InkSheetStrokeAddedHandler);
            m_TextAndStickerAdorner.Updated += new Adorner.UpdatedHandler(TextAndStickerAdornerUpdated);
           

        }


        //This is called on resize and after a new file is loaded
        private void InitEditor()
        {
            // Closes every active tool, re-centres, rebuilds the histogram from the original
            // photo, fits the zoom and resets the ink brush to width 50 in gold.
            this.ExitAllFunctionsExcept(null);
            this.CenterImgAndSetZoom();
            this.Histogram.GenerateHistogram(Host.EditEngine.Original);
  
            // MinZoomRatio is at most 1.0 and the Max keeps it at or above 0.01, so the value
            // always passes the ZoomScale setter's range check.
            if (MinZoomRatio > 0.0)
                ZoomScale = Math.Max(MinZoomRatio, .01);


            InkSheet.RegisterCustomCursor(ToolCursor);

            InkSheet.BrushWidth = 50;
            InkSheet.BrushColor = System.Windows.Media.Colors.Gold;
        }


        /// <summary>
        /// Dispatches by feature title: "print", "fullscreen" and "filebrowser"; any other title
        /// does nothing.
        /// </summary>
        public void GotoFeature(FeatureInfo fi)
        {
            string t = fi.Title;

            if (t == "print")
            {
                BtnCoolPrint_Click(null, null);
                return;
            }


            if (t == "fullscreen")
            {
                BtnFullScreen_Click(null, null);
                return;
            }

            if (t == "filebrowser")
            {
                // The file browser is opened later at Background priority on the current thread's
                // dispatcher instead of inside this call.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(OpenFileBrowser), DispatcherPriority.Background);
            }

        }

        /// <summary>
        /// Flattens every canvas element and the ink into the photo. The undo state is recorded
        /// before rendering; if recording fails or the user declines the premium prompt, nothing is
        /// rendered or cleared.
        /// </summary>
        public void CombineAll()
        {
            this.SelectPixElement(null);

            if (false == this.SaveUndoCombineState())
                return;


            // Renders the whole EditSpace into the photo, so all elements must still be on the
            // canvas at this point.
            EditEngine.RenderAndApply(EditSpace, "Combine All",
                "Combine all elements on the canvas into the photo.");
   


            // After rendering, the elements and ink are now part of the photo and are removed so
            // they are not drawn twice.
            this.ClearAllPixElements();
            this.InkSheet.Clear();
        }

        private void OpenFileBrowser()
        {
            // SavePhotoAs receives the current photo and working bitmap; a non-null result
            // replaces the current file, which is closed first.
            IPhoto oph = Host.FileBrowser.SavePhotoAs(null, this.EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);

            if (oph != null)
            {
                Host.EditEngine.CloseFile();
                this.LoadPhoto(oph, null);
            }
        }


        /// <summary>
        /// Builds one undo entry for a combine: each element on TextAndStickerCanvas is recorded
        /// and marked Delete so undo restores it, and the ink bitmap is included only when it has
        /// unsaved strokes. Returns false on any exception (logged) or when premium content is
        /// blocked.
        /// </summary>
        private bool SaveUndoCombineState()
        {

            try
            {
                // Set when any element on the canvas is premium; checked after the loop.
                bool bPrem = false;
                List<PixElementUndo> lst = new List<PixElementUndo>(0);
                // this adds to PixElement to queue
                foreach (UIElement ue in TextAndStickerCanvas.Children)
                {
                    if (ue is PixElement)
                    {
                        PixElement ip = ue as PixElement;
                        // RecordUndoState captures the element's current state before the action
                        // type is overridden to Delete.
                        PixElementUndo peui = this.RecordUndoState(ip);
                        // set this to delete so user can undo then it will add
                        peui.PeActionType = PixElementActionType.Delete;
                        lst.Add(peui);

                        if (ip.IsPremium)
                            bPrem = true;

                    }
                }


                //
                // if they do not have premium account and have premium items,
                //  ask them what they want to do.
                //

                if (bPrem && !this.Host.IsPremium)
                {
                    // ShowMessage returns a nullable result; only an explicit true leads to the
                    // upgrade dialog, while false or null cancels the combine.
                    bool? b = this.Host.ShowMessage(
                        "You have added Premium content",
                        "Sorry, but you have added stickers or seals which are reserved for our premium users. Why" +
                        " not purchase a premium subscription and get all content and a whole lot more?",
                        "Get Premium!", "No Thanks", null);

                    if (b != null && (bool)b == true)
                    {
                        // The combine proceeds only if the upgrade dialog does not return false.
                        if (Host.ShowUpgradeDialog(true) == false)
                            return false;
                    }
                    else
                        return false;
                }


                // tell the undo/redo manager to add this undo state
                Host.EditEngine.CreateCombineAllUndo(lst, InkSheet.SavePending ? InkSheet.BitmapSurface : null);
                return true;

            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
            return false;
        }


        /// <summary>
        /// Hides each listed pop-up panel that is visible while the mouse is not over it.
        /// </summary>
        private void HideInactiveOverlays()
        {
            HideInactiveOverlay(this.ZoomOptions);
            HideInactiveOverlay(this.ConfigurationPanel);
            HideInactiveOverlay(this.StickersMenu);
            HideInactiveOverlay(this.TextSealsMenu);
            HideInactiveOverlay(this.CelebsMenu);
            HideInactiveOverlay(this.PhotoFramesMenu);
            HideInactiveOverlay(this.TouchupMenu);
            HideInactiveOverlay(this.ScribbleMenu);
            HideInactiveOverlay(this.PhotoEffectsMenu);
            HideInactiveOverlay(this.OverlayFonts);
            HideInactiveOverlay(this.OverlayColorPicker);
            HideInactiveOverlay(this.OverlayBrushPicker);
            HideInactiveOverlay(this.StrokeColorPicker);
            HideInactiveOverlay(this.StencilBrushPicker);
            HideInactiveOverlay(this.UndoStackBorder);
            HideInactiveOverlay(this.RedoStackBorder);
            HideInactiveOverlay(this.SaveFileDropDown);
            HideInactiveOverlay(this.OpenFileDropDown);
            HideInactiveOverlay(this.PrintOptsDropDown);
        }

        private void HideInactiveOverlay(FrameworkElement fe)
        {
            // A panel under the mouse is left open, so the user's current panel is not closed.
            if (fe.IsVisible && (!fe.IsMouseOver))
                UIUtils.ForceHideElement(fe, true);
        }


        private void btnFBShare_Click(object sender, RoutedEventArgs e)
        {
            // Builds a share link with the target address URI-escaped and opens it with the
            // system's default handler; any failure to start it is ignored.
            string url = "http://www.facebook.com/sharer.php?u=" + Uri.EscapeUriString("http://www.facebook.com/apps/application.php?id=YOUR_FACEBOOK_APP_ID");

            try
            {
                Process.Start(url);
            }
            catch { }
        }



        /// <summary>
        /// this adds a new sticker
        /// </summary>
        /// <param name="fileName"></param>
        public void CreateDroppedImageCanvas(string fileName, string elemID)
        {

            // Loads the dropped file as an image and wraps it in a new StickerElement added to the
            // canvas.
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(fileName));

            StickerElement ste = new StickerElement();
            ste.Content.Child = img;       


            //
            //       calc the position
            //====================================
            
            double scale = this.ZoomScale;
       
            // The photo source must be a BitmapSource, as its pixel size drives the placement
            // below.
            BitmapSource _b = this.DefaultView.Source as BitmapSource;

            // The photo's on-screen size, capped at the viewport. Example: 2000x1500 at scale 0.5
            // in an 800x600 viewport gives 800x600, so the sticker is 200x150 on screen and
            // 400x300 in photo pixels.
            double photoPixWZoomedWidth = Math.Min(_b.PixelWidth * scale, this.EditViewPort.ViewportWidth);
            double photoPixHZoomedHeight = Math.Min(_b.PixelHeight * scale, this.EditViewPort.ViewportHeight);

            // creae new sticker w and h: 25% of the photo
            double nsw = photoPixWZoomedWidth / 4;
            double nsh = photoPixHZoomedHeight / 4;

            // convert to pixels w/o zoom
            nsw /= scale;
            nsh /= scale;

            // Only the width test chooses the branch. When the zoomed width fills the viewport the
            // sticker starts 3/8 across the visible area on both axes, so with a quarter size it
            // is centred in the view: offset 100 at scale 0.5 gives X = 200 + 600 = 800. Otherwise
            // it is centred on the photo: 600x400 at scale 1 gives a 150x100 sticker at (225,
            // 150).
            double pp_NewStickerX = 0;
            double pp_NewStickerY = 0;

            // the offset is adjusted or centered
            // the code is identical for x and y

            if (photoPixWZoomedWidth == this.EditViewPort.ViewportWidth)
            {
                //
                // photo is wider then the viewport, so we need to use the offset and the
                // view port size to calculate the  top left corner that all stickers are placed
                // in respect to.
                //
                pp_NewStickerX = this.EditViewPort.HorizontalOffset / scale +
                     (this.EditViewPort.ViewportWidth * (3.0 / 8.0)) / scale;

                pp_NewStickerY = this.EditViewPort.VerticalOffset / scale +
                    ((this.EditViewPort.ViewportHeight * 3.0 / 8.0) / scale);

            }
            else
            {
                //
                // we need to center new stickers to the photo image.
                //
                pp_NewStickerX = (_b.PixelWidth - nsw) / 2;
                pp_NewStickerY = (_b.PixelHeight - nsh) / 2;

            }

            ste.Width = nsw;
            ste.Height = nsh;

            ste.SetValue(Canvas.TopProperty, pp_NewStickerY);
            ste.SetValue(Canvas.LeftProperty, pp_NewStickerX);


            ste.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            ste.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            
            // Stored in Tag so the adorner can bind to the sticker when selected.
            ste.Tag = new AdornedObject(ste);


            // A new sticker gets an ID from the current tick count; a passed-in ID is reused.
            if (string.IsNullOrEmpty(elemID))
            {
                ste.ElementID = DateTime.Now.Ticks.ToString();
            }
            else
            {
                ste.ElementID = elemID;
            }

            ste.AssetID = fileName;
            ste.AssetGroup = null;
            ste.IsPremium = false;
                

            // The element must be added before the undo record, which refers to its ID.
            this.AddPixElement(ste);


            //
            //  Create undo information for a newly added sticker
            //
            if (string.IsNullOrEmpty(elemID))
            {

                PixElementUndo peui = new PixElementUndo();

                peui.PeActionType = PixElementActionType.Add;
                peui.ElementId = ste.ElementID;
                peui.AssetID = ste.AssetID;
                peui.AssetGroupName = null;
                peui.AssetType = PixAssetType.Unknown; // stickers are from other zip

                Host.EditEngine.CreateUndoDataPixElement(peui);
            }
        }
        


#region Event Handlers

        private void BtnCombine_Click(object sender, RoutedEventArgs e)
        {
            this.CombineAll();
        
        }

      


        /// <summary>
        /// Info, configuration and zoom panels fade in or out via AutoAlphaCollapsedTo, and the
        /// help topic follows the visible panel.
        /// </summary>
        private void BtnInfo_Checked(object sender, RoutedEventArgs e)
        {
            InfoViewer.AutoAlphaCollapsedTo(1, 0);
            this.HelpDisplay.SetHelpTopic("4.1.1.0");
        }

        private void BtnInfo_Unchecked(object sender, RoutedEventArgs e)
        {
            InfoViewer.AutoAlphaCollapsedTo(0, 0);
            this.HelpDisplay.SetHelpTopic("4.1.0.0");
        }

        private void BtnConfig_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ConfigurationPanel.AutoAlphaCollapsedTo(1 , 0);
            this.HelpDisplay.SetHelpTopic("4.1.3.0");
        }

        private void ConfigurationPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ConfigurationPanel.AutoAlphaCollapsedTo(0, 0);
        }

        private void BtnZoom_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ZoomOptions.AutoAlphaCollapsedTo(1, 0);
        }

        private void ZoomOptions_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ZoomOptions.AutoAlphaCollapsedTo(0, 0);
        }

 

        /// <summary>
        /// Both hover handlers are wired for the operation and function panels but have no body.
        /// </summary>
        private void OpCtrlPanels_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void OpCtrlPanels_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Toggles the histogram on each click based on whether it is collapsed, switching the help
        /// topic to match.
        /// </summary>
        private void BtnHistogram_Checked(object sender, RoutedEventArgs e)
        {
            if (Histogram.Visibility == Visibility.Collapsed)
            {
                Histogram.AutoAlphaCollapsedTo(1, 0);
                this.HelpDisplay.SetHelpTopic("4.1.5.0");
            }
            else
            {
                Histogram.AutoAlphaCollapsedTo(0, 0);
                this.HelpDisplay.SetHelpTopic("4.1.0.0");
            }
        }

        /// <summary>
        /// When not in a resize, the full editor setup runs again, re-fitting the zoom; during a
        /// resize it only re-centres at the current zoom.
        /// </summary>
        private void DefaultView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Upon resize we have to determine and apply a new zoom ratio.

            if (b_Resizing == false)
            {
                InitEditor();
            }
            else
            {
                CenterImgAndSetZoom();
            }
        }


        /// <summary>
        /// Handles shortcuts on key release: Delete removes the selected element, a letter key over
        /// the font list scrolls to matching fonts, Ctrl+Z undoes, Ctrl+Shift+Z and Ctrl+Y redo, F1
        /// opens help, F12 toggles full screen, F2 or Ctrl+O opens a file, Ctrl+S saves, Ctrl+P
        /// prints and Ctrl+W closes. Each test is independent, so one key release may trigger more
        /// than one.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (this.CurrentPixElement != null)
                {
                    // Delete inside a text box edits the text instead of deleting the selected
                    // element.
                    if (Keyboard.FocusedElement is TextBox)
                        return;

                    DeletePixElement(CurrentPixElement, true);
                }
            }

            //
            // type over search to go to correct font place.
            //
            if((this.FontListBox.IsVisible == true) && (this.FontListBox.IsMouseDirectlyOver == true) && KeyUtils.IsAlpha(e.Key))
            {

                // Key names are upper-case such as "A", so both "A" and "a" prefixes are tested
                // against each font's name.
                string ksearch = Enum.GetName( e.Key.GetType(), e.Key);

                // The loop does not stop at the first match; each matching font is brought into
                // view in turn, so the last match ends up shown.
                foreach (FontFamily fm in FontListBox.Items)
                {
                    // keyboard events are in format a, b etc not "a", "b", so all options in two formats
                    if (!(fm.Source.StartsWith(ksearch) || fm.Source.StartsWith( ksearch.ToLowerInvariant())))
                        continue;

                    FrameworkElement itmCntnr = FontListBox.ItemContainerGenerator.ContainerFromItem(fm) as FrameworkElement;
                    if (itmCntnr != null)
                        itmCntnr.BringIntoView();
                }
            }

            if (e.Key == Key.Z && ((Keyboard.IsKeyDown(Key.LeftCtrl) == true || Keyboard.IsKeyDown(Key.RightCtrl) == true)))
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) == true || Keyboard.IsKeyDown(Key.RightShift) == true)
                {
                    Redo();
                }
                else
                {
                    Undo();
                }
            }
            if (e.Key == Key.Y && ((Keyboard.IsKeyDown(Key.LeftCtrl) == true || Keyboard.IsKeyDown(Key.RightCtrl) == true)))
            {
                Redo();
            }

            if (e.Key == Key.F1)
            {
                try
                {
                    // Opens the help page in the default handler; a failure to start it is
                    // ignored.
                    Process.Start("http://www.photo-editor-help.example/helpindex.aspx");
                }
                catch { }
            }

            if (e.Key == Key.F12)
            {
                BtnFullScreen_Click(null, null);

            }

            // 
            // open file with "F2" or Ctrl + O only in photo editor control
            //
            if (e.Key == Key.F2 || 
                (e.Key == Key.O && ((Keyboard.IsKeyDown(Key.LeftCtrl) == true || Keyboard.IsKeyDown(Key.RightCtrl) == true))))
            {
                // F2 or Ctrl+O opens the local file source through the host.
                Host.OpenPhoto("mycomputer", null);
            }

            // save and print
            if ((e.Key == Key.S) && ((Keyboard.IsKeyDown(Key.LeftCtrl) == true || Keyboard.IsKeyDown(Key.RightCtrl) == true)))
            {
                BtnSaveFileNow_Click(null, null);
            }

            if ((e.Key == Key.P) && ((Keyboard.IsKeyDown(Key.LeftCtrl) == true || Keyboard.IsKeyDown(Key.RightCtrl) == true)))
            {
                BtnPrint_Click(null, null);
            }

            if ((e.Key == Key.W) && ((Keyboard.IsKeyDown(Key.LeftCtrl) == true || Keyboard.IsKeyDown(Key.RightCtrl) == true)))
            {
                BtnCloseFile_Click(null, null);
            }
        }

        private void MaxRecentFilesSlider_ValueChanged(double newValue)
        {
            if (Host != null && Host.Config != null && MaxRecentFilesSlider != null)
            {
                // The slider value is truncated to a whole number, so 7.9 becomes 7.
                Host.Config.MaxRecentFiles = (int)MaxRecentFilesSlider.Value;
            }
        }

        private void btnConfigClearAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            // Clears the saved auto-login through the host configuration.
            Host.Config.ClearAutoLogin();
        }

#endregion

    }
}
