/*
 * Shows a text frame's size divided by the current zoom in two identical labels. SizeChanged
 * stores the reported dimensions and SetZoom stores the zoom; both then re-render the label text.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using WelnoTix.UIControls;

namespace WelnoTix.UIControls.Adorners.Frames
{
    public partial class TextFrame : Grid, IAdornerFrame
    {
        private double _width;
        private double _height;
        private double _zoom = 1;

        public TextFrame()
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
            // Divides before rounding, so a 300 x 151 frame at zoom 1.5 reads "200 x 101" (100.67
            // rounds up); _zoom starts at 1, so the text is unscaled until SetZoom is called.
            String s = String.Format("{0} x {1}",
                                 (int)Math.Round(_width / _zoom),
                                 (int)Math.Round(_height / _zoom));

            textSize1.Text = s;
            textSize2.Text = s;
        }

         public void SetZoom(double newZoomLevel)
         {
             _zoom = newZoomLevel;
             UpdateText();
         }
    }
}
