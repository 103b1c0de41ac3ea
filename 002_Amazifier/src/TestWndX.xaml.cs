using System.Windows;
using System.Windows.Controls;

namespace Amazifier
{
    /// <summary>
    /// Interaction logic for TestWndX.xaml
    /// </summary>
    public partial class TestWndX : Window
    {
        /// <summary>
        /// Only loads the XAML; the named shapes and gradient stops get no values set from code
        /// here.
        /// </summary>
        public TestWndX()
        {
            InitializeComponent();
        }
    }
}
