/*
 * Shows one of several tool cursor visuals chosen by a ToolMode string, and holds the colour,
 * stencil brush, texture and size that a tool cursor uses. Each dependency property has a change
 * callback that writes the new value back through the matching CLR setter, so a value set by
 * binding or styling passes through the same code as one set in code. Only ToolMode's setter does
 * extra work: it collapses all cursor visuals, matches the lowercased mode against keywords in a
 * fixed order, shows one visual and stores a canonical keyword.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelnoTix.UIControls
{
    public partial class CustomCursor : UserControl
    {
        public CustomCursor()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// The property is registered with CustomCursor as owner, so the cast holds. Writing the
        /// same value back does not change the effective value, so WPF raises no second callback
        /// and the round trip ends here.
        /// </summary>
        private static void OnToolBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomCursor cCursor = d as CustomCursor;
            cCursor.ToolBrush = (Color)e.NewValue;
        }

        private static void OnToolStencilBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomCursor cCursor = d as CustomCursor;
            cCursor.ToolStencilBrush = (Brush)e.NewValue;
        }

        /// <summary>
        /// This callback runs the ToolMode setter, the only place the cursor visuals are switched,
        /// even when the value came from a binding. The setter then stores the canonical keyword,
        /// which can start one more callback with that keyword; that pass gives the same result and
        /// stops.
        /// </summary>
        private static void OnToolModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomCursor cCursor = d as CustomCursor;
            cCursor.ToolMode = (string)e.NewValue;
        }

        private static void OnToolTextureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomCursor cCursor = d as CustomCursor;
            cCursor.ToolTexture = (Brush)e.NewValue;
        }

        private static void OnToolSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomCursor cCursor = d as CustomCursor;
            cCursor.ToolSize = (double)e.NewValue;
        }

        private static readonly DependencyProperty ToolBrushProperty = DependencyProperty.Register("ToolBrush", typeof(Color), typeof(CustomCursor),
            new PropertyMetadata(new PropertyChangedCallback(OnToolBrushChanged)));

        private static readonly DependencyProperty ToolStencilBrushProperty = DependencyProperty.Register("ToolStencilBrush", typeof(Brush), typeof(CustomCursor),
            new PropertyMetadata(new PropertyChangedCallback(OnToolStencilBrushChanged)));

        /// <summary>
        /// Registered without a default, so ToolMode reads null until set; the setter treats null
        /// as an empty string.
        /// </summary>
        private static readonly DependencyProperty ToolModeProperty = DependencyProperty.Register("ToolMode", typeof(string), typeof(CustomCursor),
            new PropertyMetadata(new PropertyChangedCallback(OnToolModeChanged)));

        private static readonly DependencyProperty ToolTextureProperty = DependencyProperty.Register("ToolTexture", typeof(Brush), typeof(CustomCursor),
            new PropertyMetadata(new PropertyChangedCallback(OnToolTextureChanged)));

        /// <summary>
        /// No default is given here either, so ToolSize reads 0.0 until set.
        /// </summary>
        private static readonly DependencyProperty ToolSizeProperty = DependencyProperty.Register("ToolSize", typeof(double), typeof(CustomCursor),
            new PropertyMetadata(new PropertyChangedCallback(OnToolSizeChanged)));

        /// <summary>
        /// Holds a Color, not a Brush; the registered type is Color, so assigning a Brush fails the
        /// type check.
        /// </summary>
        public Color ToolBrush
        {
            get { return (Color)GetValue(ToolBrushProperty); }
            set { SetValue(ToolBrushProperty, value); }
        }

        public Brush ToolStencilBrush
        {
            get { return (Brush)GetValue(ToolStencilBrushProperty); }
            set { SetValue(ToolStencilBrushProperty, value); }
        }

        public string ToolMode
        {
            get { return (string)GetValue(ToolModeProperty); }
            set
            {
                // All visuals are collapsed first so that at most one is visible after the match
                // below. When no keyword matches, every visual stays collapsed and nothing is
                // written back to the property.
                EraserCursor.Visibility = System.Windows.Visibility.Collapsed;
                BrushCursor.Visibility = System.Windows.Visibility.Collapsed;
                StencilCursor.Visibility = System.Windows.Visibility.Collapsed;
                RedEyeCursor.Visibility = System.Windows.Visibility.Collapsed;
                WhitenCursor.Visibility = System.Windows.Visibility.Collapsed;
                ScratchRemoverCursor.Visibility = System.Windows.Visibility.Collapsed;
                EyeColorCursor.Visibility = System.Windows.Visibility.Collapsed;
                SprayCanCursor.Visibility = System.Windows.Visibility.Collapsed;
                LipStickCursor.Visibility = System.Windows.Visibility.Collapsed;
                PowdererCursor.Visibility = System.Windows.Visibility.Collapsed;

                string toolMode = value ?? string.Empty;

                //mode convert to ui element name
                toolMode = toolMode.ToLowerInvariant();
                // Matching is by substring and the first hit wins, so order matters: "BrushEraser"
                // lowers to "brusheraser" and shows the brush cursor, not the eraser. Example:
                // "EraserTool" becomes "erasertool", contains "erase", shows EraserCursor and
                // stores "erase".
                if (toolMode.Contains("brush"))
                {
                    BrushCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "brush");
                }
                else if (toolMode.Contains("stencil"))
                {
                    StencilCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "stencil");
                }
                else if (toolMode.Contains("erase"))
                {
                    EraserCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "erase");
                }
                else if (toolMode.Contains("redeye"))
                {
                    RedEyeCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "redeye");
                }
                else if (toolMode.Contains("whiten"))
                {
                    WhitenCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "whiten");
                }
                else if (toolMode.Contains("scratch"))
                {
                    ScratchRemoverCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "scratch");
                }
                else if (toolMode.Contains("smoother"))
                {
                    // The smoother mode reuses the scratch remover visual but stores its own
                    // keyword, "smoother".
                    ScratchRemoverCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "smoother");
                }
                else if (toolMode.Contains("eyecolor"))
                {
                    EyeColorCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "eyecolor");
                }
                else if (toolMode.Contains("spraycan"))
                {
                    SprayCanCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "spraycan");
                }
                else if (toolMode.Contains("lipstick"))
                {
                    LipStickCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "lipstick");
                }
                else if (toolMode.Contains("powderer"))
                {
                    PowdererCursor.Visibility = System.Windows.Visibility.Visible;
                    SetValue(ToolModeProperty, "powderer");
                }
            }
        }

        public Brush ToolTexture
        {
            get { return (Brush)GetValue(ToolTextureProperty); }
            set { SetValue(ToolTextureProperty, value); }
        }

        public double ToolSize
        {
            get { return (double)GetValue(ToolSizeProperty); }
            set { SetValue(ToolSizeProperty, value); }
        }
    }
}
