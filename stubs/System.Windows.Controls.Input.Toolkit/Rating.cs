// Stand-in for the toolkit's Rating control, the base of PixRating. The callers use only its
// constructor, so it is a plain control.

namespace System.Windows.Controls
{
    public class Rating : Control
    {
    }
}
