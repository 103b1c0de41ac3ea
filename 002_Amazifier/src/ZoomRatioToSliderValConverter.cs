using System;
using System.Windows.Data;

using WelnoTix.DataConverters;

namespace Amazifier
{
    /// <summary>
    /// Maps the editor's zoom ratio (ZoomScale) to the zoom slider's scale (-39..40) and back, as
    /// ZoomUtils defines it.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    class ZoomRatioToSliderValConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ZoomUtils.RatioToSliderVal((double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ZoomUtils.SliderValToRatio((double)value);
        }
    }
}
