/*
 * A maximized window that shows an amazified image either alone or beside its original. Arrow keys
 * or a mouse button release switch between the two layouts, and any other key, a double-click or a
 * right-button press closes it. Show loads both images, toggles the layout and maximizes the
 * window, while HideWindow clears the images and closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Amazifier
{
    public partial class FullScreenViewer : Window
    {
        public FullScreenViewer()
        {
            InitializeComponent();
        }

        public void Show(BitmapSource old, BitmapSource amazified, bool showOld)
        {
            AmazifiedImage.Source = amazified;
            BeforeImage.Source = old;
 
            // Toggling flips whatever layout is current: if BeforeImage is collapsed when Show
            // runs, the window opens side by side, otherwise with the amazified image alone.
            ToggleMode();

            this.Visibility = System.Windows.Visibility.Visible;
            this.WindowState = WindowState.Maximized;
        }

        public void HideWindow()
        {
            // Clearing both sources before Close drops the window's references to the bitmaps.
            AmazifiedImage.Source = null;
            BeforeImage.Source = null;
            this.Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
                ToggleMode();
            else
            HideWindow();

        }

        private void Window_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HideWindow();
        }

        private void LayoutRoot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ToggleMode();
        }

        private void LayoutRoot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideWindow();
        }

    
        private void ToggleMode()
        {
            // BeforeImage's visibility is the only record of the current mode, so both layout
            // methods must keep it in step.
            if (BeforeImage.Visibility == Visibility.Collapsed)
                ShowMode(true);
            else
                ShowMode(false);
        }

        private void ShowMode(bool showOld)
        {
            if (showOld)
                GotoStateBeforeAfter();
            else
                GotoStateFullScreen();
        }

        private void GotoStateBeforeAfter()
        {
            BeforeImage.Visibility = Visibility.Visible;
            // Side by side, the amazified image takes column 1 alone with a margin, leaving column
            // 0 free.
            AmazifiedImage.SetValue(Grid.ColumnProperty, 1);
            AmazifiedImage.SetValue(Grid.ColumnSpanProperty, 1);
            AmazifiedImage.Margin = new Thickness(16, 60, 16, 60);
            tbAmazified.Visibility = Visibility.Visible;
            tbBefore.Visibility = Visibility.Visible;
        }

        private void GotoStateFullScreen()
        {
            BeforeImage.Visibility = Visibility.Collapsed;
            AmazifiedImage.SetValue(Grid.ColumnProperty, 0);
            // Spanning both columns with zero margin lets the amazified image take the whole grid
            // width that the other mode splits.
            AmazifiedImage.SetValue(Grid.ColumnSpanProperty, 2);
            AmazifiedImage.Margin = new Thickness(0);
            tbAmazified.Visibility = Visibility.Collapsed;
            tbBefore.Visibility = Visibility.Collapsed;
            AmazifiedImage.Visibility = Visibility.Visible;
        }
    }
}
