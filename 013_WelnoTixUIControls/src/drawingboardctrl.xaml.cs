using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using Artefact.Animation;
using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.UIControls
{
    /// <summary>
    /// DrawingBoardControl class that defines a canvas in WelnoTix like environment
    /// </summary>
    public partial class DrawingBoardControl : UserControl
    {
        #region private members
        //used in randomize rotation direction
        private static Vector XAxis = new Vector(10, 0);

        /// <summary>
        /// Tool cursor
        /// </summary>
        private CustomCursor ToolCursor;

        /// <summary>
        /// Surface
        /// </summary>
        private PixBitmap m_Surface;

        /// <summary>
        /// M_ random
        /// </summary>
        private Random m_Random = new Random();

        /// <summary>
        /// M_ HSB effect
        /// </summary>
        private HSBEffect m_HSBEffect = new HSBEffect();

        /// <summary>
        /// M_ current point
        /// </summary>
        private Vector m_CurrentPoint;

        /// <summary>
        /// Vector
        /// </summary>
        private Vector m_CurrentVector;

        /// <summary>
        /// M_ pre point
        /// </summary>
        private Vector m_PrePoint;

        /// <summary>
        /// B_ is drawing
        /// </summary>
        private bool b_IsDrawing = false;

        /// <summary>
        /// M_ undo points
        /// </summary>
        private Dictionary<ShortPoint, ColorBgra> m_UndoPoints = new Dictionary<ShortPoint, ColorBgra>();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawingBoardControl"/> class.
        /// </summary>
        public DrawingBoardControl()
        {
            InitializeComponent();
            // The initial strength must lie within the 10..100 range enforced by the setter, or
            // construction throws.
            BrushStrength = 50;
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets a value indicating whether [save pending].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [save pending]; otherwise, <c>false</c>.
        /// </value>
        public bool SavePending { get; set; }

        /// <summary>
        /// Gets the bitmap surface.
        /// </summary>
        /// <value>
        /// The bitmap surface.
        /// </value>
        public BitmapSource BitmapSurface
        {
            get
            {
                return m_Surface.BmpSource;
            }
        }
        #endregion

        #region dependencyprops
        /// <summary>
        /// Static dependency property BrushColorProperty
        /// </summary>
        private static readonly DependencyProperty BrushColorProperty =
        DependencyProperty.Register("BrushColor", typeof(Color), typeof(DrawingBoardControl),
        new PropertyMetadata(OnBrushColorChanged));


        /// <summary>
        /// Static dependency property brushwidthprop
        /// </summary>
        private static readonly DependencyProperty BrushWidthProperty =
        DependencyProperty.Register("BrushWidth", typeof(int), typeof(DrawingBoardControl),
        new PropertyMetadata(OnBrushWidthChanged));


        /// <summary>
        /// Static dependency property BrushStrengthProp
        /// </summary>
        private static readonly DependencyProperty BrushStrengthProperty =
        DependencyProperty.Register("BrushStrength", typeof(int), typeof(DrawingBoardControl),
        new PropertyMetadata(OnBrushStrengthChanged));


        /// <summary>
        /// Static dependency property StencilsProp
        /// </summary>
        private static readonly DependencyProperty StencilsProperty =
        DependencyProperty.Register("Stencils", typeof(List<UIElement>), typeof(DrawingBoardControl),
            new PropertyMetadata(OnStencilsChanged));


        /// <summary>
        /// Static dependency property StencilBaseScaleProp
        /// </summary>
        private static readonly DependencyProperty StencilBaseScaleProperty =
        DependencyProperty.Register("StencilBaseScale", typeof(double), typeof(DrawingBoardControl),
            new PropertyMetadata(OnStencilBaseScaleChanged));


        /// <summary>
        /// Static dependency property RandomizeSizeProp
        /// </summary>
        private static readonly DependencyProperty RandomizeSizeProperty =
        DependencyProperty.Register("RandomizeSize", typeof(bool), typeof(DrawingBoardControl),
            new PropertyMetadata(OnRandomizeSizeChanged));


        /// <summary>
        /// Static dependency property RandomizeLocationProp
        /// </summary>
        private static readonly DependencyProperty RandomizeLocationProperty =
        DependencyProperty.Register("RandomizeLocation", typeof(bool), typeof(DrawingBoardControl),
            new PropertyMetadata(OnRandomizeLocationChanged));


        /// <summary>
        /// Static dependency property RandomizeRotationProp
        /// </summary>
        private static readonly DependencyProperty RandomizeRotationProperty =
        DependencyProperty.Register("RandomizeRotation", typeof(double), typeof(DrawingBoardControl),
        new PropertyMetadata(OnRandomizeRotationChanged));


        /// <summary>
        /// Static dependency property RandomizeColorProp
        /// </summary>
        private static readonly DependencyProperty RandomizeColorProperty =
        DependencyProperty.Register("RandomizeColor", typeof(bool), typeof(DrawingBoardControl),
        new PropertyMetadata(OnRandomizeColorChanged));


        /// <summary>
        /// Static dependency property RandomizeOpacityProp
        /// </summary>
        private static readonly DependencyProperty RandomizeOpacityProperty =
        DependencyProperty.Register("RandomizeOpacity", typeof(bool), typeof(DrawingBoardControl),
        new PropertyMetadata(OnRandomizeOpacityChanged));


        /// <summary>
        /// Static dependency property PopulationDensityProp
        /// </summary>
        private static readonly DependencyProperty PopulationDensityProperty =
        DependencyProperty.Register("PopulationDensity", typeof(int), typeof(DrawingBoardControl),
        new PropertyMetadata(OnPopulationDensityChanged));


        /// <summary>
        /// Static dependency property IsStencilModeProp
        /// </summary>
        private static readonly DependencyProperty IsStencilModeProperty =
        DependencyProperty.Register("IsStencilMode", typeof(bool), typeof(DrawingBoardControl),
        new PropertyMetadata(OnIsStencilModeChanged));


        /// <summary>
        /// Static dependency property IsEraseModeProp
        /// </summary>
        private static readonly DependencyProperty IsEraseModeProperty =
        DependencyProperty.Register("IsEraseMode", typeof(bool), typeof(DrawingBoardControl),
        new PropertyMetadata(OnIsEraseModeChanged));


        /// <summary>
        /// Static dependency property IsBrushModeProp
        /// </summary>
        private static readonly DependencyProperty IsBrushModeProperty =
        DependencyProperty.Register("IsBrushMode", typeof(bool), typeof(DrawingBoardControl),
        new PropertyMetadata(OnIsBrushModeChanged));
        #endregion

        #region dependencyChangedhandlers

        /// <summary>
        /// Called when [brush color changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnBrushColorChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.BrushColor = (Color)e.NewValue;
        }

        /// <summary>
        /// Called when [brush width changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnBrushWidthChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.BrushWidth = (int)e.NewValue;
        }

        /// <summary>
        /// Called when [brush strength changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnBrushStrengthChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.BrushStrength = (int)e.NewValue;
        }

        /// <summary>
        /// Called when [stencils changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnStencilsChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = d as DrawingBoardControl;
            dbc.Stencils = (List<UIElement>)e.NewValue;
            if (dbc.Stencils != null && dbc.Stencils.Count > 0 && dbc.ToolCursor != null)
            {
                dbc.ToolCursor.ToolTexture = new VisualBrush(dbc.Stencils[0]);
            }
        }

        /// <summary>
        /// Called when [stencil base scale changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnStencilBaseScaleChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.StencilBaseScale = (double)e.NewValue;
        }

        /// <summary>
        /// Called when [randomize size changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRandomizeSizeChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.RandomizeSize = (bool)e.NewValue;
        }

        /// <summary>
        /// Called when [randomize location changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRandomizeLocationChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.RandomizeLocation = (bool)e.NewValue;
        }

        /// <summary>
        /// Called when [randomize rotation changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRandomizeRotationChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.RandomizeRotation = (double)e.NewValue;
        }

        /// <summary>
        /// Called when [randomize color changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRandomizeColorChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.RandomizeColor = (bool)e.NewValue;
        }

        /// <summary>
        /// Called when [randomize opacity changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnRandomizeOpacityChanged(DependencyObject d,
	    DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.RandomizeOpacity = (bool)e.NewValue;
        }


        /// <summary>
        /// Called when [population density changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnPopulationDensityChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.PopulationDensity = (int)e.NewValue;
        }

        /// <summary>
        /// Called when [is stencil mode changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnIsStencilModeChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.IsStencilMode = (bool)e.NewValue;
        }

        /// <summary>
        /// Called when [is erase mode changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnIsEraseModeChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.IsEraseMode = (bool)e.NewValue;
        }

        /// <summary>
        /// Called when [is brush mode changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnIsBrushModeChanged(DependencyObject d,
		DependencyPropertyChangedEventArgs e)
        {
            DrawingBoardControl dbc = (DrawingBoardControl)d;
            dbc.IsBrushMode = (bool)e.NewValue;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the color of the brush.
        /// </summary>
        /// <value>
        /// The color of the brush.
        /// </value>
        public Color BrushColor
        {
            get
            {
                return (Color)GetValue(BrushColorProperty);
            }
            set
            {
                SetValue(BrushColorProperty, value);
                if (ToolCursor != null)
                {
                    ToolCursor.ToolBrush = this.BrushColor;
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the brush.
        /// </summary>
        /// <value>
        /// The width of the brush.
        /// </value>
        public int BrushWidth
        {
            get
            {
                return (int)GetValue(BrushWidthProperty);
            }
            set
            {
                SetValue(BrushWidthProperty, value);
                if (ToolCursor != null)
                {
                    ToolCursor.ToolSize = (int)this.BrushWidth;
                }
            }
        }

        /// <summary>
        /// Gets or sets the strength of the brush.
        /// </summary>
        /// <value>
        /// The strength of the brush.
        /// </value>
        public int BrushStrength
        {
            get
            {
                return (int)GetValue(BrushStrengthProperty);
            }
            set
            {
                // Values outside 10..100 throw. DrawLine relies on this to keep alpha under 101
                // and hardness at 0 or more.
                if (value < 10 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("Value shoud be between 10 and 100.");
                }
                SetValue(BrushStrengthProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is stencil mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is stencil mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsStencilMode
        {
            get
            {
                return (bool)GetValue(IsStencilModeProperty);
            }
            set
            {
                SetValue(IsStencilModeProperty, value);
                // Turning one mode on switches the other two off, so at most one of brush, erase
                // and stencil is true.
                if (value)
                {
                    this.IsEraseMode = false;
                    this.IsBrushMode = false;
                    if (ToolCursor != null)
                    {
                        ToolCursor.ToolSize = this.BrushWidth;
                    }
                }
                // The cursor is set to stencil mode even when the value is false.
                if (ToolCursor != null)
                {
                    ToolCursor.ToolMode = "stencil";
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is erase mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is erase mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsEraseMode
        {
            get
            {
                return (bool)GetValue(IsEraseModeProperty);
            }
            set
            {
                SetValue(IsEraseModeProperty, value);
                if (value)
                {
                    this.IsStencilMode = false;
                    this.IsBrushMode = false;
                    if (ToolCursor != null)
                    {
                        ToolCursor.ToolSize = this.BrushWidth;
                        ToolCursor.ToolMode = "erase";
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is brush mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is brush mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsBrushMode
        {
            get
            {
                return (bool)GetValue(IsBrushModeProperty);
            }
            set
            {
                SetValue(IsBrushModeProperty, value);
                if (value)
                {
                    this.IsStencilMode = false;
                    this.IsEraseMode = false;
                    if (ToolCursor != null)
                    {
                        ToolCursor.ToolSize = this.BrushWidth;
                        ToolCursor.ToolMode = "brush";
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the stencils.
        /// </summary>
        /// <value>
        /// The stencils.
        /// </value>
        public List<UIElement> Stencils
        {
            get
            {
                return (List<UIElement>)GetValue(StencilsProperty);
            }
            set
            {
                SetValue(StencilsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the stencil base scale.
        /// </summary>
        /// <value>
        /// The stencil base scale.
        /// </value>
        public double StencilBaseScale
        {
            get
            {
                return (double)GetValue(StencilBaseScaleProperty);
            }
            set
            {
                // Values outside 0.1..10 throw. The cursor preview is 50 pixels per unit of scale.
                if(value < 0.1 || value > 10.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                SetValue(StencilBaseScaleProperty, value);
                if (ToolCursor != null)
                {
                    ToolCursor.ToolSize = this.StencilBaseScale * 50;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [randomize size].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [randomize size]; otherwise, <c>false</c>.
        /// </value>
        public bool RandomizeSize
        {
            get
            {
                return (bool)GetValue(RandomizeSizeProperty);
            }
            set
            {
                SetValue(RandomizeSizeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [randomize location].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [randomize location]; otherwise, <c>false</c>.
        /// </value>
        public bool RandomizeLocation
        {
            get
            {
                return (bool)GetValue(RandomizeLocationProperty);
            }
            set
            {
                SetValue(RandomizeLocationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the randomize rotation.
        /// </summary>
        /// <value>
        /// The randomize rotation.
        /// </value>
        public double RandomizeRotation
        {
            get
            {
                return (double)GetValue(RandomizeRotationProperty);
            }
            set
            {
                SetValue(RandomizeRotationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [randomize color].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [randomize color]; otherwise, <c>false</c>.
        /// </value>
        public bool RandomizeColor
        {
            get
            {
                return (bool)GetValue(RandomizeColorProperty);
            }
            set
            {
                SetValue(RandomizeColorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [randomize opacity].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [randomize opacity]; otherwise, <c>false</c>.
        /// </value>
        public bool RandomizeOpacity
        {
            get
            {
                return (bool)GetValue(RandomizeOpacityProperty);
            }
            set
            {
                SetValue(RandomizeOpacityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the population density.
        /// </summary>
        /// <value>
        /// The population density.
        /// </value>
        public int PopulationDensity
        {
            get
            {
                return (int)GetValue(PopulationDensityProperty);
            }
            set
            {
                // Density must be 1..10. It is a divisor in DrawStencil and the argument to Log10,
                // so 0 is rejected.
                if (value > 10 || value < 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                SetValue(PopulationDensityProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Registers the custom cursor.
        /// </summary>
        /// <param name="cc">The cc.</param>
        public void RegisterCustomCursor(CustomCursor cc)
        {
            ToolCursor = cc;
        }

        #region methods
        /// <summary>
        /// Gets the surface.
        /// </summary>
        /// <value>
        /// The surface.
        /// </value>
        public PixBitmap Surface
        {
            get
            {
                return m_Surface;
            }
        }

        /// <summary>
        /// Gets the surface visual.
        /// </summary>
        /// <value>
        /// The surface visual.
        /// </value>
        public Image SurfaceVisual
        {
            get
            {
                return ImageSurface;
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void UserControl_SizeChanged(object sender,
		SizeChangedEventArgs e)
        {
            Init(false);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Init()
        {
            Init(true);
        }

        /// <summary>
        /// Initializes the specified clear.
        /// </summary>
        /// <param name="clear">if set to <c>true</c> [clear].</param>
        private void Init(bool clear)
        {
            // The sizes are truncated to int. A control with zero width or height has a zero-sized
            // surface.
            PixBitmap newSurface = PixBitmap.Create((int)this.ActualWidth,
			(int)this.ActualHeight);
            if (m_Surface != null)
            {
                if (!clear)
                {
                    // When resizing keeps the content, the old pixels are copied into the top-left
                    // of the new surface. A failed copy, such as when the new surface is smaller
                    // than the old, is ignored and leaves the new surface blank.
                    try
                    {
                        m_Surface.CopyPixels(
                            new Int32Rect(0, 0, m_Surface.PixelWidth, m_Surface.PixelHeight),
                            newSurface.Buffer, newSurface.BufferSize, newSurface.Stride);
                        newSurface.Invalidate();
                    }
                    catch { }
                }
                // The old surface is disposed only after its buffer has been copied.
                m_Surface.Dispose();
            }
            m_Surface = newSurface;

            // The Image must point at the new bitmap, or it keeps showing the disposed surface.
            ImageSurface.Source = Surface.BmpSource;
        }


        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            if (m_Surface != null)
            {
                m_Surface.Clear(0);
            }
            // SavePending is reset because clearing is treated as a state with nothing to save.
            SavePending = false;
        }

        /// <summary>
        /// Fills the specified c.
        /// </summary>
        /// <param name="c">The c.</param>
        public void Fill(Color c)
        {
            // The packing is ARGB with alpha in the high byte. This method needs the surface to
            // exist, unlike Clear and Invert.
            m_Surface.Clear((uint)((c.A << 24) | (c.R << 16) | (c.G << 8) | (c.B)));
        }

        /// <summary>
        /// Inverts this instance.
        /// </summary>
        public void Invert()
        {
            if (m_Surface != null)
            {
                m_Surface.Invert();
            }
        }

        /// <summary>
        /// Inverts the alpha.
        /// </summary>
        public void InvertAlpha()
        {
            if (m_Surface != null)
            {
                m_Surface.InvertAlpha();
            }
        }

        /// <summary>
        /// Fills the surface.
        /// </summary>
        /// <param name="bs">The bs.</param>
        public void FillSurface(BitmapSource bs)
        {
            // Same-size sources are copied into the existing buffer. Others replace the surface,
            // and ImageSurface.Source is pointed at the new bitmap.
            if (m_Surface.PixelHeight == bs.PixelHeight
			    && m_Surface.PixelWidth == bs.PixelWidth)
            {
                bs.CopyPixels(new Int32Rect(0, 0, bs.PixelWidth, bs.PixelHeight),
				m_Surface.Buffer, m_Surface.BufferSize, m_Surface.Stride);
            }
            else
            {
                PixBitmap oldSurface = m_Surface;
                m_Surface = PixBitmap.Create(bs);
                oldSurface.Dispose();
                ImageSurface.Source = m_Surface.BmpSource;
            }
        }

        #endregion


        #region Tools
        #region stencils


        /// <summary>
        /// Draws the stencil.
        /// </summary>
        /// <param name="pt">The pt.</param>
        unsafe private void DrawStencil(Point pt)
        {
            Vector tmpPoint = new Vector(pt.X, pt.Y);
            Vector tmpVector = tmpPoint - m_CurrentPoint;
            // The number of stencils per move is the distance divided by (BrushWidth / density).
            // For example, width 40 at density 4 gives one stencil per 10 pixels moved. Moves that
            // yield fewer than 1 return early and leave the anchor in place, so the distance keeps
            // building until enough has been moved.
            int count = (int)(tmpVector.Length / ((double)BrushWidth / (double)this.PopulationDensity));
            if (count < 1)
            {
                return;
            }
            m_PrePoint = m_CurrentPoint;
            m_CurrentPoint = tmpPoint;
            m_CurrentVector = tmpVector;

            for (int i = 0; i < count; i++)
            {
                // This requires Stencils to be set and non-empty. With null or an empty list,
                // Next(0,0) returns 0 and the indexer fails.
                int stencilIndex = m_Random.Next(0, Stencils.Count);
                FrameworkElement fe = Stencils[stencilIndex] as FrameworkElement;
                if (null == fe)
                {
                    continue;
                }
                fe.Opacity = (this.RandomizeOpacity) ? .2 + m_Random.NextDouble() * 0.8 : 1;
                // Stencils shrink as density rises. Density 1 gives BrushWidth, and density 10
                // gives BrushWidth/2. RandomizeSize then scales the size to between 50% and 99%.
                double stencilSize = (double)BrushWidth / (1 + System.Math.Log10((double)this.PopulationDensity));

                stencilSize *= (this.RandomizeSize) ? m_Random.Next(50, 100) / 100.0 : 1;
                // Stencils smaller than 4 pixels are skipped rather than rendered.
                if (stencilSize < 4)
                {
                    continue;
                }
                double scale = stencilSize / fe.Width;
                double angle = 0;
                // Positive infinity aligns the stencil with the stroke direction, and negative
                // infinity turns it 90 degrees across the stroke. Any finite value N picks a
                // random angle in [-N, N). Values of 0 or less mean no rotation.
                if (double.IsPositiveInfinity(RandomizeRotation))
                {
                    angle = Vector.AngleBetween(XAxis, m_CurrentVector);
                }
                else if (double.IsNegativeInfinity(RandomizeRotation))
                {
                    angle = Vector.AngleBetween(XAxis, m_CurrentVector) + 90;
                }
                else
                {
                    int rotVector = (int)RandomizeRotation;
                    angle = (rotVector > 0) ? m_Random.Next(-rotVector, rotVector) : 0;
                }

                // The render box is the size times about the square root of 2, so that a rotated
                // square stencil still fits inside it.
                double diameter = stencilSize * 1.42;
                // When location is randomized, stencils are placed on a circle around the pointer
                // whose radius is BrushWidth*|cos(size/BrushWidth*pi/2)|, so smaller stencils land
                // further out. Otherwise the offset is 1 pixel in a random direction.
                double distanceFromCenter = this.RandomizeLocation ?
                BrushWidth * System.Math.Abs(System.Math.Cos((stencilSize / BrushWidth * System.Math.PI) / 2)) : 1;
                double a = m_Random.Next(-180, 180) * System.Math.PI / 180.0;
                int left = (int)(m_CurrentPoint.X - (diameter / 2) + distanceFromCenter * System.Math.Cos(a));
                int top = (int)(m_CurrentPoint.Y - (diameter / 2) + distanceFromCenter * System.Math.Sin(a));
                int size = Convert.ToInt32(diameter);

                fe.RenderTransformOrigin = new Point(.5, .5);
                double fromXAxis = (diameter - fe.Width) / 2;
                TransformGroup tg = new TransformGroup();
				RotateTransform rt = new RotateTransform(angle);
				ScaleTransform st = new ScaleTransform(scale, scale, 0, 0);
                TranslateTransform tt = new TranslateTransform(fromXAxis, fromXAxis);
                // The order is scale, then rotate about the centre, then move into the middle of
                // the diameter box.
                tg.Children.Add(st);
                tg.Children.Add(rt);
                tg.Children.Add(tt);
                fe.RenderTransform = tg;
                if (this.RandomizeColor)
                {
                    m_HSBEffect.Hue = m_Random.Next(0, 360);
                    m_HSBEffect.Saturation = 1;
                    m_HSBEffect.Brightness = 1;
                    fe.Effect = m_HSBEffect;
                }
                else
                {
                    fe.Effect = null;
                }

                var element = new Rectangle();
                element.Width = element.Height = size;
                element.Fill = new VisualBrush(fe);

                // Needed to actually get it to render
                element.Measure(new Size(size, size));
                element.Arrange(new Rect(0, 0, size, size));

                RenderTargetBitmap buffer = new RenderTargetBitmap(
                size, size, 96d, 96d, PixelFormats.Pbgra32);
                buffer.Render(element);
                byte[] newData = new byte[size * size * 4];
                buffer.CopyPixels(new Int32Rect(0, 0, size, size), newData, size * 4, 0);

                fixed (byte* dest = &newData[0])
                {
                    ColorBgra* destPtr = (ColorBgra*)dest;
                    ColorBgra* oldPtr = (ColorBgra*)m_Surface.Buffer;
                    int arrLength = m_Surface.PixelHeight * m_Surface.PixelWidth;
                    for (int v = 0; v < size; v++)
                    {
                        for (int u = 0; u < size; u++)
                        {
                            short y = (short)(top + v);
                            short x = (short)(left + u);
                            int pos = y * m_Surface.PixelWidth + x;

                            if (pos < 0  || pos >= arrLength ||
                                y < 0    || x < 0            ||
                                y >= m_Surface.PixelHeight   ||
                                x >= m_Surface.PixelWidth)
                            {
                                continue;
                            }
                            if (m_UndoPoints != null)
                            {
                                if (!m_UndoPoints.ContainsKey(new ShortPoint(x, y)))
                                {
                                    m_UndoPoints[new ShortPoint(x, y)] = oldPtr[pos];
                                }
                            }
                            ColorBgra pix = destPtr[v * size + u];
                            // Pixels with zero alpha in the rendered stencil leave the surface
                            // unchanged. They are still recorded for undo, since the whole box was
                            // visited.
                            if (pix.A != 0)
                            {
                                oldPtr[pos] = ColorBgra.Blend(oldPtr[pos], pix, pix.A);
                            }
                        }
                    }
                }
            }

            // The surface is invalidated only once, after all stencils in this move are drawn.
            m_Surface.Invalidate();
        }
        #endregion

        #region line
        /// <summary>
        /// Draws the line.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <param name="bErase">if set to <c>true</c> [b erase].</param>
        unsafe private void DrawLine(Point p, bool bErase)
        {

            List<Point> points = new List<Point>();
            m_PrePoint = m_CurrentPoint;
            m_CurrentPoint = new Vector(p.X, p.Y);
            m_CurrentVector = m_CurrentPoint - m_PrePoint;

            // When the move has zero length, Normalize yields NaN components. That is harmless
            // here only because the stepping loop runs just when the length is at least the
            // interval, which is always 1 or more.
            Vector normalized = m_CurrentVector;
            normalized.Normalize();
            double intervals = BrushWidth / 8.0;
            if (intervals < 1.0)
            {
                intervals = 1.0;
            }
            // The path is sampled every BrushWidth/8 pixels, with a minimum of 1, so the dabs
            // overlap into a continuous stroke. For example, width 16 over a 10-pixel move places
            // dabs at 2, 4, 6, 8 and 10, and then p itself. Shorter moves paint only at p.
            if (m_CurrentVector.Length >= intervals)
            {
                double i = 0.0;
                while (i < m_CurrentVector.Length)
                {
                    // The stepping cursor lives in m_PrePoint, so after the loop that field no
                    // longer holds the segment start.
                    Vector step = m_PrePoint + normalized * intervals;
                    m_PrePoint = step;
                    points.Add(new Point(step.X, step.Y));
                    i += intervals;
                }
            }
            points.Add(p);

            // Dabs are BrushWidth by BrushWidth squares anchored at the point minus halfWidth.
            // Integer division means an odd width, such as 7, gives halfWidth 3. The mask then
            // covers the disc of radius halfWidth inside that square.
            int halfWidth = BrushWidth / 2;
            int arrLength = m_Surface.PixelHeight * m_Surface.PixelWidth;
            ColorBgra bgraCol = ColorBgra.FromColor(BrushColor);
            foreach (Point pnt in points)
            {

                var tmpCurrentPoint = new Vector(pnt.X, pnt.Y);
                m_CurrentPoint = tmpCurrentPoint;
                int top = (int)pnt.Y - halfWidth;
                int left = (int)pnt.X - halfWidth;

                ColorBgra* oldPtr = (ColorBgra*)m_Surface.Buffer;
                var sp = new ShortPoint(0, 0);
                for (int v = 0; v < BrushWidth; v++)
                {
                    for (int u = 0; u < BrushWidth; u++)
                    {
                        // The coordinates are truncated to short, the key type for undo entries.
                        // Coordinates above 32767 wrap negative and are then skipped by the bounds
                        // test.
                        short x = (short)(u + left);
                        short y = (short)(v + top);
                        // The linear index check alone is not enough, because x outside the row
                        // could wrap into a neighbouring row. The separate x and y tests prevent
                        // that.
                        int pos = y * m_Surface.PixelWidth + x;
                        if (pos < 0 || pos >= arrLength ||
                            x < 0 || y < 0 || y >= m_Surface.PixelHeight ||
                            x >= m_Surface.PixelWidth)
                        {
                            continue;
                        }
                        Vector pixVey = new Vector(x, y);
                        Vector distVec = pixVey - tmpCurrentPoint;
                        double dist = System.Math.Abs(distVec.Length);
                        int hardness = 100 - this.BrushStrength;
                        if (dist <= halfWidth)
                        {
                            // Strength S sets both the peak alpha and the size of the hard core.
                            // The outer (100-S)% of the radius fades linearly to 0. For example,
                            // with S=50 and halfWidth=10, pixels up to distance 5 get alpha 50,
                            // and a pixel at distance 7.5 gets 50*2.5/5 = 25. When S=100 the hard
                            // part is 0 and this branch never runs, so no division by zero occurs.
                            double hardPart = (double)hardness * (double)halfWidth / 100.0;
                            // The alpha never exceeds 100 out of 255 because BrushStrength is
                            // limited to 10..100. Even a full-strength dab is therefore partly
                            // transparent.
                            byte alp = (byte)this.BrushStrength;
                            if (dist > (halfWidth - hardPart))
                            {
                                alp = (byte)(alp * (System.Math.Abs(halfWidth - dist) / hardPart));
                            }
                            sp.X = x;
                            sp.Y = y;
                            // Only the first original colour of each pixel is kept for the stroke.
                            // Later overlapping dabs must not overwrite it, or undo would restore
                            // an intermediate colour.
                            if (m_UndoPoints != null && !m_UndoPoints.ContainsKey(sp))
                            {
                                m_UndoPoints[sp] = oldPtr[pos];
                            }                            

                            if (bErase)
                            {
                                // Erasing lowers only the alpha, clamped at 0, and leaves the
                                // colour channels as they were.
                                if (oldPtr[pos].A > alp)
                                {
                                    oldPtr[pos].A = (byte)(oldPtr[pos].A - alp);
                                }
                                else
                                {
                                    oldPtr[pos].A = 0;
                                }
                            }
                            else
                            {
                                oldPtr[pos] = ColorBgra.Blend(oldPtr[pos], bgraCol, alp);
                            }
                        }
                    }
                }
                // The surface is invalidated after each dab, not once per call, so long moves
                // repaint several times.
                m_Surface.Invalidate();
            }
        }
        #endregion 

        #endregion
        #region UI mouse handlers
        /// <summary>
        /// Handles the MouseDown event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            // A new dictionary per press collects the original colour of every pixel the stroke
            // touches. MouseUp packs it into StrokeAdded and then sets it to null.
            m_UndoPoints = new Dictionary<ShortPoint, ColorBgra>();
            m_CurrentPoint = new Vector(p.X, p.Y);
            m_CurrentVector = new Vector( 0, 0 );
            // A pre-point at negative infinity marks that no segment has been drawn yet. Only the
            // current point is meaningful at the start of a stroke.
            m_PrePoint = new Vector(double.NegativeInfinity, double.NegativeInfinity);
            b_IsDrawing = true;
            // Capturing the mouse keeps MouseMove and MouseUp arriving even when the pointer
            // leaves the control. The capture is released only in MouseUp.
            CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the MouseMove event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            if (b_IsDrawing)
            {
                // When the pointer is outside the control during a stroke, the anchor follows it
                // without drawing. Re-entering then starts a fresh segment rather than drawing a
                // line across the gap.
                if (this.IsMouseOver)
                {
                    // The minimum move is BrushWidth / 8, but never less than 1 pixel, the same
                    // spacing DrawLine uses. For example, width 40 needs a 5-pixel move before
                    // anything is painted, which throttles the per-pixel work.
                    var diff = new Vector(p.X, p.Y) - m_CurrentPoint;
                    double intervals = BrushWidth / 8.0;
                    if (intervals < 1.0)
                    {
                        intervals = 1.0;
                    }
                    if (diff.Length >= intervals)
                    {
                        if (IsEraseMode)
                        {
                            DrawLine(e.GetPosition(this), true);
                        }
                        else if (IsBrushMode)
                        {
                            DrawLine(e.GetPosition(this), false);
                        }
                        else if (IsStencilMode)
                        {
                            DrawStencil(e.GetPosition(this));
                        }

                    }
                }
                else
                {
                    m_CurrentPoint = new Vector(p.X, p.Y);
                    m_CurrentVector = new Vector(0, 0);
                    m_PrePoint = new Vector(double.NegativeInfinity, double.NegativeInfinity);   
                }
            }

            if (this.ToolCursor != null)
            {
                var tmpCursor = this.ToolCursor.Parent as UIElement;
                if (null != tmpCursor)
                {
                    // The cursor's parent element is moved so that the cursor is centred on the
                    // pointer. This happens whether or not a stroke is in progress.
                    tmpCursor.SlideTo(p.X - ToolCursor.Width / 2, p.Y - ToolCursor.Height / 2);
                }
            }
        }


        /// <summary>
        /// Handles the MouseUp event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A null dictionary means no press started on this control, for example a button
            // release that arrives without a matching MouseDown. In that case no stroke is
            // reported.
            if (null == m_UndoPoints)
            {
                return;
            }
            if (this.StrokeAdded != null)
            {
                this.StrokeAdded(this, new DrawingBoardStrokeAddedEventArgs(PackPoints(m_UndoPoints)));
            }
            // Clearing the dictionary here makes a second MouseUp return early. Because the draw
            // methods check for null, it also stops them from recording undo data outside a
            // stroke.
            m_UndoPoints = null;
            this.SavePending = true;
            b_IsDrawing = false;
            this.ReleaseMouseCapture();
        }
        #endregion

        #region Undo
        /// <summary>
        /// Occurs when [stroke added].
        /// </summary>
        public event EventHandler<DrawingBoardStrokeAddedEventArgs> StrokeAdded;

        /// <summary>
        /// Undoes the specified undo dat.
        /// </summary>
        /// <param name="undoDat">The undo dat.</param>
        /// <returns></returns>
        unsafe public byte[] Undo(byte[] undoDat)
        {
            // The returned buffer holds the pixels that this call overwrote, in the same packed
            // format. Feeding it back into Undo therefore reverses this call, which is how redo
            // works.
            var unPacked = UnPackPoints(undoDat);
            int arrLength = m_Surface.PixelHeight * m_Surface.PixelWidth;
            var origPoints = new Dictionary<ShortPoint, ColorBgra>();
            ColorBgra* destPtr = (ColorBgra*)m_Surface.Buffer;
            foreach (KeyValuePair<ShortPoint, ColorBgra> point in unPacked)
            {
                short x = point.Key.X; short y = point.Key.Y;
                int pos = y * m_Surface.PixelWidth + x;
                // The packed data may come from a surface of a different size, since the surface
                // is resized on SizeChanged. Points outside the current bitmap are skipped and are
                // left out of the returned redo data.
                if (pos < 0 || pos >= arrLength ||
                    x < 0 || y < 0 || y >= m_Surface.PixelHeight ||
                    x >= m_Surface.PixelWidth)
                {
                    continue;
                }
                origPoints[point.Key] = destPtr[pos];
                destPtr[pos] = point.Value;
            }
            m_Surface.Invalidate();
            return PackPoints(origPoints);
        }

        /// <summary>
        /// Packs the points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns></returns>
        private byte[] PackPoints(Dictionary<ShortPoint, ColorBgra> points)
        {
            // Each entry takes 8 bytes: four coordinate bytes from ShortPoint followed by the
            // pixel's B, G, R and A. UnPackPoints reads the same layout in the same order, so the
            // two methods must always be changed together. An empty dictionary yields an empty
            // array.
            byte[] buf = new byte[points.Count * 8];
            int index = 0;
            foreach (KeyValuePair<ShortPoint, ColorBgra> point in points)
            {
                ShortPoint sp = point.Key;
                ColorBgra bgra = point.Value;
                buf[index++] = sp.b0;
                buf[index++] = sp.b1;
                buf[index++] = sp.b2;
                buf[index++] = sp.b3;
                buf[index++] = bgra.B;
                buf[index++] = bgra.G;
                buf[index++] = bgra.R;
                buf[index++] = bgra.A;
            }
            return buf;
        }

        /// <summary>
        /// UNs the pack points.
        /// </summary>
        /// <param name="buf">The buf.</param>
        /// <returns></returns>
        private Dictionary<ShortPoint, ColorBgra> UnPackPoints(byte[] buf)
        {
            // A null buffer, or one whose length is not a multiple of the 8-byte entry size, is
            // rejected. An empty array is accepted and yields an empty dictionary. A buffer
            // holding the same point twice throws from Add.
            if (buf == null || buf.Length % 8 != 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            Dictionary<ShortPoint, ColorBgra> rtn = new Dictionary<ShortPoint, ColorBgra>();
            for (int i = 0; i < buf.Length; i += 8)
            {
                ShortPoint sp = new ShortPoint();
                ColorBgra bgra = new ColorBgra();
                sp.b0 = buf[i];
                sp.b1 = buf[i + 1];
                sp.b2 = buf[i + 2];
                sp.b3 = buf[i + 3];
                bgra.B = buf[i + 4];
                bgra.G = buf[i + 5];
                bgra.R = buf[i + 6];
                bgra.A = buf[i + 7];
                rtn.Add(sp, bgra);
            }
            return rtn;
        }
        #endregion
    }
}
