using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
 
namespace WelnoTix.UIControls
{
    /// <summary>
    /// Rating control of the application, derived from the toolkit's Rating control.
    /// </summary>
    public class PixRating : Rating
    {
        /// <summary>
        /// Adds no behaviour of its own beyond the base Rating control.
        /// </summary>
        public PixRating()
        {
        }
    }
}
