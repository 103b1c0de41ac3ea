/*
 * Runs the welcome screen inside a WPF window. It greets the current Windows user, fills eleven
 * feature tiles and seven demo photo tiles with data, and routes button, link and mouse events
 * onward. Opening photos, starting features, dialogs and window commands all go through Host,
 * which is looked up on each use from the parent Window, so Init and the handlers only work once
 * the control sits inside such a window. Init starts a background timer that polls every 100 ms
 * until the host's asset store holds at least seven demo photos, then binds them and stops.
 * Feature tiles grow on hover and open an embedded video browser that pauses the auto-scrolling
 * canvas until a close button resumes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

using Artefact.Animation;

using WelnoTix.Imaging;
using WelnoTix.UIControls;

using WelnoTix.Base;
using WelnoTix.AssetManager;

namespace Amazifier
{
	/// <summary>
	/// Interaction logic for WelcomeCtrl.xaml
	/// </summary>
    public partial class WelcomeCtrl : UserControl 
    {
        /// <summary>
        /// Created in Init, not in the constructor. AssignDemoPhotos stops it once binding
        /// succeeds, so until then it keeps ticking.
        /// </summary>
        DispatcherTimer m_Timer;
        /// <summary>
        /// Set once the seven demo tiles are bound, after which OnTimerTick does nothing.
        /// </summary>
        bool b_DemoPhotosAssigned;

        /// <summary>
        /// Not cached: each access finds the nearest ancestor Window and casts it. The result is
        /// null when there is no window yet or the window is not an IAmazifierHost, and the callers
        /// below use it without a null check.
        /// </summary>
        IAmazifierHost Host
        {
            get { return UIUtils.FindParentOfType<Window>(this) as IAmazifierHost; }
        }

        public WelcomeCtrl()
		{
			// Required to initialize variables
			InitializeComponent();
		}

        System.Windows.Media.MediaPlayer m_MediaPlayer = new System.Windows.Media.MediaPlayer();

        /// <summary>
        /// Call this only after the control is placed in a host window, because the last step
        /// reaches the auto-scroll manager through Host.
        /// </summary>
        public void Init(bool bAnimate)
        {
            // Environment.UserName is the login name of the account running the process, not a
            // display name.
            WelcomeUserNameTextBlock.Text = "Welcome, " + Environment.UserName;
            // Ticks every 100 ms at Background priority on this control's dispatcher. Ticks
            // therefore run on the UI thread behind higher-priority work, and the handler can set
            // tile DataContexts directly.
            m_Timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100), DispatcherPriority.Background, OnTimerTick, this.Dispatcher);
            m_Timer.Start();

            // the content of features panel auto scrolling
            f1.DataContext = new FeatureInfo("Framed Photos",
               "Choose from a selection of classic, modern or simply beautiful photo frames.",
               "pack://application:,,,/Images/Feature/Frames.jpg");
            
            // Each FeatureInfo takes a title, a description and a pack URI to an image built into
            // the application. FeatureHighlight_Click identifies a tile by reference, so f1 to f11
            // here pair with its video branches in the same order.
            f2.DataContext = new FeatureInfo("Add Stickers",
                "Show your feelings with stickers for the Occasion. There's tons to pick from...",
                "pack://application:,,,/Images/Feature/Stickers.jpg");

            f3.DataContext = new FeatureInfo("Digital Make-Over",
                "Make the wrinkles go away... Fix eye color, whiten teeth or even shed a few pounds.",
                "pack://application:,,,/Images/Feature/Makeover.jpg");

            f4.DataContext = new FeatureInfo("Photo Effects",
                "Turn out classic art with your photos using Photo Effects!",
                "pack://application:,,,/Images/Feature/Effects.jpg");

            f5.DataContext = new FeatureInfo("Print the Fun",
                "Print greeting cards and calendars at home with your photos!",
                "pack://application:,,,/Images/Feature/Printing.jpg");

            f6.DataContext = new FeatureInfo("Scribble",
                "Bubbles, gold dust, or tiny butterflies.. scribble on your photo with style. ",
                "pack://application:,,,/Images/Feature/Scribble.jpg");

            f7.DataContext = new FeatureInfo("Stamps and Seals",
                "Add standard seals or create your own stamp...",
                "pack://application:,,,/Images/Feature/Seals.jpg");

            f8.DataContext = new FeatureInfo("Crop, Rotate, Resize",
                "Rotate, Resize or Crop your photos with absolute ease.",
                "pack://application:,,,/Images/Feature/FamousMe.jpg");

            f9.DataContext = new FeatureInfo("Correct Exposure",
                "Fix incorrect exposure in a single click or fine-tune manually.",
                "pack://application:,,,/Images/Feature/exposure.jpg");

            f10.DataContext = new FeatureInfo("Email Photo Cards",
                "Create and send photo greetings to loved ones with no hassle at all.",
                "pack://application:,,,/Images/Feature/emailphoto.jpg");

            f11.DataContext = new FeatureInfo("Your Photos Anywhere",
                "Work with your favorite photos on Facebook, Flickr, Picasa...",
                "pack://application:,,,/Images/Feature/online.jpg");

            // FeatureHighlight_Click pauses this same DemoCanvas registration, and the two video
            // close buttons resume it.
            Host.AutoScrollMgr.RegisterForAutoScroll(DemoCanvas, 20, true, 2);
        }

        /// <summary>
        /// Binds the tiles only when at least seven demo photos exist. With fewer, it changes
        /// nothing and the timer retries on the next tick. Photos are assigned out of list order
        /// (dp1 gets index 3, dp5 gets index 0), and indexes above 6 are never shown.
        /// </summary>
        void AssignDemoPhotos()
        {
            if (Host.Assets.DemoPhotos.Count >= 7)
            {
                dp1.DataContext = Host.Assets.DemoPhotos[3];
                dp2.DataContext = Host.Assets.DemoPhotos[5];
                dp3.DataContext = Host.Assets.DemoPhotos[4];
                dp4.DataContext = Host.Assets.DemoPhotos[2];
                dp5.DataContext = Host.Assets.DemoPhotos[0];
                dp6.DataContext = Host.Assets.DemoPhotos[1];
                dp7.DataContext = Host.Assets.DemoPhotos[6];
                b_DemoPhotosAssigned = true;
                // Stopping here ends the polling; nothing in this control starts the timer again.
                this.m_Timer.Stop();
            }
        }

        void OnTimerTick(object sender, EventArgs e)
        {
            if (!b_DemoPhotosAssigned)
                AssignDemoPhotos();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            Key k = e.Key;
        }

        /// <summary>
        /// Process.Start hands the address to the shell's default handler. Any exception, such as
        /// no registered browser, is swallowed, so the click then does nothing.
        /// </summary>
        private void AppIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try {System.Diagnostics.Process.Start("http://www.photo-app.example"); }
            catch { }
        }

        /// <summary>
        /// The box is cleared before the keywords go to the host, so the text is gone whatever the
        /// search does. An empty string is passed on as is.
        /// </summary>
        private void BtnOnlinePhotoSearchGo_Click(object sender, RoutedEventArgs e)
        {
            string strKeywords = TextBoxOnlineSearch.Text;
            TextBoxOnlineSearch.Text = "";
            Host.PhotoWebSearch(strKeywords);
        }

        private void m_MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Brings the hovered border in front: every other Border child of DemoPicsCanvas drops to
        /// ZIndex 0 and this one rises to 1. It is then animated to 1.25 scale with duration
        /// argument 0.1.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe is Border)
            {
                foreach(FrameworkElement fCh in DemoPicsCanvas.Children)
                {
                    if (fCh is Border && fCh != fe)
                        fCh.SetValue(Canvas.ZIndexProperty, 0);
                }
                fe.SetValue(Canvas.ZIndexProperty, 1);
                fe.ScaleTo(1.25,1.25,0.1);
            }
        }

        /// <summary>
        /// A border shrinks back to 0.75 rather than 1, the same scale DemoPicsCanvas_MouseLeave
        /// applies.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe is Border)
            {
                fe.SetValue(Canvas.ZIndexProperty, 0);
                fe.ScaleTo(0.75, 0.75, 0.1);
            }
        }

        /// <summary>
        /// Resets every Border child at once when the pointer leaves the whole canvas. Here the
        /// 0.75 scale is applied directly around the centre point (0.5, 0.5), not animated.
        /// </summary>
        private void DemoPicsCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            foreach (FrameworkElement fCh in DemoPicsCanvas.Children)
            {
                if (fCh is Border)
                {
                    fCh.SetValue(Canvas.ZIndexProperty, 0);
                    fCh.SetScaleTransform(0.75, 0.75, 0.5, 0.5, false);
                }
            }
        }

        /// <summary>
        /// The border's DataContext is the DemoPhoto bound in AssignDemoPhotos; a border clicked
        /// before binding holds none and is ignored. A null PhotoPath means the photo is not local
        /// yet. In that case the handler subscribes to ActionComplete, starts the download and
        /// shows progress, and editing continues in InvokeDownloadComplete. Otherwise the local
        /// file is opened and edited at once.
        /// </summary>
        private void DemoPhotoBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border bMain = sender as Border;

            DemoPhoto dp = bMain.DataContext as DemoPhoto;

            if (dp == null)
                return;
            
            if (dp.PhotoPath == null)
            {
                dp.ActionComplete += new Action<IActivityReporter>(DemoPhotoDownloadComplete);
                dp.DownloadAsset(false);
                (Host as WindowHost).ShowActivityProgress(dp);
            }
            else
            {
                var p = Host.FileBrowser.OpenPhotoFromLocalPath(dp.PhotoPath);
                Host.EditPhoto(p);
            }
        }

        /// <summary>
        /// The synchronous Dispatcher.Invoke runs InvokeDownloadComplete on this control's UI
        /// thread, whatever thread raised ActionComplete, and the raising thread waits until it
        /// returns.
        /// </summary>
        private void DemoPhotoDownloadComplete(IActivityReporter sender)
        {
            Dispatcher.Invoke(new Action<IActivityReporter>(InvokeDownloadComplete), sender);
        }

        /// <summary>
        /// Progress is hidden first, whether or not the download produced a file. Only a non-null
        /// PhotoPath leads on to opening and editing.
        /// </summary>
        private void InvokeDownloadComplete(IActivityReporter sender)
        {
            DemoPhoto dp = sender as DemoPhoto;
            (Host as WindowHost).HideActivityProgress();
            if (dp.PhotoPath != null)
            {
                var p = Host.FileBrowser.OpenPhotoFromLocalPath(dp.PhotoPath);
                Host.EditPhoto(p);
            }
        }

        /// <summary>
        /// The panel opens when the pointer enters the button, but it hides again only when the
        /// pointer leaves the panel itself.
        /// </summary>
        private void BtnRecentFiles_MouseEnter(object sender, MouseEventArgs e)
        {
            RecentFilePanel.AutoAlphaCollapsedTo(1, 0);
        }

        private void RecentFilePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            RecentFilePanel.AutoAlphaCollapsedTo(0, 0);
        }

        /// <summary>
        /// Opens the selected recent file by its stored path. A non-null photo is edited only if
        /// its local copy still exists; a missing copy is skipped without a message. A null result
        /// is treated as a moved or deleted file, and answering Yes removes the entry from the
        /// engine's recent list.
        /// </summary>
        private void lbRecentFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbRecentFiles.SelectedItem is RecentFile)
            {
                RecentFile rf = this.lbRecentFiles.SelectedItem as RecentFile;

                var p = Host.FileBrowser.OpenPhotoFromURI(rf.FullPath);
                if (p != null)
                {
                    if (File.Exists(p.LocalCopyFullPath))
                        Host.EditPhoto(p);
                }
                else
                {
                    var confRslt = Host.ShowMessage(null, "The specified file has been moved or deleted. Would you like to remove it from this list?", "Yes", "No", null);
                    if (confRslt.Value)
                        Host.EditEngine.RemoveRecentFile(rf.FullPath);
                }
            }
        }

        /// <summary>
        /// Feature names are plain strings the host must recognise; all three buttons pass null as
        /// the second argument.
        /// </summary>
        private void CollagesButton_Click(object sender, RoutedEventArgs e)
        {
            Host.BeginFeature("Collage", null);
        }

        private void _3DishPanel_Click(object sender, RoutedEventArgs e)
        {
            Host.BeginFeature("3Dish", null);
        }

        private void SlideshowPanel_Click(object sender, RoutedEventArgs e)
        {
            Host.BeginFeature("Slideshow", null);
        }
        #region Helper Button Commands
        /// <summary>
        /// DragMove throws when the left mouse button is not down at the time of the call, and the
        /// empty catch drops that exception.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Host as Window).DragMove();
            }
            catch
            {

            }
        }

        private void CLoseBtn_Click(object sender, RoutedEventArgs e)
        {
            (Host as Window).Close();
        }

        private void MinimizeBtn_Click(object sender, RoutedEventArgs e)
        {
            (Host as Window).WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Reuses the host window's own maximize handler with null sender and arguments, so that
        /// handler must not depend on either.
        /// </summary>
        private void WndMaximizeBtn_Click(object sender, RoutedEventArgs e)
        {
            (Host as WindowHost).WndMaximizeBtn_Click(null, null);
        }
        #endregion

        /// <summary>
        /// The sender is assumed to be a Button. Hover scales it to 1.2, and Feature_MouseLeave
        /// restores it to 1.
        /// </summary>
        private void Feature_MouseEnter(object sender, MouseEventArgs e)
        {
            Button fe = sender as Button;

            fe.ScaleTo(1.2, 1.2, 0.1);
        }

        private void Feature_MouseLeave(object sender, MouseEventArgs e)
        {
            Button fe = sender as Button;

            fe.ScaleTo(1, 1, 0.1);
        }

        /// <summary>
        /// Compares the sender by reference with f1 to f11 to pick a video page. A sender matching
        /// no tile leaves the address null, and nothing happens. If Navigate throws, the grid stays
        /// visible but the scroll is not paused, because the pause follows it inside the same try.
        /// </summary>
        private void FeatureHighlight_Click(object sender, RoutedEventArgs e)
        {
            string vidAddress = null;
            if (sender == f1) vidAddress = "http://www.photo-app.example/app_res/videos/feature1.html";
            else if (sender == f2) vidAddress = "http://www.photo-app.example/app_res/videos/feature2.html";
            else if (sender == f3) vidAddress = "http://www.photo-app.example/app_res/videos/feature3.html";
            else if (sender == f4) vidAddress = "http://www.photo-app.example/app_res/videos/feature4.html";
            else if (sender == f5) vidAddress = "http://www.photo-app.example/app_res/videos/feature5.html";
            else if (sender == f6) vidAddress = "http://www.photo-app.example/app_res/videos/feature6.html";
            else if (sender == f7) vidAddress = "http://www.photo-app.example/app_res/videos/feature7.html";
            else if (sender == f8) vidAddress = "http://www.photo-app.example/app_res/videos/feature8.html";
            else if (sender == f9) vidAddress = "http://www.photo-app.example/app_res/videos/feature9.html";
            else if (sender == f10) vidAddress = "http://www.photo-app.example/app_res/videos/feature10.html";
            else if (sender == f11) vidAddress = "http://www.photo-app.example/app_res/videos/feature11.html";
            if (vidAddress != null && vidAddress != "")
            {
                VideoPlayerGrid.Visibility = Visibility.Visible;

                try
                {
                    VideoPresenter.Navigate(new Uri(vidAddress));

                    Host.AutoScrollMgr.PauseDisplayScroll(DemoCanvas);
                }
                catch { }
            }
        }
        #region Feature Commands
        /// <summary>
        /// Each source button passes a lower-case key string to OpenPhoto, and the key must match
        /// one the host handles.
        /// </summary>
        private void MyComputer_Click(object sender, RoutedEventArgs e)
        {
            Host.OpenPhoto("mycomputer", null);
        }

        private void Facebook_Click(object sender, RoutedEventArgs e)
        {
            Host.OpenPhoto("facebook", null);
        }

        private void Flickr_Click(object sender, RoutedEventArgs e)
        {
            Host.OpenPhoto("flickr", null);
        }

        private void Picasa_Click(object sender, RoutedEventArgs e)
        {
            Host.OpenPhoto("picasa", null);
        }

        #endregion

        private void linkWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.photo-app.example");
            }
            catch { }
        }

        private void linkUpgrade_Click(object sender, RoutedEventArgs e)
        {
            Host.ShowUpgradeDialog(true);
        }

        private void linkFeedback_Click(object sender, RoutedEventArgs e)
        {
            Host.ShowAbout();
        }

        private void linkAbout_Click(object sender, RoutedEventArgs e)
        {
            Host.ShowAbout();
        }

        private void linkPrivPol_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.photo-app.example/legal.aspx#PrivPol");
            }
            catch { }
        }


        /// <summary>
        /// Cancels any navigation whose host name does not contain the site's domain, which keeps
        /// the embedded browser on the video pages. A null Uri is let through unchecked.
        /// </summary>
        private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e.Uri != null && !e.Uri.Host.ToLowerInvariant().Contains("photo-app.example"))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Clears the browser page and resumes the scroll paused in FeatureHighlight_Click. The
        /// grid is collapsed outside the try, so it closes even if either call throws.
        /// </summary>
        private void btnCancelVideo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoPresenter.Navigate("about:blank");
                Host.AutoScrollMgr.ResumeDisplayScroll(DemoCanvas);
            }
            catch { }
            VideoPlayerGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Same teardown as btnCancelVideo_Click, then asks the host to open a photo with no source
        /// named.
        /// </summary>
        private void btnOpenFileAfterVideo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                VideoPresenter.Navigate("about:blank");
                Host.AutoScrollMgr.ResumeDisplayScroll(DemoCanvas);
            }
            catch { }

            VideoPlayerGrid.Visibility = Visibility.Collapsed;

            Host.OpenPhoto(null, null);
        }

        private void btnLikeUs_Click(object sender, RoutedEventArgs e)
        {
            try
            { System.Diagnostics.Process.Start("https://www.facebook.com/examplephotoapp"); }
            catch { }
        }

        /// <summary>
        /// Escapes the application page address and appends it as the u query value of the share
        /// link.
        /// </summary>
        private void btnFBShare_Click(object sender, RoutedEventArgs e)
        {
            string shareAddress = "http://www.facebook.com/sharer.php?u=" 
                + Uri.EscapeUriString("http://www.facebook.com/apps/application.php?id=YOUR_FACEBOOK_APP_ID");
            try
            { System.Diagnostics.Process.Start(shareAddress); }
            catch { }
        }

        private void btnGiveFeedback_Click(object sender, RoutedEventArgs e)
        {
        }

        private void FeedbackCtrl_FinishedFeedback(object sender, EventArgs e)
        {
        }

        private void btnHlpPnlOpenPhoto_Click(object sender, RoutedEventArgs e)
        {
            Host.OpenPhoto(null, null);
        }

        private void btnHelpGoFacebook_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.facebook.com/pages/ExamplePhotoApp/YOUR_FACEBOOK_PAGE_ID");
            }
            catch { }
        }

        private void btnHelpGoVidChannel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.youtube.com/examplephotoapp");
            }
            catch { }
        }

        private void btnHelpGoOnlineHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.photo-app.example/helpindex.aspx");
            }
            catch { }
        }

        private void btnWhatsUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.photo-app.example/happening.aspx");
            }
            catch { }
        }

        /// <summary>
        /// Return in the search box does the same as the Go button: read the text, clear the box,
        /// then search.
        /// </summary>
        private void TextBoxOnlineSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                string strKeywords = TextBoxOnlineSearch.Text;
                TextBoxOnlineSearch.Text = "";
                Host.PhotoWebSearch(strKeywords);
            }
        }
	}
}
