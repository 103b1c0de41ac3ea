using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WelnoTix.AssetManager;
using AM = WelnoTix.AssetManager;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace Amazifier.Controls
{
    /// <summary>
    /// Gets advertising banners and displays them in a carousel-like fashion.
    /// </summary>
    public partial class AdDisplayCtrl : UserControl
    {
        /// <summary>
        /// Empty until AdGroupName is set, so no group matches and the timer shows nothing.
        /// </summary>
        private string s_GroupName = "";
        /// <summary>
        /// Index of the next ad to show. It wraps to 0 on the tick after it reaches the group's ad
        /// count.
        /// </summary>
        private int i_AdIndex;
        private AM.AdGroup m_AdGroup;
        private AM.Ad m_Ad;
        private DispatcherTimer m_Timer = new DispatcherTimer();

        public AdDisplayCtrl()
        {
            InitializeComponent();
            // The tick handler is attached before the interval is set, so the first tick already
            // uses DisplayDuration.
            m_Timer.Tick += new EventHandler(m_Timer_Tick);
            // by default, ads are shown for 1 minute
            this.DisplayDuration = 60;
            
            // But we do have to make sure the default is running
            m_Timer.IsEnabled = true;
        }


        void m_Timer_Tick(object sender, EventArgs e)
        {
            // A hidden control neither advances the rotation nor starts downloads.
            if (!this.IsVisible)
                return; 
            
            try
            {
                // A missing group or an empty one leaves the current ad on screen.
                if (m_AdGroup != null && m_AdGroup.Ads.Count > 0)
                {
                    //Next ad.
                    if (i_AdIndex >= m_AdGroup.Ads.Count )
                        i_AdIndex = 0;
                    // The post-increment moves rotation on even when this ad is null or still
                    // downloading.
                    var ad = m_AdGroup.Ads[i_AdIndex++];
                    if (ad != null)
                    {
                        m_Ad = ad;
                        if (File.Exists(ad.AssetFilePath))
                        {

                            //Show.
                            DisplayAd();
                        }
                        else
                        {
                            //Kick off a download if needed.
                            ad.ActionComplete += new Action<WelnoTix.Base.IActivityReporter>(a_ActionComplete);
                            // DisplayAd runs from a_ActionComplete once the download reports
                            // completion, not on this tick.
                            ad.DownloadAsset(false);
                        }
                    }
                }
            }
            catch { }
        }

        void a_ActionComplete(WelnoTix.Base.IActivityReporter obj)
        {
            // Unsubscribes so the same ad does not stack handlers over repeated download attempts.
            PixAsset a = obj as PixAsset;
            if (a != null)
                a.ActionComplete -= a_ActionComplete;
            // The completion may arrive off the UI thread, and the Image source must be set on the
            // dispatcher thread.
            this.Dispatcher.Invoke(new Action(DisplayAd));
        }

        void DisplayAd()
        {
            // Shows m_Ad at call time, which can be a later ad than the one whose download just
            // finished.
            if (m_Ad == null || string.IsNullOrEmpty(m_Ad.AssetFilePath))
                return;
            try
            {
                // A load failure, such as a partial file, is swallowed and the previous banner
                // stays.
                this.Container.Source =
                    new BitmapImage(new Uri(m_Ad.AssetFilePath));
            }
            catch { }
        }

        // We search out the ad group with the name provided.
        //=======
        public string AdGroupName
        {
            get { return this.s_GroupName; }
            // The group is looked up once, when the name is set. Groups added to the asset manager
            // later are not picked up.
            set {
                this.s_GroupName = value;
                // find the AdGroup with this AdGroupname.
                this.m_AdGroup = null;
                try
                {
                    foreach (var grp in WelnoTix.AssetManager.AssetManager.Instance.Ads)
                    {
                        // No break, so when names repeat the last matching group wins.
                        if (grp.Name == s_GroupName)
                            this.m_AdGroup = grp;
                    }
                }
                catch { }
            }
        }

        // This is in seconds.
        public int DisplayDuration
        {
            get { return (int)this.m_Timer.Interval.TotalSeconds; }
            set
            {
                // Whole seconds; 60 gives a one-minute rotation. The getter truncates fractional
                // intervals.
                if (this.m_Timer != null)
                    this.m_Timer.Interval = TimeSpan.FromSeconds(value);
            }
        }

        private void Container_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //WHen you click on this puppy, we want to go to the website.
            //m_Ad.ClickUrl is the internet address
            if (m_Ad != null && m_Ad.ClickUrl != null &&
                m_Ad.ClickUrl.ToLowerInvariant().StartsWith("http://"))
            {
                try
                {
                    // Open clickURL in browser.
                    Process.Start(m_Ad.ClickUrl);

                }
                catch { }
            }
        }
    }
}
