/*
 * Shows a collection of photos as file paths in a horizontal film strip that scrolls by itself,
 * and lets the user add, replace or remove photos through a file dialog. A 50 ms timer moves the
 * strip's inner ScrollViewer by a speed in pixels per tick. The mouse handlers set that speed:
 * stopped while the pointer rests over the strip, faster toward whichever edge it nears, and back
 * to a slow drift when it leaves. The edit methods change the Images collection and then rebuild
 * the strip, so strip items and collection entries share indexes, which the selection-based edits
 * rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using WelnoTix.Imaging;
using WelnoTix.Base;
using Microsoft.Win32;

namespace WelnoTix.UIControls
{
    /// <summary>
    /// <para>control to display a stack of photos</para>
    /// <para>it has a film strip that scrolls automatically and lets the user add or change photos.</para>
    /// </summary>
    public partial class PhotoListViewerCtrl : UserControl
    {
        string workingPath = WelnoTixConfig.Instance.BinariesFolder + "\\SlideShow";

        private const int norm_scroll = 1;
        /// <summary>
        /// Peak edge-hover speed in pixels per tick; TimerTick also uses three times this value,
        /// 90, to rewind.
        /// </summary>
        private const int fast_forward = 30;

        private List<string> m_arrImages;
        /// <summary>
        /// Last non-negative strip selection, shared by ChangePhotos and RemovePhoto; it stays -1
        /// until the user selects something.
        /// </summary>
        private int selectedIndex = -1;

        private OpenFileDialog m_OpenFileDlg = new OpenFileDialog();

        /// <summary>
        /// Images got from outside
        /// </summary>
        ObservableCollection<PhotoInfo> m_Images = new ObservableCollection<PhotoInfo>();

        private DispatcherTimer m_DTimer; // for doing smooth auto scroll!

        ScrollViewer m_FilmStripScroller;
        private int i_FilmStripScrollSpeed = 1;

        /// <summary>
        /// Images property set by the caller
        /// </summary>
        public ObservableCollection<PhotoInfo> Images { get { return m_Images; } set { m_Images = value; } }

        /// <summary>
        /// default construtor
        /// </summary>
        public PhotoListViewerCtrl()
        {
            this.InitializeComponent();

            //setup dispatch timer for doing animation
            m_DTimer = new DispatcherTimer(DispatcherPriority.Background);
            // At roughly 20 ticks a second, the normal speed of 1 drifts about 20 px per second.
            m_DTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            m_DTimer.Tick += new EventHandler(TimerTick);
            m_DTimer.Start();

            m_OpenFileDlg.Filter = "Image Files|*.jpg;*.png;*.bmp;*.jpeg;*.tif;*.tiff";
            m_OpenFileDlg.FilterIndex = 0;
            m_OpenFileDlg.Multiselect = false;
        }

        string s_CurrImagePath = "";
        private void FilmStrip_MouseLeave(object sender, MouseEventArgs e)
        {
            i_FilmStripScrollSpeed = norm_scroll;
        }

        private void FilmStrip_MouseEnter(object sender, MouseEventArgs e)
        {
            i_FilmStripScrollSpeed = 0;
        }

        private void FilmStrip_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(FilmStrip);

            double W = FilmStrip.ActualWidth, H = FilmStrip.ActualHeight;

            // A pointer in the bottom 22 px of the strip, or at or above its top, stops scrolling.
            if (pt.Y > H - 22 || pt.Y <= 0)
            {
                i_FilmStripScrollSpeed = 0;
                return;
            }
            if (pt.X >= 0 && pt.X <= W)
            {
                double fOffset = W - pt.X, fXOffset = pt.X;
                bool bRightSide = false;
                if (fOffset < pt.X)
                {
                    fXOffset = fOffset;
                    bRightSide = true;
                }

                // Example: width 500 gives a 100 px edge zone. At X=460 the right edge is 40 away,
                // so speed is (100-40)*30/100=18 px per tick. At X=10 it is (100-10)*-30/100=-27,
                // scrolling left. Outside both zones the speed is 0.
                double dSlideRegion = W * 0.2; //20% of slider's width
                if (dSlideRegion > fXOffset)
                {
                    i_FilmStripScrollSpeed = (int)((dSlideRegion - fXOffset) * (bRightSide ? fast_forward : -fast_forward) / dSlideRegion);
                    return;
                }
            }
            i_FilmStripScrollSpeed = 0;
        }

        private void TimerTick(Object sender, EventArgs e)
        {
            if (!FilmStrip.IsVisible) { return; }

            GetAutoScrollScrollers();
            if (m_FilmStripScroller != null && 0 != i_FilmStripScrollSpeed)
            {
                double scrollerOffset = m_FilmStripScroller.HorizontalOffset + i_FilmStripScrollSpeed;

                // Past the end while the pointer is away, the speed flips to -90 to rewind
                // quickly. Once the offset reaches 0 it returns to 1, giving a loop of slow
                // forward drift and fast rewind. While the pointer is over the strip, neither
                // switch happens.
                if (scrollerOffset > m_FilmStripScroller.ExtentWidth - m_FilmStripScroller.ViewportWidth && !FilmStrip.IsMouseOver)
                {
                    i_FilmStripScrollSpeed = -norm_scroll * 3 * fast_forward;
                }
                else if (scrollerOffset <= 0 && !FilmStrip.IsMouseOver)
                {
                    i_FilmStripScrollSpeed = norm_scroll;
                }
                m_FilmStripScroller.ScrollToHorizontalOffset(scrollerOffset);
            }
        }

        /// <summary>
        /// Gets the auto scrollviewers.
        /// </summary>
        private void GetAutoScrollScrollers()
        {
            if (m_FilmStripScroller == null)
            {
                // Retried each tick until the strip's template yields a ScrollViewer, then cached.
                m_FilmStripScroller = UIUtils.FindVisualChild<ScrollViewer>(FilmStrip);
            }
        }

        private void FilmStrip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (-1) leaves selectedIndex at its previous value.
            if (FilmStrip.SelectedIndex >= 0)
            {
                selectedIndex = FilmStrip.SelectedIndex;
            }
        }

        /// <summary>
        /// Shows the photos.
        /// </summary>
        private void ShowPhotos()
        {
            FilmStrip.Items.Clear();
            
            if(Images != null)
            {
                for (int i = 0; i < Images.Count; i++)
                {
                    // Items are the plain path strings, added in collection order so their indexes
                    // match m_Images.
                    FilmStrip.Items.Add(Images[i].LocalCopyPathPart);
                }
            }
        }

        public void AddPhoto()
        {
            m_OpenFileDlg.Title = "Add Photo";

            if (m_OpenFileDlg.ShowDialog().Value)
            {
                if (File.Exists(m_OpenFileDlg.FileName))
                {
                    string filename = Path.GetFileName(m_OpenFileDlg.FileName);
                    PhotoInfo pinfo = new PhotoInfo(filename, null);
                    pinfo.LocalCopyPathPart = m_OpenFileDlg.FileName;
                    m_Images.Add(pinfo);

                    ShowPhotos();
                }
            }
        }

        public void ChangePhotos()
        {
            int SelectedFileIndex = selectedIndex;
            m_OpenFileDlg.Title = "Select a Photo";

            if (SelectedFileIndex >= 0 && SelectedFileIndex < m_Images.Count)
            {
                if (m_OpenFileDlg.ShowDialog().Value)
                {
                    if (File.Exists(m_OpenFileDlg.FileName))
                    {
                        string filename = Path.GetFileName(m_OpenFileDlg.FileName);
                        // Removing and then inserting at the same index keeps the photo's place in
                        // the strip.
                        m_Images.RemoveAt(SelectedFileIndex);

                        PhotoInfo pinfo = new PhotoInfo(filename, null);
                        pinfo.LocalCopyPathPart = m_OpenFileDlg.FileName;

                        m_Images.Insert(SelectedFileIndex, pinfo);

                        ShowPhotos();
                    }
                }
            }
        }

        public void RemovePhoto()
        {
            // The last remaining photo can't be removed, and the index must be valid in both the
            // strip and the collection.
            if (m_Images.Count > 1 && selectedIndex >= 0 && selectedIndex < FilmStrip.Items.Count && selectedIndex < m_Images.Count)
            {
                string filename = Path.GetFileName(FilmStrip.Items[selectedIndex].ToString());
                // Removal happens only if the file exists at the shown path or, by file name
                // alone, in the SlideShow folder under the binaries folder.
                if (File.Exists(FilmStrip.Items[selectedIndex].ToString()) || File.Exists(Path.Combine(workingPath, filename)))
                {
                    m_Images.RemoveAt(selectedIndex);
                    ShowPhotos();
                }
            }
        }

        private void FilmStrip_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ChangePhotos();
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            ChangePhotos();
        }
    }
}
