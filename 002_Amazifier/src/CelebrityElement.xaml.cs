/*
 * A picture element placed on the editor surface; pressing the left mouse button on it asks its
 * host to select it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WelnoTix.Base;
using WelnoTix.Imaging;
using Amazifier.Properties;
using System.Windows.Media.Effects;
using Amazifier;

namespace Amazifier
{
    public partial class CelebrityElement : PixElement
    {
        public CelebrityElement()
        {
            InitializeComponent();
        }

        private void Celebrity_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
 
           }

        private void Celebrity_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void MouseLBDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it bubbling to parent elements, so containers
            // underneath don't also react to the same press.
            Host.SelectPixElement(this);
            e.Handled = true;
        }

        private void Celebrity_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }

}
