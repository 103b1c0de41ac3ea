/*
 * Window whose content comes entirely from its XAML markup.
 */
namespace Amazifier
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            this.InitializeComponent();
        }
    }
}
