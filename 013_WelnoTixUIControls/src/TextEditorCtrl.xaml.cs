/*
 * Rich-text editor with a pop-up colour picker: the colour button shows the picker, and when the
 * pointer leaves the picker it is hidden and its colour becomes the text foreground.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WelnoTix.Base;
using Color = System.Windows.Media.Color;

namespace WelnoTix.UIControls
{
    public partial class TextEditorCtrl : UserControl
    {
        public TextEditorCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the colour the picker already holds, before the user picks a new one, and only
        /// when the selection has text; an empty selection is left alone here.
        /// </summary>
        private void btn_FontColor_Click(object sender, RoutedEventArgs e)
        {
            colorPicker.Visibility = Visibility.Visible;

            TextSelection tr = rtbText.Selection;
            if (tr.Text != "")
            {
                Color color = colorPicker.SelectedColor;
                tr.ApplyPropertyValue(
                   TextElement.ForegroundProperty,
                   new SolidColorBrush(color));
            }
        }

        /// <summary>
        /// Once the picker is hidden, its colour goes to the selected text, or to the whole
        /// document from ContentStart to ContentEnd when the selection is empty.
        /// </summary>
        private void colorPicker_MouseLeave(object sender, MouseEventArgs e)
        {
            colorPicker.Visibility = Visibility.Hidden;

            Color color = colorPicker.SelectedColor;

            TextSelection tr = rtbText.Selection;
            if (tr.Text != "")
            {
                tr.ApplyPropertyValue(
                   TextElement.ForegroundProperty,
                   new SolidColorBrush(color));
            }
            else
            {
                TextRange tr_all = new TextRange(
                   rtbText.Document.ContentStart,
                   rtbText.Document.ContentEnd);
                tr_all.ApplyPropertyValue(
                   TextElement.ForegroundProperty,
                   new SolidColorBrush(color));
            }
        }
    }
}
