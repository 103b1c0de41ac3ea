/*
 * Point-style adorner frame built on a Grid with content from its XAML; every IAdornerFrame
 * callback is empty, so attach, detach, zoom and resize leave it unchanged.
 */
using System.Windows.Controls;

namespace WelnoTix.UIControls.Adorners.Frames
{
    public partial class PointFrame : Grid, IAdornerFrame
    {
        public PointFrame()
        {
            InitializeComponent();
        }

        public void Attached()
        {
        }

        public void Detached()
        {
        }

        public void SetZoom(double newZoomLevel)
        {
        }

        public void SizeChanged(double newWidth, double newHeight)
        {
            
        }
    }
}
