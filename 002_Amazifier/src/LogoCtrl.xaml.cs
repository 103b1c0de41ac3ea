using System.Windows.Controls;

namespace Amazifier
{
    public partial class LogoCtrl : UserControl
    {
        /// <summary>
        /// Hosts the logo visual defined in the control's markup.
        /// </summary>
        public LogoCtrl()
        {
            InitializeComponent();
        }
    }
}
