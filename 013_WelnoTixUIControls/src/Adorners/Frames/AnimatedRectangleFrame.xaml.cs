/*
 * Provides a Grid, built from its XAML markup, that serves as an IAdornerFrame; size-change,
 * attach, detach and zoom notifications leave it unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using WelnoTix.UIControls.Adorners;
using WelnoTix.UIControls.Adorners.Frames;

namespace WelnoTix.UIControls.Adorners.Frames
{
    public partial class AnimatedRectangleFrame : Grid, IAdornerFrame
    {
        public AnimatedRectangleFrame()
        {
            // Loads the companion XAML markup, which builds the frame's visual content; without
            // this call the grid stays empty.
            InitializeComponent();
        }

        #region IAdornerFrame Members



        public void SizeChanged( double newWidth, double newHeight )
        {
        }

        public void Attached()
        {
        }

        public void Detached()
        {
        }

        public void SetZoom( double newZoomLevel )
        { 
        
        }

        #endregion
    }
}
