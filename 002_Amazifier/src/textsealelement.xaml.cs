/*
 * Wraps a supplied visual, takes its text colour from the visual's encoded name, and asks the host
 * editor to select it when clicked; named text parts are looked up inside the wrapped child.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace Amazifier
{
    public partial class TextSealElement : PixElement
    {
        /// <summary>
        /// Null when the wrapped child is not a FrameworkElement or has no element named Text1 in
        /// its scope; Text2 and Text3 work the same way.
        /// </summary>
        public FrameworkElement Text1 { get { FrameworkElement fe = Content.Child as FrameworkElement; if (fe == null) { return null; } else { return fe.FindName("Text1") as FrameworkElement; } } }
        public FrameworkElement Text2 { get { FrameworkElement fe = Content.Child as FrameworkElement; if (fe == null) { return null; } else { return fe.FindName("Text2") as FrameworkElement; } } }
        public FrameworkElement Text3 { get { FrameworkElement fe = Content.Child as FrameworkElement; if (fe == null) { return null; } else { return fe.FindName("Text3") as FrameworkElement; } } }
        /// <summary>
        /// Also null when the named part exists but is not a TextBlock.
        /// </summary>
        public TextBlock TextBlock1 { get { return Text1 as TextBlock; } }
        public TextBlock TextBlock2 { get { return Text2 as TextBlock; } }
        public TextBlock TextBlock3 { get { return Text3 as TextBlock; } }

        public TextSealElement()
        {
            InitializeComponent();
        }

        public TextSealElement(UIElement s)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which builds the Content element from XAML.
            Content.Child = s;

            if (s is FrameworkElement)
            {
                FrameworkElement fe = (FrameworkElement)s;
                string n = fe.Name;
                if (!string.IsNullOrEmpty(n))
                {
                    // A name like Seal_Foreground255000128064 yields A=255, R=0, G=128, B=64; a
                    // later valid Foreground piece overrides an earlier one.
                    foreach (string namePart in n.Split('_'))
                    {
                        // A piece that is too short, holds non-digits or has a field above 255
                        // throws and is skipped, leaving Foreground unchanged.
                        try
                        {
                            if (namePart.StartsWith("Foreground"))
                            {
                                string colorStr = namePart.Substring(10);
                                System.Windows.Media.Color c = System.Windows.Media.Color.FromArgb(byte.Parse(colorStr.Substring(0, 3)), byte.Parse(colorStr.Substring(3, 3)), byte.Parse(colorStr.Substring(6, 3)), byte.Parse(colorStr.Substring(9, 3)));
                                this.Foreground = new SolidColorBrush(c);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        private void TextSeal_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TextSeal_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Marked handled so the press stops bubbling to ancestors.
        /// </summary>
        private void TextSeal_MouseLBDown(object sender, MouseButtonEventArgs e)
        {
            this.Host.SelectPixElement(this);
            e.Handled = true;
        }

        /// <summary>
        /// Selects without marking handled, so the event keeps routing.
        /// </summary>
        private void TextSeal_MouseRBDown(object sender, MouseButtonEventArgs e)
        {
            this.Host.SelectPixElement(this);
        }
    }
}
