/*
 * Displays a crop rectangle's pixel size and keeps its handles, borders and strokes at a fixed
 * visual weight as the zoom changes. The host reports the size through SizeChanged, which writes
 * the rounded stored width and height into the two size labels. It reports the zoom through
 * SetZoom, which refreshes the labels and applies the inverse of the zoom to the corners, labels,
 * border strokes, border margins and the eight path strokes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WelnoTix.UIControls;


namespace WelnoTix.UIControls.Adorners.Frames
{
    public partial class CropFrame : Grid, IAdornerFrame
    {
        private double _width;
        private double _height;
        private double _zoom = 1;

        public CropFrame()
        {
            InitializeComponent();
        }

        #region IAdornerFrame Members

        public void Attached()
        {
            
        }

        public void Detached()
        {
          
        }

        public void SizeChanged(double newWidth, double newHeight)
        {
            _width = newWidth;
            _height = newHeight;
            UpdateText();
        }

        #endregion
        private void UpdateText()
        {
            // Math.Round uses banker's rounding by default, so 199.6 x 100.5 becomes "200 x 100";
            // the size is shown without dividing by the zoom.
            String s = String.Format("{0} x {1}", (int)Math.Round(_width), (int)Math.Round(_height));

            textSize1.Text = s;
            textSize2.Text = s;
        }


        public void SetZoom(double newZoomLevel)
        {
            _zoom = newZoomLevel;

            UpdateText();

            // Inverse of the zoom level: zoom 2 gives 0.5 and zoom 0.5 gives 2; as a double
            // division, a zoom of 0 yields infinity.
            double scale = 1 / newZoomLevel;


            // The four corner elements use 0.5, 0.5 as the trailing point arguments, while both
            // text blocks below use 0, 1.
            UIUtils.SetScaleTransform(tl, scale, scale, 0.5d, 0.5d, true); 
            UIUtils.SetScaleTransform(tr, scale, scale, 0.5d, 0.5d, true);
            UIUtils.SetScaleTransform(br, scale, scale, 0.5d, 0.5d, true);
            UIUtils.SetScaleTransform(bl, scale, scale, 0.5d, 0.5d, true);
            UIUtils.SetScaleTransform(textSize1, scale, scale, 0, 1d, true);
            UIUtils.SetScaleTransform(textSize2, scale, scale, 0, 1d, true);
           
            bdr1.StrokeThickness = scale;
            bdr2.StrokeThickness = scale;
            // Negative margins push the borders outward by one and two stroke widths, so at scale
            // 0.5 bdr1 extends 0.5 and bdr2 extends 1.0 beyond the frame edge.
            bdr1.Margin = new Thickness(-scale);
            bdr2.Margin = new Thickness(-2 * scale);

            p1.StrokeThickness = scale;
            p2.StrokeThickness = scale;
            p3.StrokeThickness = scale;
            p4.StrokeThickness = scale;
            p5.StrokeThickness = scale;
            p6.StrokeThickness = scale;
            p7.StrokeThickness = scale;
            p8.StrokeThickness = scale;
            
        }
    }
}
