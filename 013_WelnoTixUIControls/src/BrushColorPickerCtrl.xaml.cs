using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using WelnoTix.Imaging;

namespace WelnoTix.UIControls
{
    public partial class BrushColorPickerCtrl : UserControl
    {
        // Using a DependencyProperty as the backing store for SelectedBrush.  
        public static readonly DependencyProperty SelectedBrushProperty = DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(BrushColorPickerCtrl), new PropertyMetadata(OnSelectedBrushChanged));

        /// <summary>
        /// The default gradient runs from white to black at angle 0, which matches the two knobs
        /// declared in the XAML.
        /// </summary>
        private GradientBrush m_CurrentGradientBrush = new LinearGradientBrush(Colors.White, Colors.Black, 0);
        private SolidColorBrush m_CurrentSolidColorBrush = new SolidColorBrush(Colors.White);

        public BrushColorPickerCtrl()
        {
            InitializeComponent();
        }

        private static void OnSelectedBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        public event EventHandler ColorChanged;

        public void TriggerColorChanged()
        {
            // Exceptions thrown by subscribers are swallowed so that a handler cannot break the
            // control's own updates.
            try{ if (ColorChanged != null) ColorChanged(this,null); }catch{}
        }

        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set
            {
                // Each type check below tests m_OperatingBrush. Each branch only reassigns the
                // same brush, so at most one branch matches.
                m_OperatingBrush = value;
                SetValue(SelectedBrushProperty, value);

                if (m_OperatingBrush is SolidColorBrush)
                {
                    SolidColorBrush scb = (SolidColorBrush) value;

                    btnSolidSwitch.IsChecked = true;
                    colorPicker.SelectedColor = scb.Color;
                    m_OperatingBrush = scb;
                }

                if (m_OperatingBrush is LinearGradientBrush)
                {
                    LinearGradientBrush gs = (LinearGradientBrush) value;

                    btnGradientSwitch.IsChecked = true;
                    tBtnLinear.IsChecked = true;
                    // The preview is always linear, so the stops read left to right under the knob
                    // track even when the selected brush is radial.
                    m_GradientPreviewBrush = new LinearGradientBrush(gs.GradientStops);
                    m_OperatingBrush = gs;
                    SetValue(SelectedBrushProperty, gs);
                }

                if (m_OperatingBrush is RadialGradientBrush)
                {
                    RadialGradientBrush gs = (RadialGradientBrush)value;

                    btnGradientSwitch.IsChecked = true;
                    tBtnRadial.IsChecked = true;
                    m_OperatingBrush = gs;
                    SetValue(SelectedBrushProperty, gs);
                    m_GradientPreviewBrush = new LinearGradientBrush(gs.GradientStops);
                }

                // If we're operating with a Gradient
                if (m_OperatingBrush is GradientBrush)
                {
                    GradientBrush gb = m_OperatingBrush as GradientBrush;
                    // The knobs are rebuilt from the brush's stops without adding them back to the
                    // brush, which already holds them.
                    gradientCanvas.Children.Clear();

                    // Loop through all the stops in the preview
                    foreach (GradientStop gs in gb.GradientStops)
                        CreateStop(gs, false);
                    
                    // Set the preview along with the testRect (used for grad. direction)
                    gradientPreview.Background = m_GradientPreviewBrush;
                    // testRect shows the real brush, including its direction or center, while
                    // gradientPreview shows only the stop layout.
                    testRect.Background = m_OperatingBrush;
                    // Set the first slider as the selected and select it
                    if (gradientCanvas.Children.Count > 0)
                    {
                        m_SelectedStop = gradientCanvas.Children[0] as Rectangle;
                        selectRect();
                    }
                }

                // Every assignment raises ColorChanged, including switches between brush types and
                // rebuilds from the direction radio buttons.
                TriggerColorChanged();
            }
        }

        public bool IsRadialGradient
        {
            // These three checks read the dependency property value, so they follow SelectedBrush
            // rather than the button states.
            get { return SelectedBrush is RadialGradientBrush;}
        }

        public bool IsLinearGradient
        {
            get { return SelectedBrush is LinearGradientBrush; }
        }

        public bool IsSolidColor
        {
            get { return SelectedBrush is SolidColorBrush; }
        }

        bool b_IsDraging = false;
        private Rectangle m_SelectedStop = null;
        private Brush m_OperatingBrush = null;
        private LinearGradientBrush m_GradientPreviewBrush = null;
        private bool b_MovingGradDirection = false;
        #region Gradient Controls

        #region Gradient Canvas Sliders

        #region Gradient Canvas

        /// <summary>
        /// This is the mouse click for the gradient canvas
        /// It creates a new stop at the current spot for the preview and color addition
        /// </summary>
        private void gradientCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This reduces to |x| / width, the click's fraction along the canvas; for example, x =
            // 157 on a 314-wide canvas gives 0.5.
            double gspot = 1 - (gradientCanvas.ActualWidth - Math.Abs(e.GetPosition(gradientCanvas).X)) / gradientCanvas.ActualWidth;
            // A new stop is created only when the bare canvas is under the mouse, so a click on an
            // existing knob selects that knob instead of adding one. The mouse is captured either
            // way so the drag can continue.
            if (gradientCanvas.IsMouseDirectlyOver)
                CreateStop(gspot,this.getColorFromGradient(gspot,3),true);
            gradientCanvas.CaptureMouse();
        }

        /// <summary>
        /// This is the mouse move for the gradient canvas
        /// It is used to move the active gradient selected and set its offset value
        /// </summary>
        private void gradientCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(gradientCanvas);
            // If we're over the gradient canvas and we're dragging
            if (gradientCanvas.IsMouseOver && b_IsDraging && m_SelectedStop!=null)
            {
                // Get off maximums of gradient stop rect
                if (mousePos.X > 314)
                    mousePos.X = 314;
                if (mousePos.X < 0)
                    mousePos.X = 0;

                // Set the Margin of the selected stop and set the offset of the gradient stop
                m_SelectedStop.Margin = new Thickness(mousePos.X - 4, -4, 0, 0);
                // The knob's Tag holds its GradientStop, and moving the knob rewrites that stop's
                // Offset directly.
                GradientStop gsSelected = m_SelectedStop.Tag as GradientStop;
                if (gsSelected != null)
                    gsSelected.Offset = mousePos.X / 314;
            }

            // If we're dragging and the mouse has dragged down past the gradient canvas
            if (b_IsDraging && mousePos.Y > gradientCanvas.ActualHeight)
            {
                // Delete current gradient stop
                GradientStop grdStop = m_SelectedStop.Tag as GradientStop;
                gradientCanvas.Children.Remove(m_SelectedStop);
                (m_OperatingBrush as GradientBrush).GradientStops.Remove(grdStop);
            }
        }

        /// <summary>
        /// This is the mouse up for the gradient canvas
        /// It releases the mouse capture and sets b_IsDraging to false
        /// </summary>
        private void gradientCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            gradientCanvas.ReleaseMouseCapture();
            TriggerColorChanged();
            b_IsDraging = false;
        }

        #endregion

        #region Gradient Canvas Stops

        /// <summary>
        /// This is the mouse down for any of the gradient stop knobs
        /// It's used to set the stop as the selected stop and to set the color of the color picker
        /// </summary>
        private void gradientRect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle selectedRect = sender as Rectangle;
            if (selectedRect != m_SelectedStop)
            {
                // Only clicking a different knob moves the selection and loads its color into the
                // picker. A click on the selected knob just starts a drag.
                m_SelectedStop = selectedRect;
                selectRect();
                GradientStop gs = m_SelectedStop.Tag as GradientStop;
                colorPicker.SelectedColor = gs.Color;
            }
            // The drag flag is cleared by the canvas mouse-up handler, which also raises
            // ColorChanged once the drag ends.
            b_IsDraging = true;
        }


        /// <summary>
        /// This creates the GradientStop on the gradient canvas
        /// </summary>
        private FrameworkElement CreateStop(double X, Color c,bool bAddToOpBrush)
        {
            return CreateStop(new GradientStop(c, X),bAddToOpBrush);
        }

        private FrameworkElement CreateStop(GradientStop gs,bool bAddToOpBrush)
        {
            if (gs == null)
                return null;

            Rectangle newRect = new Rectangle();

            newRect.StrokeThickness = 0.5;
            newRect.Width = 8;
            newRect.Height = 24;
            newRect.RadiusX = 3;
            newRect.RadiusY = 3;

            // Offsets map onto the 314-pixel track, and the knob is 8 wide, so subtracting 4
            // centers it on the offset. For example, offset 0.5 gives a left margin of 153.
            double x = gs.Offset * 314 - 4;
            newRect.Margin = new Thickness(x, -4, 0, 0);
            newRect.HorizontalAlignment = HorizontalAlignment.Left;
            newRect.Fill = new SolidColorBrush(gs.Color);
            gradientCanvas.Children.Add(newRect);

            newRect.Tag = gs;

            // This is false when the stop already belongs to the brush, as in the rebuild inside
            // the SelectedBrush setter.
            if (bAddToOpBrush)
                (m_OperatingBrush as GradientBrush).GradientStops.Add(gs);
            
            // The newest knob becomes the selection, and the picker is loaded with its color.
            m_SelectedStop = newRect;
            SetStopOutline(gs.Color);
            selectRect();

            newRect.MouseLeftButtonDown += gradientRect_MouseLeftButtonDown;
            colorPicker.SelectedColor = gs.Color;

            return newRect;
        }

        /// <summary>
        /// This returns the Color at a certain x,y
        /// </summary>
        private Color getColorFromGradient(double x,double y)
        {
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)gradientPreview.ActualWidth, (int)gradientPreview.ActualHeight, 96, 96, PixelFormats.Pbgra32);

            renderBitmap.Render(gradientPreview);

            CroppedBitmap croppedBitmap = new CroppedBitmap(
                renderBitmap,
                new System.Windows.Int32Rect((int)Math.Min(gradientPreview.ActualWidth - 4, x * (gradientPreview.ActualWidth - 4)), (int)y, 1, 1));
            byte[] croppedPixel = new byte[4];

            croppedBitmap.CopyPixels(croppedPixel, 4, 0);

            // Pbgra32 stores bytes in B, G, R, A order, so they are read back reversed. The color
            // channels come out premultiplied by alpha.
            Color selectedColor = Color.FromArgb(croppedPixel[3], croppedPixel[2], croppedPixel[1], croppedPixel[0]);

            return selectedColor;
        }

        #endregion

        #endregion

        #region Color Picker

        /// <summary>
        /// This is the color changed event for the color picker
        /// It sets the color of the selected gradient stop, or the solid brush
        /// when we're operating with a solid color
        /// </summary>
        private void colorPicker_ColorChanged(object sender, EventArgs e)
        {
            // If we already have the brush set don't continue
            if (SelectedBrush != this.colorPicker.SelectedColorBrush)
            {
                // If we're operating with a solid color take the picker's brush
                if (IsSolidColor)
                {
                    SelectedBrush = this.colorPicker.SelectedColorBrush;
                }
                else
                {
                    if (m_SelectedStop != null)
                    {
                        // Set the color
                        m_SelectedStop.Fill = new SolidColorBrush(colorPicker.SelectedColor);
                        // While the mouse is over the picker's image, the knob takes the picker's
                        // own brush instead of a new one.
                        if (colorPicker.CanvImage.IsMouseOver)
                            m_SelectedStop.Fill = this.colorPicker.SelectedColorBrush;
                        SolidColorBrush scb = m_SelectedStop.Fill as SolidColorBrush;

                        SetStopOutline(scb.Color);

                        GradientStop gs = m_SelectedStop.Tag as GradientStop;
                        // Writing the stop's Color updates the operating brush and the preview,
                        // because the knob's Tag is the stop itself.
                        gs.Color = colorPicker.SelectedColor;

                        TriggerColorChanged();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// This is used to select a rect (set the stroke to a special color and change the
        /// stroke value) as well as unselect all other rectangles
        /// </summary>
        private void selectRect()
        {
            DropShadowEffect dsEffect = new DropShadowEffect();
            dsEffect.Color = ColorBgra.ParseColor("#FFFFD700");
            dsEffect.ShadowDepth = 2;
            m_SelectedStop.Effect = dsEffect;
            m_SelectedStop.StrokeThickness = 0.5;

            // This loop assumes every child of the canvas is a Rectangle, meaning only stop knobs
            // are ever added to it.
            Rectangle rect;
            foreach (UIElement el in gradientCanvas.Children)
            {
                rect = el as Rectangle;
                if (rect != m_SelectedStop)
                {
                    rect.StrokeThickness = 0.5;
                    rect.Effect = null;
                }
            }
        }

        /// <summary>
        /// This takes the passed Color and sets the stroke of the stop to a color that will
        /// show up against the stop color
        /// </summary>
        private void SetStopOutline(Color c)
        {
            // Knobs whose green channel is above 50 get a black outline, and darker knobs get a
            // light gray one, so the outline stays visible against the fill.
            if (c.G > 50)
                m_SelectedStop.Stroke = new SolidColorBrush(Colors.Black);
            else
                m_SelectedStop.Stroke = new SolidColorBrush(Colors.LightGray);

        }

        #region Gradient Direction
        // All event-driven linear/radial related stuff

        /// <summary>
        /// Uncheck Radial when the Linear is checked and switch brushes
        /// </summary>
        private void tBtnLinear_Checked(object sender, RoutedEventArgs e)
        {
            // The Checked handler can run while the XAML is still loading, before the other button
            // field is set, so that field is checked for null.
            if (tBtnRadial != null)
                tBtnRadial.IsChecked = false;
         
            if (m_OperatingBrush != null)
                SelectedBrush = new LinearGradientBrush((m_OperatingBrush as GradientBrush).GradientStops);
        }

        /// <summary>
        /// Uncheck Linear when the Radial is checked and switch Brushes
        /// </summary>
        private void tBtnRadial_Checked(object sender, RoutedEventArgs e)
        {
            if (tBtnLinear != null)
                tBtnLinear.IsChecked = false;
            
            if (m_OperatingBrush != null)
                SelectedBrush = new RadialGradientBrush((m_OperatingBrush as GradientBrush).GradientStops);
        }

        #endregion

        #region Upper Buttons
        
        /// <summary>
        /// This switches to the solid brush (setting selectedBrush
        /// as the current solid brush)
        /// </summary>
        private void btnSolidSwitch_Click(object sender, RoutedEventArgs e)
        {
            SelectedBrush = m_CurrentSolidColorBrush;
            colorPicker.AllowAlpha = true;
            colorPicker.ControlTitle = "Custom Color Picker";
        }

        /// <summary>
        /// This switches to the current gradient brush (setting
        /// the selectedBrush to the current gradient brush)
        /// </summary>
        private void btnGradientSwitch_Click(object sender, RoutedEventArgs e)
        {
            SelectedBrush = m_CurrentGradientBrush;
            // This guards against a gradient with no stops before reading the first stop's color.
            if (m_CurrentGradientBrush.GradientStops.Count > 0)
                colorPicker.SelectedColor = m_CurrentGradientBrush.GradientStops[0].Color;
            colorPicker.AllowAlpha = true;
            colorPicker.ControlTitle = "Gradient Color Picker";
        }
        #endregion
        
        #endregion
        
        #region Gradient Direction

        /// <summary>
        /// This is the mouse down event for the gradient direction for the testRect
        /// It captures the mouse and starts moving the gradient direction
        /// </summary>
        private void gradientDirectionHandle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            testRect.CaptureMouse();
            b_MovingGradDirection = true;
            // Handling the move right away makes a single click set the direction without any
            // dragging.
            gradientDirectionHandle_MouseMove(sender, e);
        }

        /// <summary>
        /// This is the mouse move event for the testRect. It sets the origin and center of a radial
        /// gradient, or the start and end points of a linear gradient, from the position of the
        /// mouse over testRect
        /// </summary>
        private void gradientDirectionHandle_MouseMove(object sender, MouseEventArgs e)
        {
            if (b_MovingGradDirection && testRect.IsMouseDirectlyOver)
            {
                Point handlePoint = Mouse.GetPosition(testRect);
                // Scale the position to the size of testRect
                Point compress = new Point(handlePoint.X / 50, handlePoint.Y / 50);

                // If we are radial let's set the GradientOrigin and Center
                if (m_OperatingBrush is RadialGradientBrush)
                {
                    (m_OperatingBrush as RadialGradientBrush).GradientOrigin = compress;
                    (m_OperatingBrush as RadialGradientBrush).Center = compress;
                }
                // If we are linear let's set the start and end points
                if (m_OperatingBrush is LinearGradientBrush)
                {
                    (m_OperatingBrush as LinearGradientBrush).StartPoint = compress;
                    (m_OperatingBrush as LinearGradientBrush).EndPoint = new Point(1 - compress.X, 1 - compress.Y);
                }
            }
        }
        
        /// <summary>
        /// This is the mouse up event for the testRect. Basically releases the
        /// mouse capture.
        /// </summary>
        private void gradientDirectionHandle_MouseUp(object sender, MouseButtonEventArgs e)
        {
            testRect.ReleaseMouseCapture();
            b_MovingGradDirection = false;
            TriggerColorChanged();
        }

        #endregion


        #region Color Paint Bucket
        /// <summary>
        /// This is the MouseDown event for the PaintBucketCtrl arrows that allow us to set a color
        /// to the one that the little arrows point to
        /// </summary>
        private void PaintBucketCtrl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PaintBucketCtrl pbCtrl = sender as PaintBucketCtrl;

            if (pbCtrl.Tag is string)
            {
                string strColor = (string)pbCtrl.Tag;
                // Only the "#AARRGGBB" form, which is exactly 9 characters, is parsed. Any other
                // Tag string is ignored.
                if (strColor.StartsWith("#") && strColor.Length == 9)
                {
                    Color color = new Color();
                    color.A = byte.Parse(strColor.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                    color.R = byte.Parse(strColor.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
                    color.G = byte.Parse(strColor.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);
                    color.B = byte.Parse(strColor.Substring(7, 2), System.Globalization.NumberStyles.HexNumber);

                    colorPicker.SelectedColor = color;
                }
            }
        }
        #endregion

    }
}
