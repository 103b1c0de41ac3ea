/*
 * A user control whose code-behind does nothing beyond loading its markup in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace Amazifier
{
    public partial class TemplateBuilder : UserControl
    {
        public TemplateBuilder()
        {
            InitializeComponent();
        }
    }
}
