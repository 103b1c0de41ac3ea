/*
 * A user control whose code only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using WelnoTix.Base;
using WelnoTix.Imaging;

namespace WelnoTix.UIControls
{
    public partial class AppMsgCtrl : UserControl
    {
        public AppMsgCtrl()
        {
            InitializeComponent();
        }
    }
}
