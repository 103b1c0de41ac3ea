/*
 * Main application window: it hosts the home screen, file browser and photo editor panels, shows
 * one at a time through CollapseAllExcept, and exposes shared singletons (assets, edit engine,
 * config) plus its own controls to child controls through the host interfaces. On load it starts a
 * background timer that hides hover drop-downs, registers the undo and redo lists for auto scroll,
 * may start a premium login on a worker thread, and opens whatever photo, service or search the
 * startup arguments name. Each path that opens, replaces or leaves a photo first runs
 * CheckCurrentPhoto, which can prompt to save or discard unsaved work, or abort. Prompts use an
 * in-window message panel; ShowMessage blocks by pushing a nested dispatcher frame that a
 * self-reposting callback ends once a button click sets a flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;

using System.IO;
using System.Net;
using Artefact.Animation;

using WelnoTix.UIControls;
using WelnoTix.Base;
using WelnoTix.Base.Win32;
using WelnoTix.FileBrowser;
using WelnoTix.AssetManager;
using WelnoTix.Printing;




namespace Amazifier
{
	/// <summary>
	/// Interaction logic for WindowHost.xaml
	/// </summary>
	public partial class WindowHost : Window, INotifyPropertyChanged, IAmazifierHost, IWelnoTixHost
	{


        /// <summary>
        /// Background-priority timer created in window_Loaded with a 100 ms interval; its only job
        /// is the periodic overlay check.
        /// </summary>
        DispatcherTimer m_DTimer;
        /// <summary>
        /// Counts timer ticks and wraps to 0 at 36000, which is one hour at 100 ms per tick;
        /// HideInactiveOverlay runs when the count is a multiple of 10, so about once a second.
        /// </summary>
        Int32 i_TimerCounter = 0;

        #region INotifyProprtyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handles property changed event and passes it to our consumers.
        /// </summary>
        /// <param name="propName">Name of the property changed event.</param>
        protected void OnPropertyChanged(string propName)
        {
            // PropertyChanged is null when nothing has subscribed, so no event arguments are built
            // in that case.
            if (PropertyChanged != null)
            {
                // Create a property changed event arguments object.
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propName);

                // Pass off our property changed event to those consumers that are interested of it.
                try
                {
                    // An exception from any subscriber is swallowed here; by multicast delegate
                    // rules, handlers after the throwing one are not called, and the caller never
                    // sees the failure.
                    PropertyChanged(this, args);
                }
                catch
                {
                } 
                
            }
        }

        #endregion

        #region IAmazifierHost Members

        /// <summary>
        /// Assets, EditEngine and Config return process-wide singletons rather than per-window
        /// objects, so every consumer of this host shares the same instances.
        /// </summary>
        public WelnoTix.AssetManager.AssetManager Assets
        {
            get { return WelnoTix.AssetManager.AssetManager.Instance; }
        }

        public PhotoEditEngine EditEngine 
        { 
            get { return PhotoEditEngine.Instance; } 
        }

        public WelnoTixConfig Config
        {
            get { return WelnoTixConfig.Instance; }
        }

        /// <summary>
        /// FileBrowser and PrintWindow hand out this window's own XAML controls, so callers act on
        /// the visible controls themselves.
        /// </summary>
        public FileBrowserControl FileBrowser
        {
            get { return this.FileBrowserCtrl; }
        }

        public PrintControl PrintWindow
        {
            get { return this.PrintingCtrl; }
        }

        /// <summary>
        /// Read from the config on each access, not cached here, so it reflects whatever the config
        /// reports at that moment.
        /// </summary>
        public bool IsPremium
        {
            get { return WelnoTixConfig.Instance.IsPremium; }
        }


        /// <summary>
        /// Returns true without any dialog when the user is premium or the asset is licensed to
        /// all; a null asset counts as restricted, so ValidatePremium(null) for a non-premium user
        /// shows the upgrade panel and returns whatever that panel reports.
        /// </summary>
        public bool ValidatePremium(PixAsset pa)
        {
            if (IsPremium)
                return true;
            if (pa != null && pa.LicenseLevel == LicenseType.AvailableToAll)
                return true;
            return ShowUpgradeDialog(false);
        }

        public bool ShowUpgradeDialog(bool gotoPurchase)
        {
            // The boolean result comes straight from the upgrade panel's Show call; gotoPurchase
            // is passed through untouched.
            return UpgradePnl.Show(gotoPurchase);
        }

        #endregion


        /// <summary>
        /// Init is called in window_Loaded before any list is registered with it.
        /// </summary>
        AutoScrollManager m_AutoScrollMgr = new AutoScrollManager();
        public AutoScrollManager AutoScrollMgr
        {
            get { return m_AutoScrollMgr; }
        }

        /// <summary>
        /// Glass margins of 5 on the left and right and 45 on the top and bottom, reapplied in
        /// WndProc whenever desktop composition changes.
        /// </summary>
        Thickness m_ExtendedMargins = new Thickness(5, 45, 5, 45);
        /// <summary>
        /// Result of the current message panel: true for the first button, false for the second,
        /// null for the third or while no button has been clicked yet.
        /// </summary>
        Boolean? b_MessagePanelButtonClicked = null;

        /// <summary>
        /// Default constructor for our main window.
        /// </summary>
        public WindowHost()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this window, so members such as Assets,
            // EditEngine and Config are reachable from markup.
            this.DataContext = this;

            // Overriding the metadata on Timeline itself sets a 20 frames per second default for
            // every animation in the process that does not set its own DesiredFrameRate.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {          
            // Background priority lets the tick wait behind input and rendering work on the UI
            // thread.
            m_DTimer = new DispatcherTimer(DispatcherPriority.Background);
            m_DTimer.Interval = TimeSpan.FromMilliseconds(100);
            m_DTimer.Tick += new EventHandler(m_DTimer_Tick);
            m_DTimer.Start();

            // The manager is initialised before the two history lists are registered with it
            // below.
            m_AutoScrollMgr.Init();

            PhotoEditor.Init(); //Our initialize event
            // Both history lists are registered with identical settings.
            m_AutoScrollMgr.RegisterForAutoScroll(listRedoData, 20, false, 0);
            m_AutoScrollMgr.RegisterForAutoScroll(listUndoData, 20, false, 0);

            // OnFBLoggedIn marshals to the UI thread with Dispatcher.Invoke, so this event may be
            // raised from another thread.
            FileBrowserCtrl.FBUserLoggedIn += new UserLoginCompletedDelegate(OnFBLoggedIn);

            if (WelnoTixConfig.Instance.AutoLogin)
            {
                // The login makes blocking web requests, so it runs on a thread-pool thread and
                // the window finishes loading without waiting for it.
                ThreadPool.QueueUserWorkItem(new WaitCallback(LoginToPremium));
            }

            // Walks the logical tree once, at load time, to strip focus rectangles and wire slider
            // wheel handling.
            HookGlobalEvents(this);
																 

            // The casts assume the running Application is the App class that parsed the startup
            // arguments.
            String startupPath = (System.Windows.Application.Current as App).StartUpFilePath;
            String startMode = (System.Windows.Application.Current as App).StartMode;
            // With no startup path, the home control is initialised with true and the home screen
            // stays in view.
            if (!String.IsNullOrEmpty(startupPath))
            {
                HomeCtrl.Init(false);
                // These three keywords open the file browser on the named service; BeginInvoke
                // defers the call until Loaded has returned, so the window is up before the
                // browser starts.
                if (startupPath == "facebook" || startupPath == "flickr" || startupPath == "picasa")
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action<String, FeatureInfo>(OpenPhoto), startupPath, null);
                } 
                else if (startupPath == "web")
                {
                    // An empty search string still opens the file browser in web search mode, also
                    // deferred.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action<String>(PhotoWebSearch), "");
                }
                else
                {
                    IPhoto p = null;
                    // An existing local file is opened from disk; anything else is handed to the
                    // browser as a URI, and a null result makes LoadPhoto show Home.
                    if (File.Exists(startupPath))
                    {
                        p = FileBrowserCtrl.OpenPhotoFromLocalPath(startupPath);
                    }
                    else
                    {
                        p = FileBrowserCtrl.OpenPhotoFromURI(startupPath);
                    }
                    FeatureInfo fi = null;
                    // Start modes -p, -f and -s map to the print, fullscreen and file browser
                    // features, which LoadPhoto runs after the photo opens; any other mode leaves
                    // fi null and only opens the photo.
                    if (startMode == "-p")
                    {
                        fi = new FeatureInfo("print", "","");
                    }
                    else if (startMode == "-f")
                    {
                        fi = new FeatureInfo("fullscreen", "", "");
                    }
                    else if (startMode == "-s")
                    {
                        fi = new FeatureInfo("filebrowser", "", "");
                    }
                    LoadPhoto(p, fi);
                }
            }
            else
            {
                HomeCtrl.Init(true);
            }

            // Brings the window to the foreground after startup handling.
            Activate();
        }

        /// <summary>
        /// Recursive walk over the logical tree: each framework element and content element loses
        /// its focus visual style, and each Slider gets the wheel handler; elements added to the
        /// tree after window_Loaded are not visited.
        /// </summary>
        private void HookGlobalEvents(DependencyObject obj)
        {
            FrameworkContentElement fce = obj as FrameworkContentElement;
            if (fce != null)
            {
                fce.FocusVisualStyle = null;
            }

            FrameworkElement fe = obj as FrameworkElement;
            if (fe != null)
            {
                fe.FocusVisualStyle = null;
                if (fe is Slider)
                    fe.MouseWheel += fe_MouseWheel;
            }


            foreach (Object childObj in LogicalTreeHelper.GetChildren(obj))
            {
                // LogicalTreeHelper.GetChildren can return plain objects such as strings, which
                // are skipped here.
                DependencyObject dobj = childObj as DependencyObject;
                if (dobj != null)
                    HookGlobalEvents(dobj);
            }
        }

        void fe_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is Slider)
            {
                Slider slider = sender as Slider;
                // Step is one twenty-fifth of the slider range, rounded to fit its size: range 0
                // to 100 gives 4, range 0 to 5 gives 0.2 (one decimal, since 0.2 times 10 is at
                // least 1), and range 0 to 1 gives 0.04 (two decimals).
                double delta = (slider.Maximum - slider.Minimum) / 25;
                if (delta >= 1)
                    delta = Math.Round(delta, 0);
                else if (delta * 10 >= 1)
                    delta = Math.Round(delta, 1);
                else
                    delta = Math.Round(delta, 2);
                // A negative wheel delta lowers the value by one step, anything else raises it;
                // each event moves exactly one step whatever its magnitude, and the slider keeps
                // the value within its minimum and maximum.
                if (e.Delta < 0)
                    slider.Value -= delta;
                else
                    slider.Value += delta;
            }
        }

        void m_DTimer_Tick(object sender, EventArgs e)
        {
            if (i_TimerCounter % 10 == 0)
            {
               //Check for any overlay popup elements that dont already have a MouseLeave attached
               //and slide them off when the mouse is away
                HideInactiveOverlay(); 
            }
            // Wrapping keeps the counter from growing without bound; 36000 is a multiple of 10, so
            // the once-a-second rhythm is not disturbed.
            if(++i_TimerCounter >= 36000)
                i_TimerCounter = 0;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }

        /// <summary>
        /// Reads the MINMAXINFO that lParam points to, fits the maximized rectangle to the work
        /// area of the nearest monitor and writes the structure back. For a 1920 by 1080 monitor
        /// with a 40-pixel taskbar at the bottom, the work area is 0,0 to 1920,1040, giving
        /// position 0,0 and a maximized size of 1920 by 1038.
        /// </summary>
        static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            Win32.MINMAXINFO mmi = (Win32.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(Win32.MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = Win32.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            // The 960 by 640 minimum track size is applied only when a monitor handle is found;
            // otherwise the structure is written back with its values unchanged.
            if (monitor != IntPtr.Zero)
            {

                Win32.MONITORINFO monitorInfo = new Win32.MONITORINFO();
                Win32.GetMonitorInfo(monitor, monitorInfo);
                Win32.RECT rcWorkArea = monitorInfo.rcWork;
                Win32.RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The maximized position is the work-area offset from the monitor's own origin,
                // because MINMAXINFO positions are relative to the monitor rather than to the
                // whole virtual screen.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                // Maximized height is kept two pixels short of the work-area height.
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top - 2);
                mmi.ptMinTrackSize.x = 960;
                mmi.ptMinTrackSize.y = 640;
            }

            // Copies the adjusted structure back into lParam so Windows uses the new limits.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        /// <summary>
        /// Marks only WM_GETMINMAXINFO as handled; sizing and hit-test messages are passed on,
        /// composition changes reapply glass but are also passed on, and the return value is
        /// IntPtr.Zero in each case.
        /// </summary>
        [System.Security.SecurityCritical]
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            IntPtr result = IntPtr.Zero;

            switch (msg)
            {
                case Win32.WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
                case 0x0214: // WM_SIZING
                    handled = false;
                    break;
                case Win32.WM_NCHITTEST:
                    handled = false;
                    break;
                case Win32.WM_DWMCOMPOSITIONCHANGED:
                    // Glass is reapplied on each composition change, so the extended frame comes
                    // back after composition is turned off and on again.
                    Win32.ExtendGlass(this, m_ExtendedMargins);
                    handled = false;
                    break;
                default:
                    break;
            }

            return result;
        }


        private void Window_Activated(object sender, EventArgs e)
        {
            // Without glass, the background is bound as a resource reference to the system active
            // border brush, so it follows theme changes and swaps to the inactive brush on
            // deactivation.
            if (!Win32.IsGlassEnabled)
            {
                this.SetResourceReference(Control.BackgroundProperty, SystemColors.ActiveBorderBrushKey);
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!Win32.IsGlassEnabled)
            {
                this.SetResourceReference(Control.BackgroundProperty, SystemColors.InactiveBorderBrushKey);
            }
        }


        #region Main App Window Scaffolding


        private void AppIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left double-click on the icon closes the window; any other press, including a
            // double-click with another button, opens the system menu drop-down.
            if (e.ClickCount == 2 && e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.Close();
            }
            else
            {
                SystemMenuDropDown.Visibility = Visibility.Visible;
            }
        }

        private void AppTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the product site in the default browser; a failure to start the browser is
            // ignored.
            try
            {
                System.Diagnostics.Process.Start("http://www.photoeditor.example/");
            }
            catch { }
        }

        private void WndCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        internal void WndMaximizeBtn_Click(object sender, RoutedEventArgs e)
        {
            SizeWindow();
        }

        private void WndMinimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void WindowMoveZone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the title area toggles maximize; a single press starts DragMove,
            // which returns only when the button is released.
            if (e.ClickCount == 2)
                SizeWindow();
            else
                DragMove();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Toggles only between Normal and Maximized; from Minimized it changes nothing.
        /// </summary>
        private void SizeWindow()
        {
            if (WindowState == WindowState.Normal)
                WindowState = WindowState.Maximized;
            else if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
        }
       
        #endregion

        #region Drop Down Menu Code

        /// <summary>
        /// Called about once a second from the timer; each drop-down that is visible and not under
        /// the pointer is hidden, which also closes one whose MouseLeave never fires because the
        /// pointer left its button without ever entering it.
        /// </summary>
        private void HideInactiveOverlay()
        {
            if (UndoStackBorder.IsVisible && !UndoStackBorder.IsMouseOver)
            {
                UIUtils.ForceHideElement(UndoStackBorder, true);
            }
            if (RedoStackBorder.IsVisible && !RedoStackBorder.IsMouseOver)
            {
                UIUtils.ForceHideElement(RedoStackBorder, true);
            }
            if (PrintOffers.IsVisible && !PrintOffers.IsMouseOver)
            {
                UIUtils.ForceHideElement(PrintOffers, true);
            }
            if (SaveFileDropDown.IsVisible && !SaveFileDropDown.IsMouseOver)
            {
                UIUtils.ForceHideElement(SaveFileDropDown, true);
            }
            if (OpenFileDropDown.IsVisible && !OpenFileDropDown.IsMouseOver)
            {
                UIUtils.ForceHideElement(OpenFileDropDown, true);
            }
        }

        /// <summary>
        /// The MouseEnter and MouseLeave handlers in this region differ only in the first argument,
        /// 1 on the button's MouseEnter and 0 on the drop-down's MouseLeave, so a drop-down opens
        /// from its button and closes when the pointer leaves the drop-down itself.
        /// </summary>
        private void BtnUndo_MouseEnter(object sender, MouseEventArgs e)
        {
            UndoStackBorder.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void UndoStackBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            UndoStackBorder.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void BtnRedo_MouseEnter(object sender, MouseEventArgs e)
        {
            RedoStackBorder.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void RedoStackBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            RedoStackBorder.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void BtnFileOpen_MouseEnter(object sender, MouseEventArgs e)
        {
            OpenFileDropDown.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void OpenFileDropDown_MouseLeave(object sender, MouseEventArgs e)
        {
            OpenFileDropDown.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void BtnFileSave_MouseEnter(object sender, MouseEventArgs e)
        {
            SaveFileDropDown.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void SaveFileDropDown_MouseLeave(object sender, MouseEventArgs e)
        {
            SaveFileDropDown.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        private void BtnPrint_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void PrintOffers_MouseLeave(object sender, MouseEventArgs e)
        {
            PrintOffers.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0.0);
        }

        /// <summary>
        /// Prints the editor's EditSpace visual as it is currently laid out on screen; the print
        /// job is named with a fixed prefix plus the engine's ImageTitle.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog pd = new PrintDialog();
            if ((bool)pd.ShowDialog())
            {
                pd.PrintVisual((Visual)this.PhotoEditor.EditSpace, "Amazifier Photo - " + EditEngine.ImageTitle);
            }
        }

        /// <summary>
        /// Restore and Maximize both call the same toggle, so each flips between Normal and
        /// Maximized whatever its label.
        /// </summary>
        private void SysMnu_Restore_Click(object sender, RoutedEventArgs e)
        {
            SizeWindow();
        }

        private void SysMnu_Maximize_Click(object sender, RoutedEventArgs e)
        {
            SizeWindow();
        }

        private void SysMnu_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void SysMnu_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Hidden, not Collapsed, so the drop-down keeps its layout space while out of view.
        /// </summary>
        private void SystemMenuDropDown_MouseLeave(object sender, MouseEventArgs e)
        {
            SystemMenuDropDown.Visibility = Visibility.Hidden;
        }

        private void SysMnu_Move_Click(object sender, RoutedEventArgs e)
        {
            Win32.SetCursorPos((int)this.Width / 2, (int)this.Height / 2);
			this.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        private void SysMnu_Size_Click(object sender, RoutedEventArgs e)
        {
            Win32.SetCursorPos((int)this.Width / 2, (int)this.Height / 2);
            this.Cursor = System.Windows.Input.Cursors.SizeAll;
        }

        private void SysMnu_About_Click(object sender, RoutedEventArgs e)
        {
            // The system menu is closed as the about box opens.
            AboutBoxDisplay.Visibility = Visibility.Visible;
            SystemMenuDropDown.Visibility = Visibility.Hidden;
        }

        #endregion

        #region file menu code

        internal void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // A null service leaves the choice of starting location to the file browser, and no
            // feature follows the load.
            OpenPhoto(null, null);
        }

        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // The engine's SaveFile(true) runs before the browser's save-as dialog, and the bitmap
            // handed to the browser is the engine's WorkingCopy.BmpSource.
            EditEngine.SaveFile(true);
            IPhoto p =
            FileBrowserCtrl.SavePhotoAs(null, EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
            // On success the engine closes the old file and the returned photo is loaded, so the
            // editor then works on the saved copy; a null return (no save) leaves the current
            // photo open.
            if (p != null)
            {
                EditEngine.CloseFile();
                LoadPhoto(p, null);
            }
        }

        /// <summary>
        /// Tries an in-place save first; when the browser reports
        /// UnsupportedFileOperationException, it falls back to the same save-as-and-reload steps as
        /// BtnSaveAs_Click, while other exceptions propagate.
        /// </summary>
        private void BtnSaveFileNow_Click(object sender, RoutedEventArgs e)
        {
            EditEngine.SaveFile(true);
            try
            {
                FileBrowserCtrl.SavePhoto(EditEngine.CurrentPhoto);
            }
            catch (UnsupportedFileOperationException)
            {
                IPhoto p =
                FileBrowserCtrl.SavePhotoAs(null, EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
                if (p != null)
                {
                    EditEngine.CloseFile();
                    LoadPhoto(p, null);
                }
            }
        }

        private void BtnCloseFile_Click(object sender, RoutedEventArgs e)
        {
            // CloseFile runs before GoHome's unsaved-changes check, so no save prompt appears
            // before the photo is closed.
            EditEngine.CloseFile();
            this.GoHome();
        }

        #endregion
        #region //Online Photo Search

        private void BtnOnlinePhotoSearchGo_Click(object sender, RoutedEventArgs e)
        {
            this.PhotoWebSearch(TextBoxOnlineSearch.Text);
        }

        #endregion
        #region recent files list

        private void ListRecentFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null photo from OpenPhotoFromURI is taken to mean the file is gone; answering the
            // first button removes that path from the engine's recent file list.
            if (ListRecentFiles.SelectedItem is RecentFile)
            {
                RecentFile rf = ListRecentFiles.SelectedItem as RecentFile;
                IPhoto p = FileBrowserCtrl.OpenPhotoFromURI(rf.FullPath);
                if (p != null)
                {
                    EditPhoto(p);
                }
                else
                {
                    if (ShowMessage("File Not Found", "The specified file has been moved or deleted. Would you like to remove it from this list?", "Yes", "No", null).Value)
                    {
                        EditEngine.RemoveRecentFile(rf.FullPath);
                    }
                }
            }
        }

        #endregion
        #region undo list

        /// <summary>
        /// Selecting the row at index i undoes i+1 steps, for example selecting index 2 calls Undo
        /// three times. The selection is cleared first, so the nested SelectionChanged it raises
        /// sees index -1 and does nothing, and the loop ends once no row is selected.
        /// </summary>
        private void listUndoData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            while (this.listUndoData.SelectedIndex >= 0 && this.listUndoData.SelectedIndex < this.listUndoData.Items.Count)
            {
                int index = this.listUndoData.SelectedIndex;
                this.listUndoData.SelectedItem = null;
                for (int i = 0; i <= index; i++)
                {
                    EditEngine.Undo();
                }
            }
        }

        #endregion
        #region redo list

        /// <summary>
        /// Same scheme as the undo list: selecting index i calls Redo i+1 times after clearing the
        /// selection.
        /// </summary>
        private void listRedoData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            while (this.listRedoData.SelectedIndex >= 0 && this.listRedoData.SelectedIndex < this.listRedoData.Items.Count)
            {
                int index = this.listRedoData.SelectedIndex;
                this.listRedoData.SelectedItem = null;
                for (int i = 0; i <= index; i++)
                {
                    EditEngine.Redo();
                }
            }
        }
        #endregion

        #region Message Box

        /// <summary>
        /// Returns null at once, without showing anything, while another panel is still waiting, so
        /// callers cannot tell this from the third button. A null caption hides that button but
        /// keeps its layout slot; the title argument is not shown anywhere.
        /// </summary>
        public Boolean? ShowMessage(string title, string text, string yesBoxCaption, string noBoxCaption, string cancelBoxCaption)
        {
            if (m_MessagePanelProcessingDispatcherFrame != null)
            {
                return null;
            }
            
            if (yesBoxCaption != null)
            {
                btnMsgBoxYes.Visibility = System.Windows.Visibility.Visible;
                btnMsgBoxYes.Content = yesBoxCaption;
            }
            else
            {
                btnMsgBoxYes.Visibility = System.Windows.Visibility.Hidden;
            }

            if (noBoxCaption != null)
            {
                btnMsgBoxNo.Visibility = System.Windows.Visibility.Visible;
                btnMsgBoxNo.Content = noBoxCaption;
            }
            else
            {
                btnMsgBoxNo.Visibility = System.Windows.Visibility.Hidden;
            }

            if (cancelBoxCaption != null)
            {
                btnMsgBoxCancel.Visibility = System.Windows.Visibility.Visible;
                btnMsgBoxCancel.Content = cancelBoxCaption;
            }
            else
            {
                btnMsgBoxCancel.Visibility = System.Windows.Visibility.Hidden;
            }
            MsgBoxBodyText.Text = text;

            // Both fields are reset before the panel appears so a result from an earlier prompt
            // cannot end this one.
            b_MessagePanelButtonClicked = null;
            b_ExitMessagePanelDispatcherFrame = false;

            MessagePanel.Visibility = System.Windows.Visibility.Visible;
            // Blocks inside a nested message loop until a button is clicked, while the UI keeps
            // handling input and rendering.
            ProcessMessagePanelEvents();
            MessagePanel.Visibility = System.Windows.Visibility.Hidden;

            return b_MessagePanelButtonClicked;
        }

        /// <summary>
        /// Button handlers only record the result and raise the exit flag; the frame itself is
        /// ended by the polling callback.
        /// </summary>
        private void btnMsgBoxYes_Click(object sender, RoutedEventArgs e)
        {
            b_MessagePanelButtonClicked = true;
            b_ExitMessagePanelDispatcherFrame = true;
        }

        private void btnMsgBoxNo_Click(object sender, RoutedEventArgs e)
        {
            b_MessagePanelButtonClicked = false;
            b_ExitMessagePanelDispatcherFrame = true;
        }

        private void btnMsgBoxCancel_Click(object sender, RoutedEventArgs e)
        {
            b_MessagePanelButtonClicked = null;
            b_ExitMessagePanelDispatcherFrame = true;
        }

        /// <summary>
        /// Non-null only while ProcessMessagePanelEvents is inside PushFrame; ShowMessage uses it
        /// as its busy guard.
        /// </summary>
        DispatcherFrame m_MessagePanelProcessingDispatcherFrame = null;

        [System.Security.Permissions.SecurityPermission(
        System.Security.Permissions.SecurityAction.Demand,
        Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void ProcessMessagePanelEvents()
        {
            // A second nested frame is refused; ShowMessage checks this first, so the throw is
            // reached only by calling this method directly.
            if (m_MessagePanelProcessingDispatcherFrame != null)
            {
                throw new ApplicationException(
                "Attempting to create further dispatcher frame while still waiting on frame to exit");
            }
            m_MessagePanelProcessingDispatcherFrame = new DispatcherFrame();


            // The first poll is queued before PushFrame, since PushFrame does not return until
            // something sets Continue to false.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
            new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked),
            null);

            // Returns once the frame's Continue is false; the field is cleared afterwards so the
            // next prompt can start.
            Dispatcher.PushFrame(m_MessagePanelProcessingDispatcherFrame);
            m_MessagePanelProcessingDispatcherFrame = null;
           
        } 
        
        /// <summary>
        /// Polls the exit flag at Background priority: when it is set, ending the frame lets
        /// PushFrame return; otherwise the callback queues itself again, so it keeps running behind
        /// input and rendering until a button is clicked. The argument is not used.
        /// </summary>
        public object ExitDispatcherFrameIfButtonClicked(object f)
        {
            if (b_ExitMessagePanelDispatcherFrame)
            {
                m_MessagePanelProcessingDispatcherFrame.Continue = false;
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked),
                null);
            }
            return null;

        }

        /// <summary>
        /// Set by any message panel button, reset by ShowMessage, read by the polling callback.
        /// </summary>
        bool b_ExitMessagePanelDispatcherFrame = false;

        #endregion

        public void GoHome()
        {
            if (!CheckCurrentPhoto()) return;
            // Home is shown only when the unsaved-photo check passes; cancelling leaves the
            // current screen in place.
            CollapseAllExcept(Home);
        }

        public void OpenPhoto(string initService, FeatureInfo postOpenFeature)
        {
            if (!CheckCurrentPhoto()) return;
            // The file browser opens on the given service, or on its own default for null, and its
            // result goes to LoadPhoto, where a null photo lands on Home.
            LoadPhoto(FileBrowserCtrl.OpenPhoto(initService), postOpenFeature);
        }

        public void PhotoWebSearch(String search)
        {
            if (!CheckCurrentPhoto()) return;
            // The browser is made visible before its PhotoWebSearch call; the returned photo, or
            // null for Home, goes to LoadPhoto.
            CollapseAllExcept(FileBrowserCtrl);
            LoadPhoto(FileBrowserCtrl.PhotoWebSearch(search), null);
        }

        public void EditPhoto(IPhoto p)
        {
            if (!CheckCurrentPhoto()) return;
            LoadPhoto(p, null);
        }

        public void BeginFeature(String feat, object param)
        {
            // The unsaved-photo check still runs, so this call can prompt and close the current
            // photo even though the screen then stays as it is.
            if (!CheckCurrentPhoto()) return;
            UIElement uie = null;

            // No screen of this build hosts a feature, so the current screen stays.
            if (uie != null)
                CollapseAllExcept(uie);
        }

        private void SetToolbarButtonVisibility(Boolean state)
        {
        }

        /// <summary>
        /// Prompt the user to select a local file, but do not alter the current image panel
        /// we use this request for the 3D Dish handler
        /// </summary>
        /// <returns></returns>
        private String RequestFileFor3DishHandler()
        {
            // Opens the browser on the local computer service and returns the local copy path of
            // the picked photo, or null when nothing is picked; the editor and visible panels are
            // not changed.
            IPhoto p = FileBrowserCtrl.OpenPhoto("mycomputer");
            if (p != null)
            {
                 return p.LocalCopyFullPath;
            }
            return null;
        }

        /// <summary>
        /// Loads the photo into the engine, shows the editor, then runs the optional feature; a
        /// null photo shows Home. An exception from any of these shows an error message and then
        /// calls GoHome, whose unsaved-photo check may prompt again.
        /// </summary>
        private void LoadPhoto(IPhoto p, FeatureInfo postOpenFeature)
        {
            try
            {
                if (p != null)
                {
                    EditEngine.LoadFile(p);
                    CollapseAllExcept(PhotoEditor);
                    if (postOpenFeature != null)
                        PhotoEditor.GotoFeature(postOpenFeature);
                }
                else
                {
                    CollapseAllExcept(Home);
                }
            }
            catch
            {
                this.ShowMessage("Error loading file",
                        "An error occurred while loading the file you selected.",
                        "Ok", null, null);
                this.GoHome();
            }
        }

        /// <summary>
        /// Returns true when no photo is open or nothing is pending. Otherwise it prompts: the
        /// first button saves through the engine and then closes, the second closes without saving,
        /// and the third or a busy panel (null) returns false so the caller aborts.
        /// </summary>
        private Boolean CheckCurrentPhoto()
        {
            if (EditEngine.CurrentPhoto != null && EditEngine.SavePending)
            {
                Boolean? result = ShowMessage("You already have a photo open!",
                        "You have an unsaved photo open!\r\n What would you like to do?\r\n",
                        "Save Photo", "Discard Photo", "Cancel");
                if (result == null) return false;
                if (result == true) EditEngine.SaveFile(true);
                EditEngine.CloseFile();
            }
            return true;
        }

        /// <summary>
        /// Collapses each of the three main panels except the target and then makes the target
        /// visible; a target outside those three leaves all three collapsed.
        /// </summary>
        private void CollapseAllExcept(UIElement uie)
        {
            if (uie == PhotoEditor)
                SetToolbarButtonVisibility(true);
            else
                SetToolbarButtonVisibility(false);

            if (uie != FileBrowserCtrl)
                FileBrowserCtrl.Visibility = System.Windows.Visibility.Collapsed;
            if (uie != PhotoEditor)
                PhotoEditor.Visibility = System.Windows.Visibility.Collapsed;
            if (uie != Home)
                Home.Visibility = System.Windows.Visibility.Collapsed;
            uie.Visibility = System.Windows.Visibility.Visible;
            return;
        }

       /// <summary>
       /// The email control is shown over whatever panel is current; no panel is collapsed.
       /// </summary>
       public void SendEmailCard(System.Windows.Media.Imaging.BitmapSource bs)
        {
            EmailCtrl.InitAttachments(bs);
            EmailCtrl.Visibility = System.Windows.Visibility.Visible;
        }

        #region Cancel UI + Progress Reporting

        public void btnCancelActivity_Click(object sender, RoutedEventArgs e)
        {
            // Cancel reaches the worker only when the panel's context, set by
            // ShowActivityProgress, implements IActivityReporter; the panel is hidden in every
            // case.
            IActivityReporter ar = DownloadProgressPanel.DataContext as IActivityReporter;
            if (ar != null)
                ar.CancelAction();
            DownloadProgressPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Any object can serve as the context; only an IActivityReporter can later be cancelled
        /// from the panel.
        /// </summary>
        public void ShowActivityProgress(Object context)
        {
            DownloadProgressPanel.Visibility = System.Windows.Visibility.Visible;
            DownloadProgressPanel.DataContext = context;
        }

        public void HideActivityProgress()
        {
            DownloadProgressPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region feedback and about dialogs
        public void ShowAbout()
        {
            AboutBoxDisplay.Visibility = Visibility.Visible;
        }

        private void AboutBox_VisitSiteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.photoeditor.example");
            }
            catch { }
        }

        private void AboutBox_OkBtn_Click(object sender, RoutedEventArgs e)
        {
            AboutBoxDisplay.Visibility = Visibility.Hidden;
            // OK closes the feedback form as well, so it is not left open behind the closed about
            // box.
            this.FeedbackForm.Visibility = Visibility.Hidden;
        }

        private void AboutBoxFeedbackBtn__Click(object sender, RoutedEventArgs e)
        {
            // Toggles the feedback form: anything but Visible becomes Visible, and Visible becomes
            // Collapsed.
            FeedbackForm.Visibility = (FeedbackForm.Visibility != Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }




        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.FeedbackForm.Visibility = Visibility.Hidden;
        }

        private void FeedbackCtrl_FinishedFeedback(object sender, EventArgs e)
        {
            FeedbackForm.Visibility = Visibility.Hidden;
        }

        private void DoPanelMoveDrag(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button is not down, so a press with another
                // button is ignored here.
                this.DragMove();
            }
            catch { }
        }

        #endregion

        #region IWelnoTixHost Members

        /// <summary>
        /// Runs the unsaved-photo check and returns the picked photo without loading it into the
        /// editor; null when the user cancels the prompt or picks nothing.
        /// </summary>
        public IPhoto OpenPhoto(string initService)
        {
            if (!CheckCurrentPhoto()) return null;
            return FileBrowserCtrl.OpenPhoto(initService);
        }

        public IPhoto SavePhotoAs(string initService, IPhoto photo)
        {
            // initService is not passed on; the browser gets an empty service string and the
            // engine's current WorkingCopy bitmap, whichever photo is given.
            return FileBrowserCtrl.SavePhotoAs("", photo, EditEngine.WorkingCopy.BmpSource);
        }

        public void SavePhoto(IPhoto photo)
        {
            FileBrowserCtrl.SavePhoto(photo);
        }

        public IPhoto OpenPhotoFromPixURI(string pixUri)
        {
            return FileBrowserCtrl.OpenPhotoFromURI(pixUri);
        }

        private void OnFBLoggedIn(String fbUser)
        {
            // Invoke is synchronous, so the thread raising the login event waits until
            // CheckLinkFB, including any message panel it shows, has finished on the UI thread.
            this.Dispatcher.Invoke(new Action(CheckLinkFB), null);
        }

        private void CheckLinkFB()
        {
            WelnoTixConfig pbc = WelnoTixConfig.Instance;
            // Prompts only while prompting is still enabled, no FB user is linked yet and a
            // premium user is known.
            if (pbc.PromptLinkFBLogin && String.IsNullOrEmpty(pbc.PremiumFBUser) && !String.IsNullOrEmpty(pbc.PremiumUser))
            {
                Boolean? result = ShowMessage("Link your Facebook account", "Would you like to link your Facebook account so that you can log in to Amazifier using your Facebook login?", "Yes", "Not right now", "No, Dont ask again");
                // The third button, or a busy panel, turns the prompt off for good; the second
                // button does nothing, so the question can come up again at the next login.
                if (result == null)
                {
                    pbc.PromptLinkFBLogin = false;
                    return;
                }
                if (result == true)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(LinkFBUser));
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread: posts an empty body with both identities in headers, and
        /// an empty or missing ERR_CODE response header counts as success, after which the returned
        /// user names are written into the config. Any exception is logged and nothing else
        /// changes.
        /// </summary>
        private void LinkFBUser(object state)
        {
            try
            {
                String url = "http://dyn.photoservice.example/appscripts/linkfbuser.aspx";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";

                req.ContentLength = 0;
                req.Headers.Add("FB_USER", FileBrowserCtrl.FBUser);
                req.Headers.Add("USER_ID", WelnoTixConfig.Instance.PremiumUser);

                WebResponse wresp = req.GetResponse();
                String errcode = wresp.Headers["ERR_CODE"];
                if (String.IsNullOrEmpty(errcode))
                {
                    WelnoTixConfig.Instance.PremiumUser = wresp.Headers["PREMIUM_USER"];
                    WelnoTixConfig.Instance.PremiumFBUser = wresp.Headers["FB_USER"];
                }
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread from window_Loaded. Without an FB user it sends the user id
        /// header with the stored password bytes as the body; with one it sends only the FB user
        /// header and an empty body.
        /// </summary>
        private void LoginToPremium(Object state)
        {
            try
            {
                String url = "http://dyn.photoservice.example/appscripts/login.aspx";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";

                req.ContentLength = 0;
                String userID = WelnoTixConfig.Instance.AutoLoginUser;
                String fbuser = WelnoTixConfig.Instance.AutoLoginFBUser;
                Byte[] bb = WelnoTixConfig.Instance.AutoLoginPwd;
                if (String.IsNullOrEmpty(fbuser))
                {
                    req.Headers.Add("USER_ID", userID);
                    // ContentLength must be set to the body's byte count before GetRequestStream,
                    // since it is sent with the request headers.
                    req.ContentLength = bb.Length;
                    Stream rs = req.GetRequestStream();
                    rs.Write(bb, 0, bb.Length);
                    rs.Close();
                }
                else
                {
                    req.Headers.Add("FB_USER", fbuser);
                }

                WebResponse wresp = req.GetResponse();
                String errcode = wresp.Headers["ERR_CODE"];
                // An empty or missing ERR_CODE response header counts as success; any other value
                // leaves the config untouched.
                if (String.IsNullOrEmpty(errcode))
                {
                    WelnoTixConfig.Instance.PremiumSessionID = wresp.Headers["SESSION_ID"];
                    int daysrem = 0;
                    // TryParse leaves 0 when the header is missing or not a number, so a DAYS_REM
                    // of 12 stores 12 and a missing header stores 0.
                    Int32.TryParse(wresp.Headers["DAYS_REM"], out daysrem);
                    WelnoTixConfig.Instance.PremiumDaysRemaining = daysrem;
                    WelnoTixConfig.Instance.PremiumUser = wresp.Headers["PREMIUM_USER"];
                    WelnoTixConfig.Instance.PremiumFBUser = wresp.Headers["FB_USER"];
                }

            }
            catch (Exception ex)
            {
                // Network or protocol failures end up in the config's error log, and the premium
                // fields keep their earlier values.
                WelnoTixConfig.Instance.LogError(ex);
            }
        }


        #endregion

        Boolean CloseWindow()
        {
            // The editor gets a veto over closing; a missing editor does not block the close.
            if (PhotoEditor != null && !PhotoEditor.CloseWindow())
                return false;
            return true;
        }

        private void AmazifierWindowHost_Closing(object sender, CancelEventArgs e)
        {
            // A veto from the editor cancels the close, and the window stays open.
            if (!CloseWindow())
            {
                if (e != null)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Acts only on drops whose source is the editor or the welcome control. The first file
        /// with a supported extension is used, compared case-insensitively, so dropping a.txt,
        /// B.PNG and c.jpg opens B.PNG.
        /// </summary>
        private void AmazifierWindowHost_Drop(object sender, DragEventArgs e)
        {
            PhotoEditorCtrl ctrlPEC = null;

            if (e.Source is PhotoEditorCtrl)
                ctrlPEC = e.Source as PhotoEditorCtrl;
            else if (!(e.Source is WelcomeCtrl))
                return;

            // With autoConvert set to true, data that holds no file list comes back as null, and
            // the drop is ignored.
            String[] files = e.Data.GetData(DataFormats.FileDrop, true) as String[];
            String path = "";
            if (files != null)
            {
                foreach (String file in files)
                {
                    String ext = Path.GetExtension(file).ToLower();
                    if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".tif" || ext == ".tiff")
                    {
                        path = file;
                        break;
                    }
                }
            }
            if (!String.IsNullOrEmpty(path))
            {
                if (ctrlPEC != null)
                {
                    // With the pointer over the zoom element the image is added to the current
                    // photo as a dropped canvas; elsewhere on the editor it replaces the photo
                    // after the unsaved-photo check.
                    if (ctrlPEC.ZoomElement.IsMouseOver)
                        ctrlPEC.CreateDroppedImageCanvas(path, null);
                    else
                    {
                        if (!CheckCurrentPhoto()) return;
                        LoadPhoto(FileBrowserCtrl.OpenPhotoFromLocalPath(path), null);
                    }
                }
                else
                {
                    // A drop on the welcome control loads the file directly, since no photo is
                    // open there.
                    LoadPhoto(FileBrowserCtrl.OpenPhotoFromLocalPath(path), null);
                }
            }
        }

        /// <summary>
        /// Accepts the drag as a copy when at least one file has a supported extension, using the
        /// same test as the drop handler; marking it handled keeps this effect from being
        /// overridden.
        /// </summary>
        private void AmazifierWindowHost_DragEnter(object sender, DragEventArgs e)
        {
            String[] files = e.Data.GetData(DataFormats.FileDrop, true) as String[];
            Boolean isOkay = false;
            if (files != null)
            {
                foreach (String file in files)
                {
                    String ext = Path.GetExtension(file).ToLower();
                    if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".tif" || ext == ".tiff")
                    {
                        isOkay = true;
                        break;
                    }
                }
            }
            if (isOkay)
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }
    }
}
