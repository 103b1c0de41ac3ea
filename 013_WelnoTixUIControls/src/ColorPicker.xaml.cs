/*
 * Lets the user choose a color by clicking or dragging on a gradient image, by moving channel
 * sliders in RGB or HSB mode, or by setting a brush property. Each of these paths ends in the
 * SelectedColor setter, which refreshes the preview rectangle, the brush property, the sliders and
 * the hex text. The setter also raises change notifications and ColorChanged, and writes the value
 * to a bound object property if Bind was called. The slider handlers read the preview fill as
 * their starting color, so rectColor.Fill must hold a SolidColorBrush. The b_isHSBMode flag
 * decides how SetColorValues fills the sliders and how each slider handler rebuilds the color.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using WelnoTix.Base;
using WelnoTix.Imaging;

namespace WelnoTix.UIControls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Wraps the event call in a catch-all, so an exception thrown by a subscriber never
        /// reaches the caller.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propName);
                try
                {
                    this.PropertyChanged(this, e);
                }
                catch { }
            }
        }

        /// <summary>
        /// IsMouseDown marks a drag on the gradient canvas; IsMoving is set by any canvas move and
        /// cleared on press; IsAllowAlpha mirrors the AllowAlpha dependency property for its
        /// getter.
        /// </summary>
        private bool IsMouseDown;
        private bool IsPickEnable;
        private bool IsMoving;
        private bool IsAllowAlpha;

        public event EventHandler ColorChanged;

        /// <summary>
        /// Backing value for SelectedColor; it starts transparent, so the first assignment of any
        /// other color passes the setter's change check.
        /// </summary>
        private Color selectedColor = Colors.Transparent;
        private Brush m_SelectodBrush = null;
        private String controlTitle = "Custom Color Picker";
        /// <summary>
        /// Target set by Bind: when both are set, each accepted SelectedColor change is written
        /// into this property of this object through reflection.
        /// </summary>
        private PropertyInfo m_BoundProperty = null;
        private Object m_BoundObject = null;

        /// <summary>
        /// The mode flag and two scratch color values shared by the slider handlers.
        /// </summary>
        bool b_isHSBMode = false;
        System.Windows.Media.Color col=new System.Windows.Media.Color();
        WelnoTix.Imaging.HSBColor hsbCol;

        public ColorPicker()
        {
            this.InitializeComponent();
            
        }

        #region Color Picking Methods

        /// <summary>
        /// Return the color at mouse move position
        /// </summary>
        /// <returns></returns>
        public Color ChangeWithMouse()
        {
            if (!this.IsMouseDirectlyOver) return Color.FromArgb(0, 0, 0, 0);

            // Both the pointer-off branch and this branch produce ARGB 0,0,0,0.
            Color m_SelectedColor = Color.FromArgb(0, 0, 0, 0);

            return m_SelectedColor;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The preview only follows the pointer while IsPickEnable and IsMoving are both set; a
            // press on the canvas clears IsPickEnable.
            if (this.rectColor != null && this.IsPickEnable && this.IsMoving)
            {
                Color pixelColor = this.ChangeWithMouse();
                this.rectColor.Fill = new SolidColorBrush(pixelColor);
                // Formats the color as #AARRGGBB, with two uppercase hex digits per channel.
                this.txtAll.Text = String.Format("#{0}{1}{2}{3}", pixelColor.A.ToString("X2"), pixelColor.R.ToString("X2"),
                                       pixelColor.G.ToString("X2"), pixelColor.B.ToString("X2"));
            }
        }

        #endregion Color Picking Methods

        #region Dependency Properties

        /// <summary>
        /// Registered under the name "SelectedColorBrush" while the field is called
        /// SelectedBrushProperty; XAML bindings use the registered name.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register("SelectedColorBrush", typeof(Brush), typeof(ColorPicker),
            new PropertyMetadata(new PropertyChangedCallback(OnBrushChanged)));

        public static readonly DependencyProperty AllowAlphaProperty =
           DependencyProperty.Register("AllowAlpha", typeof(bool), typeof(ColorPicker), new PropertyMetadata(new PropertyChangedCallback(AllowAlphaChanged)));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("ControlTitle", typeof(string), typeof(ColorPicker), new PropertyMetadata(new PropertyChangedCallback(TitleChanged)));

        public String ControlTitle
        {
            // Returns the field that TitleChanged copies from the title text, not GetValue, so it
            // reflects the last value applied through the property.
            get { return (String)controlTitle; }
            set { this.SetValue(TitleProperty, value); }
        }

        private static void OnBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker colorPicker = d as ColorPicker;

            if (colorPicker != null)
            {
                // Any brush is stored, but only a SolidColorBrush updates the preview and
                // SelectedColor; a gradient brush leaves the color unchanged.
                colorPicker.m_SelectodBrush = e.NewValue as Brush;
                SolidColorBrush solidBrush = e.NewValue as SolidColorBrush;
                if (solidBrush != null)
                {
                    colorPicker.rectColor.Fill = new SolidColorBrush(solidBrush.Color);
                    // When the SelectedColor setter itself wrote this property, the color already
                    // matches, so this assignment does nothing and the setter does not recurse.
                    colorPicker.SelectedColor = solidBrush.Color;
                }
            }
        }

        /// <summary>
        /// this.Brush property of myColorPicker 
        /// </summary>
        public Brush SelectedColorBrush
        {
            get { return (Brush)this.GetValue(SelectedBrushProperty); }
            set
            {
                this.SetValue(SelectedBrushProperty, value);
            }
        }


        private static void AllowAlphaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker colorPicker = d as ColorPicker;
            if (colorPicker != null)
            {
                // Cached for the AllowAlpha getter, which reads this field rather than the
                // dependency property.
                colorPicker.IsAllowAlpha = (bool)e.NewValue;
                if ((bool)e.NewValue)
                {
                    colorPicker.AlphavalSlider.Visibility = Visibility.Visible;
                    colorPicker.label4.Visibility = Visibility.Visible;
                }
                else
                {
                    colorPicker.AlphavalSlider.Visibility = Visibility.Collapsed;
                    colorPicker.label4.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// this.AllowAlpha property of myColorPicker 
        /// </summary>
        public bool AllowAlpha
        {
            get { return this.IsAllowAlpha; }
            set { this.SetValue(AllowAlphaProperty, value); }
        }

        private static void TitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker colorPicker = d as ColorPicker;

            if (colorPicker != null)
            {
                // Updates the visible title block first, then caches its text for the ControlTitle
                // getter.
                colorPicker.Title.Text = e.NewValue.ToString();
                colorPicker.controlTitle = colorPicker.Title.Text;
            }
        }

        /// <summary>
        /// this.SelectedColor property of myColorPicker 
        /// </summary>
        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                // Equality guard: assigning the current color does nothing, which also ends the
                // loop back through OnBrushChanged when the brush property is written below.
                if (this.selectedColor != value)
                {
                    selectedColor = value;

                    // Any exception in these steps is swallowed, which leaves selectedColor
                    // updated but skips the remaining steps.
                    try
                    {
                        //Apply Brush to ColorPreview 
                        m_SelectodBrush = new SolidColorBrush(this.SelectedColor);
                        // SetCurrentValue changes the value without replacing a binding on
                        // SelectedColorBrush, so a bound brush keeps its binding.
                        this.SetCurrentValue(SelectedBrushProperty, m_SelectodBrush);

                        this.rectColor.Fill = m_SelectodBrush;

                        // Pushes the new color back into all four sliders, using the current
                        // mode's units.
                        SetColorValues(this.SelectedColor);

                        UpdateTextBoxes();

                        OnPropertyChanged("SelectedColor");
                        OnPropertyChanged("SelectedColorBrush");

                        // ColorChanged is raised with null event args.
                        if (ColorChanged != null)
                            ColorChanged(this, null);

                        if (this.m_BoundObject != null && this.m_BoundProperty != null)
                        {
                            // Writes the boxed Color into the bound property after the
                            // notifications have already gone out.
                            m_BoundProperty.SetValue(m_BoundObject, value, null);
                        }
                    }
                    catch { }
                }
                
            }
        }

        #endregion Dependency Properties

        /// <summary>
        /// Requires a Color-typed property and a non-null target, otherwise throws
        /// ArgumentException before storing anything; the current color is not pushed, only later
        /// changes are.
        /// </summary>
        public void Bind(PropertyInfo pi, Object obj)
        {
            //check for color type...
            if (pi.PropertyType != typeof(Color) || obj == null)
            {
                throw new ArgumentException();
            }
            this.m_BoundObject = obj;
            this.m_BoundProperty = pi;
        }

        //Canvas Mouse Down
        private void CanvImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.IsMouseDown = true;
            this.IsPickEnable = false;
            this.IsMoving = false;
            // Capturing the mouse keeps move and up events coming to the canvas while the pointer
            // is dragged outside it; SetPixelColor clamps those outside positions.
            this.CanvImage.CaptureMouse();

            // Samples at once, so a single click selects a color without any drag.
            this.SetPixelColor(e.GetPosition(CanvImage).X, e.GetPosition(CanvImage).Y);
        }

        //Canvas Mouse Move
        private void CanvImage_MouseMove(object sender, MouseEventArgs e)
        {
            // IsMoving is set on every move, whether or not the button is pressed, but sampling
            // only happens while the button is held.
            this.IsMoving = true;
            if (this.IsMouseDown)
            {
                this.SetPixelColor(e.GetPosition(CanvImage).X, e.GetPosition(CanvImage).Y);
            }
        }


        private void SetPixelColor(double X, double Y)
        {
            // Clamps the point to 0..136 horizontally and 0..91 vertically before sampling.
            if (X > 136)
                X = 136;
            if (X < 0)
                X = 0;

            if (Y > 91)
                Y = 91;
            if (Y < 0)
                Y = 0;

            // Maps the clamped point to an image pixel with separate factors, each capped at 150:
            // X 136 gives 149.6, truncated to 149, and Y 91 gives 148.33, truncated to 148. The
            // 1x1 crop reads a single pixel.
            var cb = new CroppedBitmap(
              this.ColorImage.Source as BitmapSource,
              new Int32Rect((int)Math.Min(X * 1.1, 150), (int)Math.Min(Y * 1.63, 150), 1, 1));

            // Four bytes hold one pixel with a stride of 4; if CopyPixels throws, the buffer stays
            // zero and the result is transparent black.
            byte[] pixel = new byte[4];
            try
            {
                cb.CopyPixels(pixel, 4, 0);
            }
            catch { }

            // Bytes are read in B, G, R, A order, the layout of a 32-bit BGRA bitmap.
            Color c = Color.FromArgb(pixel[3], pixel[2], pixel[1], pixel[0]);
            // Centers the marker on the point by offsetting it 2 units, with its left edge held at
            // 133 or less.
            ellipsePixel.SetValue(Canvas.LeftProperty, Math.Min((X - 2), 133d));
            ellipsePixel.SetValue(Canvas.TopProperty, (Y - 2));
            CanvImage.InvalidateVisual();

            this.rectColor.Fill = new SolidColorBrush(c);

            // SetColorValues runs inside the setter only when the color changes, and again
            // directly here, so the sliders also refresh when the same color is picked twice.
            this.SelectedColor = c;
            SetColorValues(this.SelectedColor);
        }

        //Canvas Mouse Leftbutton UP
        private void CanvImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag and releases the capture taken in CanvImage_MouseDown.
            this.IsMouseDown = false;

            this.CanvImage.ReleaseMouseCapture();
        }


        #region Bind to text boxes
        private void UpdateTextBoxes()
        {
            try
            {
                // Clears the hex text, then rewrites it; opaque red, for example, gives
                // "#FFFF0000".
                this.txtAll.Text = null;
                this.txtAll.Text = String.Format("#{0}{1}{2}{3}", SelectedColor.A.ToString("X2"), SelectedColor.R.ToString("X2"), SelectedColor.G.ToString("X2"), SelectedColor.B.ToString("X2"));
            }
            catch {; }
        }

        #endregion Bind to text boxes

        private void btnPick_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void tBtnSwitcher_Checked(object sender, RoutedEventArgs e)
        {

        }


        private void tBtnSwitcher_Click(object sender, RoutedEventArgs e)
        {
            // Reads the preview color before switching modes, so the sliders are refilled with
            // that same color in the new units.
            SolidColorBrush con = rectColor.Fill as SolidColorBrush;
            if (tBtnSwitcher.IsChecked == true)
            {
                //HSB/LAB
                b_isHSBMode = true;
                tBtnSwitcher.Content = "RGB";
                label1.Text = "H";
                label2.Text = "S";
                label3.Text = "B";
                // HSB ranges: hue 0..360 degrees, with saturation and brightness 0.01..1 shown as
                // percentages.
                RnHvalSlider.Maximum = 360;
                RnHvalSlider.DisplayFormat = "0";

                GnSvalSlider.Minimum = 0.01d;
                BnBvalSlider.Minimum = 0.01d;
                GnSvalSlider.Maximum = 1;
                GnSvalSlider.DisplayFormat = "0%";

                BnBvalSlider.Maximum = 1;
                BnBvalSlider.DisplayFormat = "0%";

               
            }
            else
            {
                b_isHSBMode = false;
                tBtnSwitcher.Content = "HSB";
                label1.Text = "R";
                label2.Text = "G";
                label3.Text = "B";

                // In RGB mode, each channel slider goes up to 255 and shows whole numbers.
                RnHvalSlider.Maximum = 255d;
                RnHvalSlider.DisplayFormat = "0";

                GnSvalSlider.Maximum = 255d;
                GnSvalSlider.DisplayFormat = "0";

                BnBvalSlider.Maximum = 255d;
                BnBvalSlider.DisplayFormat = "0";
            }

            SetColorValues(con.Color);
        }

        private void SetColorValues(Color color)
        {
            Color col = color;
            if (!b_isHSBMode)
            {
                // In RGB mode, the channels are copied through ColorBgra, and the three sliders
                // hold 0..255 channel values.
                ColorBgra pixelColor = new ColorBgra();

                pixelColor.R = (byte)col.R;
                pixelColor.G = (byte)col.G;
                pixelColor.B = (byte)col.B;
                pixelColor.A = (byte)col.A;

                RnHvalSlider.Value = Double.Parse(pixelColor.R.ToString());
                GnSvalSlider.Value = Double.Parse(pixelColor.G.ToString());
                BnBvalSlider.Value = Double.Parse(pixelColor.B.ToString());
                // The alpha slider holds a 0..1 fraction in both modes: A 255 gives 1, and A 128
                // gives about 0.502.
                AlphavalSlider.Value = Double.Parse(pixelColor.A.ToString()) / 255;
            }
            else
            {

                // In HSB mode, RgbToHsb supplies hue in degrees and saturation and brightness as
                // 0..1 fractions.
                HSBColor hsbCol = RgbToHsb(col);

                RnHvalSlider.Value = hsbCol.H;
                GnSvalSlider.Value = hsbCol.S;
                BnBvalSlider.Value = hsbCol.B;

                AlphavalSlider.Value = Double.Parse(hsbCol.A.ToString()) / 255;
            }
        }

        #region rgbToHsb/// <summary>
        /// Converts an RGB color to HSB values.
        /// </summary>
        /// <param name="rgbColor"></param>
        /// <returns></returns>
        private HSBColor RgbToHsb(Color rgbColor)
        {
            HSBColor hsbColor = new HSBColor();

            int R = rgbColor.R;

            int G = rgbColor.G;

            int B = rgbColor.B;

            int A = rgbColor.A;

            double Min = Math.Min(Math.Min(R, G), B);

            double Max = Math.Max(Math.Max(R, G), B);

            // Chroma is the spread between the largest and smallest channel; it is 0 for any gray.
            double Chroma = Max - Min;



            // black has no chroma        

            if (Max == 0)
            {

                // Black returns early with every component 0, which also avoids dividing by Max
                // when saturation is computed.
                hsbColor.H = 0;

                hsbColor.S = 0;

                hsbColor.B = 0;

                hsbColor.A = (byte)A;

                return hsbColor;

            }

            hsbColor.A = (byte)A;

            // For all other colors calculate saturation and hue.       

            if (Chroma == 0)
            {

                // Grays get hue 0, and their saturation later computes to 0 because Chroma is 0.
                hsbColor.H = 0;

            }
            else if (R == Max)
            {

                // Hue is counted in sixths of the circle from the dominant channel, with R checked
                // first on ties; R 255, G 128, B 0 gives 128/255 = 0.502, and multiplying by 60
                // below gives 30.1 degrees.
                hsbColor.H = (G - B) / Chroma;

            }
            else if (G == Max)
            {

                // Green-dominant colors start at 2 sixths (120 degrees) and blue-dominant colors
                // at 4 sixths (240 degrees).
                hsbColor.H = 2d + ((B - R) / Chroma);

            }
            else if (B == Max)
            {

                hsbColor.H = 4d + ((R - G) / Chroma);

            }



            hsbColor.H *= 60d;

            //In negative case

            if (hsbColor.H < 0)
            {

                // Wraps a negative hue into range: R 255, G 0, B 128 gives -30.1, which becomes
                // 329.9.
                hsbColor.H += 360;

            }

            // Saturation and brightness are 0..1 fractions; for R 255, G 128, B 0, both are
            // 255/255 = 1.
            hsbColor.S = Chroma / Max;

            hsbColor.B = Max / 255;



            return hsbColor;
        }  //End of RgbToHsb

            #endregion rgbToHsb

        private void RnHvalSlider_ValueChanged(double newValue)
        {
            // Acts only while the pointer is over this slider, so values SetColorValues writes
            // while the pointer is elsewhere do not rebuild the color.
            if (RnHvalSlider.IsMouseOver)
            {
                // Takes the preview fill as the starting color, so the other channels are kept.
                SolidColorBrush backgroundBrush = this.rectColor.Fill as SolidColorBrush;
                if (!b_isHSBMode)
                {
                    //rgb mode
                    col = backgroundBrush.Color;
                    // RGB mode replaces only the red channel; the byte cast truncates a fractional
                    // slider value.
                    col.R = (byte)(RnHvalSlider.Value);

                }
                else
                {
                    // HSB mode converts the preview color to HSB, replaces the hue, and converts
                    // back with HSBColor.ToColor.
                    hsbCol = RgbToHsb(backgroundBrush.Color);
                    hsbCol.H = RnHvalSlider.Value;
                    col = hsbCol.ToColor();
                }

                this.rectColor.Fill = new SolidColorBrush(col);

                // The setter then refreshes the hex text, the other sliders and any bound
                // property.
                this.SelectedColor = col;
            }
        }

        private void GnSvalSlider_ValueChanged(double newValue)
        {
            // Same pattern as the red/hue handler, here for green in RGB mode or saturation in HSB
            // mode.
            if (GnSvalSlider.IsMouseOver)
            {
                SolidColorBrush backgroundBrush = this.rectColor.Fill as SolidColorBrush;
                if (!b_isHSBMode)
                {
                    //rgb mode
                    col = backgroundBrush.Color;
                    col.G = (byte)(GnSvalSlider.Value);
                }
                else
                {
                    hsbCol = RgbToHsb(backgroundBrush.Color);
                    hsbCol.S = GnSvalSlider.Value;
                    col = hsbCol.ToColor();
                }

                this.rectColor.Fill = new SolidColorBrush(col);

                this.SelectedColor = col;
            }
        }

        private void BnBvalSlider_ValueChanged(double newValue)
        {
            // Same pattern for blue in RGB mode or brightness in HSB mode.
            if (BnBvalSlider.IsMouseOver)
            {
                SolidColorBrush backgroundBrush = this.rectColor.Fill as SolidColorBrush;
                if (!b_isHSBMode)
                {
                    //rgb mode
                    col = backgroundBrush.Color;
                    col.B = (byte)(BnBvalSlider.Value);
                }
                else
                {
                    hsbCol = RgbToHsb(backgroundBrush.Color);
                    hsbCol.B = BnBvalSlider.Value;
                    col = hsbCol.ToColor();
                }

                this.rectColor.Fill = new SolidColorBrush(col);

                this.SelectedColor = col;
            }
        }

        private void AlphavalSlider_ValueChanged(double newValue)
        {
            // Same pattern for alpha, which is scaled the same way in both modes.
            if (AlphavalSlider.IsMouseOver)
            {
                SolidColorBrush backgroundBrush = this.rectColor.Fill as SolidColorBrush;
                if (!b_isHSBMode)
                {
                    //rgb mode
                    col = backgroundBrush.Color;
                    // Turns the 0..1 fraction into a byte: 0.5 gives 127.5, which the cast
                    // truncates to 127.
                    col.A = (byte)(((AlphavalSlider.Value * 100) / 100) * 255);
                }
                else
                {
                    hsbCol = RgbToHsb(backgroundBrush.Color);
                    hsbCol.A = (byte)(((AlphavalSlider.Value * 100) / 100) * 255);
                    col = hsbCol.ToColor();
                }

                this.rectColor.Fill = new SolidColorBrush(col);

                this.SelectedColor = col;
            }
        }


    }
}
