/*
 * Computes per-channel histograms from a 32-bit pixel buffer and draws them as four WPF path
 * geometries inside a draggable, closable panel. GenerateHistogram resets the shared count arrays
 * and peaks with Clear, then tallies blue, green, red and a weighted composite for each pixel. It
 * then calls GenerateGraph, which finds one common peak and builds path markup for pathRed,
 * pathGreen, pathBlue and pathComposite. Toggle buttons show or hide each path. Mouse down, move
 * and up handlers drag the panel inside a Canvas or Grid parent while keeping an 8 pixel border,
 * and mouse enter and leave call AutoAlphaTo with different values.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text;
using WelnoTix.Imaging;
using Artefact.Animation;
using System.Windows.Threading;

namespace WelnoTix.UIControls
{
    public partial class HistogramCtrl : UserControl
    {
        /// <summary>
        /// Per-channel peak counts over bins 3 to 252. GenerateGraph only ever raises them, so
        /// Clear must zero them before each new image.
        /// </summary>
        int maxR;
        int maxG;
        int maxB;
        int maxC;

        Grid m_ParentGrid;
        bool b_canMove; // Specifies whether the move is in progress or not.
        private Thickness PreviousMargine; // Used for calculating the relative margine
        /// <summary>
        /// In a Canvas parent this is advanced on every move, so offsets are per event; in a Grid
        /// parent it stays at the press point, so offsets are totals since the press.
        /// </summary>
        private Point MoveBeginPos; // Used for calculating the relative margine
        private Point NewPos; // Used for calculating the relative margine

        /// <summary>
        /// OnFileNameChanged forwards changes of this registered value to the FileName CLR
        /// property, whose getter reads s_FileName rather than this dependency property.
        /// </summary>
        private static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName",
                                        typeof(string), typeof(HistogramCtrl),
            new PropertyMetadata(new PropertyChangedCallback(OnFileNameChanged)));

        /// <summary>
        /// Contructor - Instantiate class 
        /// </summary>
        public HistogramCtrl()
        {
            InitializeComponent();
        }

        public string FileName
        {
            get { return s_FileName; }
            // Rejects any path for which File.Exists is false, including null or empty strings,
            // and leaves s_FileName unchanged in that case.
            set
            {
                if (!File.Exists(value))
                {
                    throw new ArgumentException("File path invalid");
                }
                else
                {
                    s_FileName = value;
                }
            }
        }

        /// <summary>
        /// Handles changes of the FileName dependency property.
        /// </summary>
        /// <param name="d">
        /// DependencyObject 
        /// </param>
        /// <param name="e">
        /// Argument for the event 
        /// </param>
        private static void OnFileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HistogramCtrl myhistogramctrl = d as HistogramCtrl;
            // The new value goes through the validating setter, so a path to a missing file makes
            // the property change throw ArgumentException.
            myhistogramctrl.FileName = (string)e.NewValue;
        }

        string s_FileName = "";
        /// <summary>
        /// Each array holds one count per channel value 0 to 255. GenerateHistogram fills them and
        /// GenerateGraph plots them.
        /// </summary>
        int[] ai_RedHistogram = new int[256];
        int[] ai_BlueHistogram = new int[256];
        int[] ai_GreenHistogram = new int[256];
        int[] ai_CompositeHistogram = new int[256];

        /// <summary>
        /// reset the variables.
        /// </summary>
        private void Clear()
        {
            // Zeroing is required because GenerateHistogram only increments counts; without it, a
            // second image would add to the first image's totals.
            for (int index = 0; index < ai_RedHistogram.Length; index++)
            {
                ai_RedHistogram[index] = 0;
            }
            for (int index = 0; index < ai_BlueHistogram.Length; index++)
            {
                ai_BlueHistogram[index] = 0;
            }
            for (int index = 0; index < ai_GreenHistogram.Length; index++)
            {
                ai_GreenHistogram[index] = 0;
            }
            for (int index = 0; index < ai_CompositeHistogram.Length; index++)
            {
                ai_CompositeHistogram[index] = 0;
            }
            maxR = 0;
            maxC = 0;
            maxB = 0;
            maxG = 0;
        }

        /// <summary>
        /// Counts the channel values of the image and displays the graph.
        /// </summary>
        public unsafe void GenerateHistogram(PixBitmap bmpimg)
        {
            // Counts are reset before the null check, so a null bitmap produces flat, all-zero
            // graphs.
            Clear();
            try
            {
                if (bmpimg != null)
                {
                    // The buffer is read as 4 bytes per pixel in blue, green, red order, and the
                    // fourth byte is skipped.
                    byte* p = (byte*)(void*)bmpimg.Buffer;
                    // The count is pixels, not bytes, so the loop walks height times width
                    // consecutive 4-byte pixels.
                    int byteMaxCount = bmpimg.PixelHeight * bmpimg.PixelWidth;
                    for (int index = 0; index < byteMaxCount; index++)
                    {
                        ai_BlueHistogram[(int)*p]++;
                        ai_GreenHistogram[(int)*(p + 1)]++;
                        ai_RedHistogram[(int)*(p + 2)]++;
                        // The three weights sum to 65536, so the shift by 16 yields a weighted
                        // average in 0 to 255 that fits a byte. For example, pure red 255 gives
                        // 19595*255 = 4996725, and 4996725 >> 16 = 76; white gives 65536*255 >> 16
                        // = 255.
                        byte compositePixel = (byte)((7471 * *p + 38470 * *(p + 1) + 19595 * *(p + 2)) >> 16);
                        ai_CompositeHistogram[compositePixel]++;
                        p += 4;
                    }
                }
            }
            catch 
            {
            }
            // Any exception during counting is swallowed above, and the graph is still built from
            // whatever counts were reached.
            GenerateGraph();
        }

        /// <summary>
        /// When checked, the button shows the red path and turns its label white; when unchecked,
        /// it hides the path and restores red lettering. The green, blue and composite handlers
        /// below follow the same pattern with their own colours.
        /// </summary>
        private void RedHistBtn_Click(object sender, RoutedEventArgs e)
        {
            if (RedHistBtn.IsChecked == true)
            {
                pathRed.Visibility = Visibility.Visible;
                RedHistBtn.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                pathRed.Visibility = Visibility.Collapsed;
                RedHistBtn.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        private void GreenHistBtn_Click(object sender, RoutedEventArgs e)
        {
            if (GreenHistBtn.IsChecked == true)
            {
                pathGreen.Visibility = Visibility.Visible;
                GreenHistBtn.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                pathGreen.Visibility = Visibility.Collapsed;
                GreenHistBtn.Foreground = new SolidColorBrush(Colors.Green);
            }
        }

        private void BlueHistBtn_Click(object sender, RoutedEventArgs e)
        {
            if (BlueHistBtn.IsChecked == true)
            {
                pathBlue.Visibility = Visibility.Visible;
                BlueHistBtn.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                pathBlue.Visibility = Visibility.Collapsed;
                BlueHistBtn.Foreground = new SolidColorBrush(Colors.Blue);
            }
        }

        private void CompositeHistBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CompositeHistBtn.IsChecked == true)
            {
                pathComposite.Visibility = Visibility.Visible;
                CompositeHistBtn.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                pathComposite.Visibility = Visibility.Collapsed;
                CompositeHistBtn.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// This function builds the graph paths from the histogram arrays.
        /// </summary>
        private void GenerateGraph()
        {
            // Builds one path markup string per channel and parses each into a Geometry for its
            // path.
            StringBuilder strsbredgraph = new StringBuilder();
            StringBuilder strsbgreendgraph = new StringBuilder();
            StringBuilder strsbfbluegraph = new StringBuilder();
            StringBuilder strsbcompositegraph = new StringBuilder();

            //computing To Maximum Pixel Values
            for (int index = 3; index < 253; index++)
            {
                // Only bins 3 through 252 count toward the peak, so large counts in the three
                // darkest and three brightest bins do not set the scale and can rise above it.
                if (maxR < ai_RedHistogram[index])
                {
                    maxR = ai_RedHistogram[index];
                }
                if (maxG < ai_GreenHistogram[index])
                {
                    maxG = ai_GreenHistogram[index];
                }
                if (maxB < ai_BlueHistogram[index])
                {
                    maxB = ai_BlueHistogram[index];
                }
                if (maxC < ai_CompositeHistogram[index])
                {
                    maxC = ai_CompositeHistogram[index];
                }
            }
            // Calculating Maximum Value Variable "n"//
            int n = maxR;
            // n is the largest peak across all four channels, so every path shares one vertical
            // scale.
            if (n < maxG)
            {
                n = maxG;
            }
            if (n < maxB)
            {
                n = maxB;
            }
            if (n < maxC)
            {
                n = maxC;
            }
            //Appending Plotting points to SB

            strsbredgraph.Append("M0,0 L0,-" + n + " 0,0 1,-" + ai_RedHistogram[0]);
            // Each string starts with a vertical stroke from 0 to -n and back, which gives every
            // geometry the same height n. Y is negated because WPF's y axis grows downward. Bin 0
            // is then plotted at x=1; for example, 12 pixels with value 0 give "1,-12".
            strsbgreendgraph.Append("M0,0 L0,-" + n + " 0,0 1,-" + ai_GreenHistogram[0]);
            strsbfbluegraph.Append("M0,0 L0,-" + n + " 0,0 1,-" + ai_BlueHistogram[0]);
            strsbcompositegraph.Append("M0,0 L0,-" + n + " 0,0 1,-" + ai_CompositeHistogram[0]);
            for (int index = 1; index < 256; index++)
            {
                // Bins 1 to 255 are plotted at x equal to their index, so x=1 carries both bin 0
                // and bin 1.
                strsbredgraph.Append(" " + index + ",-" + ai_RedHistogram[index]);
                strsbgreendgraph.Append(" " + index + ",-" + ai_GreenHistogram[index]);
                strsbfbluegraph.Append(" " + index + ",-" + ai_BlueHistogram[index]);
                strsbcompositegraph.Append(" " + index + ",-" + ai_CompositeHistogram[index]);
            }
            // The closing point brings the outline back to y=0 at x=257.
            strsbredgraph.Append(" 257,0");
            strsbgreendgraph.Append(" 257,0");
            strsbfbluegraph.Append(" 257,0");
            strsbcompositegraph.Append(" 257,0");

            //Parsing The Selected Geometry
            Geometry redgraph = Geometry.Parse(strsbredgraph.ToString());
            Geometry greengraph = Geometry.Parse(strsbgreendgraph.ToString());
            Geometry blluegraph = Geometry.Parse(strsbfbluegraph.ToString());
            Geometry compositegraph = Geometry.Parse(strsbcompositegraph.ToString());

            //Setting the data path
            pathRed.Data = redgraph;
            pathGreen.Data = greengraph;
            pathBlue.Data = blluegraph;
            pathComposite.Data = compositegraph;
        }


        #region Using Drag Movement
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing keeps MouseMove and MouseUp arriving at this control even when the pointer
            // leaves it during a fast drag.
            UserControl.CaptureMouse(); // Capture the mouse
            b_canMove = true; // Let the grid to move
            PreviousMargine = UserControl.Margin; // Save the current margine to calculate a relative margine
            // The start point is taken relative to this.Parent, the same element MouseMove uses,
            // so the offset is consistent.
            MoveBeginPos = e.GetPosition(this.Parent as UIElement); // Save the mouse begining coordinates
        }
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (b_canMove)
            {
                // Get new position - Relative from the parent
                NewPos = e.GetPosition(this.Parent as UIElement);
                // x and y are the pointer offsets from MoveBeginPos, measured in the parent's
                // coordinates.
                double x = NewPos.X - MoveBeginPos.X;
                double y = NewPos.Y - MoveBeginPos.Y;

                // Move - with respect to the parent margins. 8px on each side.
                if (this.Parent is Canvas)
                {
                    // Adds the per-event offset to the current position and never lets top or left
                    // drop below 8. For example, a top of 10 with y=-5 gives 8.
                    Canvas.SetTop(this, Math.Max(8, Canvas.GetTop(this) + y));
                    Canvas.SetLeft(this, Math.Max(8, Canvas.GetLeft(this) + x));
                    // Resetting the start point makes the next offset a delta from this event
                    // rather than from the press.
                    MoveBeginPos = NewPos;
                }
                else if (this.Parent is Grid)
                {
                    Grid parentGrid = this.Parent as Grid;

                    int col = Grid.GetColumn(this);
                    int colspan = Grid.GetColumnSpan(this);

                    int r = Grid.GetRow(this);
                    int rowspan = Grid.GetRowSpan(this);

                    double width = 0;
                    // Sums the actual widths of the columns the control spans. If the grid defines
                    // fewer columns than the span reaches, width stays 0; rows are handled the
                    // same way below.
                    if (parentGrid.ColumnDefinitions.Count >= col + colspan)
                    {
                        for (int c = col; c < col + colspan; c++)
                        {
                            width = width + parentGrid.ColumnDefinitions[c].ActualWidth;
                        }
                    }

                    double height = 0;
                    if (parentGrid.RowDefinitions.Count >= r + rowspan)
                    {
                        for (int rw = r; rw < r + rowspan; rw++)
                        {
                            height = height + parentGrid.RowDefinitions[rw].ActualHeight;
                        }
                    }

                    // Adds the total offset since the press to the margin saved on press, then
                    // clamps it between 8 and the span size less the control size less 8. For
                    // example, span width 400, control width 200, saved left 50 and x=300 give
                    // Min(192, 350) = 192. With a width of 0 the upper bound is negative, so the
                    // margin stays at 8.
                    this.Margin = new Thickness(
                        Math.Max(8, Math.Min(width - this.ActualWidth - 8, PreviousMargine.Left + x)),
                        Math.Max(8, Math.Min(height - this.ActualHeight - 8, PreviousMargine.Top + y)),
                        0, 0);
                }
            }
        }
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture returns mouse input to normal routing, and clearing the flag makes
            // later MouseMove events do nothing.
            UserControl.ReleaseMouseCapture(); // Release the mouse
            b_canMove = false; // Stop the move
        }
        #endregion Image Drag Code


        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // AutoAlphaTo is called with 0.9 when the pointer enters and with 0.5 when it leaves.
            this.AutoAlphaTo(0.9, 0.5, null, 0);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // The leave call is skipped once btnClose has collapsed the control.
            if (this.Visibility != System.Windows.Visibility.Collapsed)
                this.AutoAlphaTo(0.5, 0.5, null, 0);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing hides the panel and removes it from layout.
            this.Visibility = System.Windows.Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Stores the byte array passed to the constructor in ChangedPixels by reference, and the
    /// public setter lets it be replaced later.
    /// </summary>
    public class DrawingBoardStrokeAddedEventArgs : EventArgs
    {
        public DrawingBoardStrokeAddedEventArgs(byte[] changedPixels)
        {
            this.ChangedPixels = changedPixels;
        }

        public byte[] ChangedPixels { get; set; }
    }
}
