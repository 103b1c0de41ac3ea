using System.Windows.Controls;

namespace WelnoTix.UIControls
{
    /// <summary>
    /// Frame around a single piece of content, such as the print preview; its border comes from
    /// the UserControl template.
    /// </summary>
    public class UCAdorner : UserControl
    {
        public UCAdorner() : base() { }
    }
}
