/*
 * Glass-style adorner frame whose only active callback is SetZoom, which keeps its border the same
 * on-screen thickness as zoom changes; attach, detach and size changes do nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelnoTix.UIControls.Adorners.Frames
{
    public partial class GlassFrame : UserControl, IAdornerFrame
    {
        public GlassFrame()
        {
            InitializeComponent();
        }

        public void SizeChanged(double newWidth, double newHeight)
        {
        
        }

        public void Attached()
        {
            
        }

        public void Detached()
        {

        }

        public void SetZoom(double newZoomLevel)
        {
            double zoom = 1 / newZoomLevel;
            // Thickness is six divided by zoom: at zoom 2 it is 1/2 * 6 = 3, giving a border of 3
            // and a margin of -3, so the border extends outside the frame's slot by the same
            // amount.
            double zoom2 = 3 * 2 * zoom;
            borderAdorner.BorderThickness = new Thickness(zoom2);
            borderAdorner.Margin = new Thickness(-zoom2);
        }
    }
}
