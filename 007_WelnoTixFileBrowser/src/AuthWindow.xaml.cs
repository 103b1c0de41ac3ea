/*
 * Hosts a WebBrowser defined in the window's markup and exposes it read-only so other code can
 * navigate it.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelnoTix.FileBrowser
{
  /// <summary>
  /// Interaction logic for AuthWindow.xaml
  /// </summary>
  public partial class AuthWindow : Window
  {
    public WebBrowser AuthBrowserControl { get { return wbAuthBrowser; } }

    public AuthWindow()
    {
      InitializeComponent();
    }
  }
}
