/*
 * Configures the editor for one effect parameter taken from its DataContext: it shows either a
 * slider grid or a color grid according to the parameter's display option, shows a color picker
 * while the swatch is hovered, and steps the slider on mouse wheel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelnoTix.PhotoEffects;

namespace Amazifier
{
    /// <summary>
    /// Interaction logic for EffectParameterCtrl.xaml
    /// </summary>
    public partial class EffectParameterCtrl : UserControl
    {
        public EffectParameterCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The picker hides when the pointer leaves the picker itself, not the swatch, so it stays
        /// open while being used.
        /// </summary>
        void OverlayColorPicker_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            OverlayColorPicker.Visibility = System.Windows.Visibility.Hidden;
        }

        void ColorRect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            OverlayColorPicker.Visibility = System.Windows.Visibility.Visible;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EffectParameterAttribute epa = this.DataContext as EffectParameterAttribute;
            // Any other display option, or a DataContext that is not an EffectParameterAttribute,
            // leaves both grids as they were.
            if (epa != null)
            {
                if (epa.DisplayOpts == EffectParameterDisplayOpts.GeneralParameter)
                {
                    colorGrid.Visibility = Visibility.Collapsed;
                    doubleGrid.Visibility = Visibility.Visible;
                }
                else if (epa.DisplayOpts == EffectParameterDisplayOpts.ColorParameter)
                {
                    colorGrid.Visibility = Visibility.Visible;
                    doubleGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void colorPicker_ColorChanged(object sender, EventArgs e)
        {
            ColorRect.Fill = new SolidColorBrush(colorPicker.SelectedColor);
        }

        private void ValueChangeSlider_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (sender is Slider)
            {
                Slider slider = sender as Slider;
                // The step is one twenty-fifth of the range, rounded by its size: a range of 100
                // gives 4, 10 gives 0.4, and 1 gives 0.04 because 0.4 is below 1; a range of 0.1
                // gives 0.004, which rounds to 0, so the wheel has no effect. The Slider keeps
                // Value within its Minimum and Maximum.
                double tick = (slider.Maximum - slider.Minimum) / 25;
                if (tick >= 1)
                    tick = Math.Round(tick, 0);
                else if(tick*10 >= 1)
                    tick = Math.Round(tick, 1);
                else 
                    tick = Math.Round(tick, 2);
                if (e.Delta < 0)
                    slider.Value -= tick;
                else
                    slider.Value += tick;
            }

        }
    }
}
