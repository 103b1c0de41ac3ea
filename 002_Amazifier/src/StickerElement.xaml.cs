/*
 * A selectable sticker that wraps a UI element. It reads styling options from the wrapped
 * element's Name, and a left click selects it in its host. Name segments are separated by '_' and
 * each one is parsed on its own, so a bad segment does not stop the others.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Amazifier
{
    public partial class StickerElement : PixElement
    {
        public StickerElement()
        {
            InitializeComponent();
        }

        public StickerElement(UIElement s)
        {
            InitializeComponent();
            Content.Child = s;

            FrameworkElement fe = s as FrameworkElement;
            if (fe == null)
                return;

            string name = fe.Name;

            // An empty name yields one empty segment, so no option is applied.
            string[] opts = name.Split('_');
            foreach (string opt in opts)
            {
                try
                {
                    if (opt.StartsWith("Foreground"))
                    {
                        // The 12 characters after "Foreground" are four 3-digit values for A, R,
                        // G, B. For example "Foreground255000128064" gives A=255, R=0, G=128,
                        // B=64. Any characters after the first 12 are ignored, and a later
                        // Foreground segment overrides an earlier one.
                        string f = opt.Substring(10);
                        Color c = Color.FromArgb(Byte.Parse(f.Substring(0, 3)), Byte.Parse(f.Substring(3, 3)),
                            Byte.Parse(f.Substring(6, 3)), Byte.Parse(f.Substring(9, 3)));
                        Foreground = new SolidColorBrush(c);
                    }
                }
                catch
                {
                }

            }
        }

        private void Sticker_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void Sticker_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Sticker_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void MouseLBDown(object sender, MouseButtonEventArgs e)
        {
            this.Host.SelectPixElement(this);
            // Marking the event handled keeps enclosing elements from also handling the same
            // click.
            e.Handled = true;
        }
    }
}
