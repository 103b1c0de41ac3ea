using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WelnoTix.UIControls
{
    /// <summary>
    /// Draws its Text one character after another along a circular arc, each character turned to
    /// the arc's direction at its place, in the inherited font and foreground. The arc lies left
    /// of and below the control's origin, so the text hangs into the corner where the control's
    /// canvas is anchored.
    /// </summary>
    public class TextOnPathControl : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextOnPathControl),
            new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        // Three quarters of a circle of radius 50 around (-60,60), from its lower left over the top
        // to its lower right.
        private const double ArcLength = 1.5 * Math.PI * 50;
        private static readonly PathGeometry m_Path =
            PathGeometry.CreateFromGeometry(Geometry.Parse("M -95.36,95.36 A 50,50 0 1 1 -24.64,95.36"));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            string text = this.Text;
            if (String.IsNullOrEmpty(text))
                return;

            Typeface face = new Typeface(TextElement.GetFontFamily(this), TextElement.GetFontStyle(this),
                TextElement.GetFontWeight(this), TextElement.GetFontStretch(this));
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            double offset = 0;

            foreach (char c in text)
            {
                FormattedText ft = new FormattedText(c.ToString(), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    face, TextElement.GetFontSize(this), TextElement.GetForeground(this), pixelsPerDip);

                // Characters that do not fit on the arc are left out.
                double middle = offset + ft.WidthIncludingTrailingWhitespace / 2;
                if (middle > ArcLength)
                    break;

                Point pos, tangent;
                m_Path.GetPointAtFractionLength(middle / ArcLength, out pos, out tangent);

                // The character stands on the arc: its baseline centre is placed on the point.
                dc.PushTransform(new RotateTransform(Math.Atan2(tangent.Y, tangent.X) * 180 / Math.PI, pos.X, pos.Y));
                dc.DrawText(ft, new Point(pos.X - ft.WidthIncludingTrailingWhitespace / 2, pos.Y - ft.Baseline));
                dc.Pop();

                offset += ft.WidthIncludingTrailingWhitespace;
            }
        }
    }
}
