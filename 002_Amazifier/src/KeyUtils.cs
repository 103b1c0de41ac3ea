using System.Windows.Input;

namespace Amazifier
{
    /// <summary>
    /// Key classes used to filter typing in numeric and list controls.
    /// </summary>
    public static class KeyUtils
    {
        public static bool IsNumber(Key k)
        {
            // Each range check relies on D0 to D9 and NumPad0 to NumPad9 being contiguous in the
            // Key enum. Top-row and keypad digits are separate keys.
            return (k >= Key.D0 && k <= Key.D9) || (k >= Key.NumPad0 && k <= Key.NumPad9);
        }

        public static bool IsAlpha(Key k)
        {
            // Letters are matched by key only, so shift state is not considered.
            return k >= Key.A && k <= Key.Z;
        }

        public static bool IsActionKey(Key k)
        {
            return k == Key.Return || k == Key.Execute || k == Key.Tab || k == Key.Escape;
        }

        public static bool IsMovementKey(Key k)
        {
            return k == Key.Left || k == Key.Right || k == Key.Up || k == Key.Down
                || k == Key.Home || k == Key.End || k == Key.PageUp || k == Key.PageDown;
        }

        public static bool IsTextEditingKey(Key k)
        {
            return k == Key.Back || k == Key.Delete || k == Key.Insert;
        }
    }
}
