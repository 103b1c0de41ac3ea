using System.Windows;
using System.Windows.Controls;

namespace WelnoTix.UIControls
{
    /// <summary>
    /// A slider with its value shown beside it in DisplayFormat (a numeric format string such as
    /// "0" or "0%"). ValueChanged fires on every change, from the user or from code.
    /// </summary>
    public class PixNumericSlider : UserControl
    {
        public delegate void ValueChangedHandler(double newValue);
        public event ValueChangedHandler ValueChanged;

        private Slider m_Slider = new Slider();
        private TextBlock m_ValueText = new TextBlock();
        private string m_DisplayFormat = "0";

        public PixNumericSlider()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            m_Slider.VerticalAlignment = VerticalAlignment.Center;
            m_Slider.ValueChanged += Slider_ValueChanged;
            m_ValueText.MinWidth = 32;
            m_ValueText.Margin = new Thickness(4, 0, 0, 0);
            m_ValueText.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(m_ValueText, 1);

            grid.Children.Add(m_Slider);
            grid.Children.Add(m_ValueText);
            this.Content = grid;
            // Shows the initial value before the slider first changes.
            UpdateText();
        }

        /// <summary>
        /// Raising Minimum above Value, or lowering Maximum below it, moves Value to the bound and
        /// fires ValueChanged.
        /// </summary>
        public double Minimum
        {
            get { return m_Slider.Minimum; }
            set { m_Slider.Minimum = value; }
        }

        public double Maximum
        {
            get { return m_Slider.Maximum; }
            set { m_Slider.Maximum = value; }
        }

        public double Value
        {
            get { return m_Slider.Value; }
            set { m_Slider.Value = value; }
        }

        /// <summary>
        /// An invalid format makes ToString throw a FormatException. With "0", 3.6 shows as "4";
        /// with "0%", 0.25 shows as "25%".
        /// </summary>
        public string DisplayFormat
        {
            get { return m_DisplayFormat; }
            set
            {
                m_DisplayFormat = value;
                UpdateText();
            }
        }

        /// <summary>
        /// The text is updated first, so handlers already see the new value displayed.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateText();
            if (ValueChanged != null)
                ValueChanged(e.NewValue);
        }

        private void UpdateText()
        {
            // Formatting follows the current culture, so the decimal separator can differ between
            // machines.
            m_ValueText.Text = m_Slider.Value.ToString(m_DisplayFormat);
        }
    }
}
