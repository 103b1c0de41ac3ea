/*
 * Draws the selection frame for a sticker and keeps its corner handles and borders at a fixed
 * on-screen size by counter-scaling them against the zoom level; size and zoom are stored as they
 * arrive.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelnoTix.UIControls.Adorners.Frames
{
    /// <summary>
    /// StickerFrame.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class StickerFrame : Grid, IAdornerFrame
    {
        private double _width;
        private double _height;
        private double _zoom = 1.0;

        public StickerFrame()
        {
            InitializeComponent();
        }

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
        }

        public void SetZoom(double newZoomLevel)
        {
            _zoom = newZoomLevel;
            // Example: zoom 2 gives scale 0.5, so the four corner elements draw at half size, bdr1
            // gets thickness 0.5 and margin -0.5, and bdr2 gets margin -1, sitting just outside
            // bdr1.
            double scale = 1.0 / newZoomLevel;

            UIUtils.SetScaleTransform(tl, scale, scale, 0.5, 0.5, true);
            UIUtils.SetScaleTransform(tr, scale, scale, 0.5, 0.5, true);
            UIUtils.SetScaleTransform(br, scale, scale, 0.5, 0.5, true);
            UIUtils.SetScaleTransform(bl, scale, scale, 0.5, 0.5, true);

            this.bdr1.StrokeThickness = scale;
            this.bdr2.StrokeThickness = scale;
            this.bdr1.Margin = new Thickness(-scale);
            this.bdr2.Margin = new Thickness(-2 * scale);
        }
    }
}
