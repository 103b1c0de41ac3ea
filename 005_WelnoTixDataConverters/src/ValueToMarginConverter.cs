using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WelnoTix.DataConverters
{
    /// <summary>
    /// ValueToMarginConverter converts a double value that is the orthogonal size (i.e. width or height) in pixels
    /// of the object in the parent view (the TargetType of the Control or Panel this converter is bound to) and a
    /// relative coordinate location value in that same orthogonal direction to the object in the target control/panel.
    /// Relative coordinate values are specified by the linked Parameter field. The value supplied by the converter
    /// is a Margin object which Controls in WPF use to display the control relative to other overlapping controls
    /// (such as a Canvas or Grid panel). The update of the converter can take into consideration changes in the size
    /// of the parent control.
    /// </summary>
    [ValueConversion(typeof(double), typeof(Thickness))]
    public sealed class ValueToMarginConverter : IValueConverter
    {
        #region Methods

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use (i.e. string in xaml).</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed double; an int or null throws here, outside the try
            // block, so it is not caught.
            var width = (double)value;
            var target = parameter as string;

            // With no parameter every side is zero, which equals the Thickness(0) returned below.
            if ((target != null) && (target != ""))
            {
                try
                {
                    double t = 0, r = 0;
                    double b = 0, l = 0;
                    // Entries are separated by ';'. A side named more than once keeps its last
                    // value, and unnamed sides stay zero.
                    string[] tokens = target.Split(';');
                    foreach (string final in tokens)
                    {
                        // A '*' entry is a ratio of the bound size: "left*0.25" with width 400
                        // gives a left margin of 100.
                        if (final.Contains('*'))
                        {
                            string[] part = final.Split('*');
                            if (part.Length == 2)
                            {
                                // double.Parse uses the current thread culture, not the culture
                                // argument, so a decimal comma or point may be read differently.
                                double tt = double.Parse(part[1]) * width;
                                switch (part[0].ToLowerInvariant())
                                {
                                    case "top":
                                        t = tt;
                                        break;

                                    case "left":
                                        l = tt;
                                        break;

                                    case "bottom":
                                        b = tt;
                                        break;

                                    case "right":
                                        r = tt;
                                        break;
                                }
                            }
                        }
                        else
                        {
                            string[] part = final.Split(':');
                            // Entries without exactly one ':' or '*' separator are skipped without
                            // error, as are unknown side names.
                            if (part.Length == 2)
                            {
                                string number = part[1];
                                double offset = 0;
                                bool absolute = false;
                                // A leading sign makes the value relative to the size: "top:-20"
                                // with width 400 gives 380 and "top:+20" gives 420. A number with
                                // no sign is absolute, so "top:20" gives 20 whatever the size.
                                if (number.StartsWith("+"))
                                {
                                    offset = double.Parse(number.Remove(0, 1));
                                }
                                else if (number.StartsWith("-"))
                                {
                                    offset = -double.Parse(number.Remove(0, 1));
                                }
                                else
                                {
                                    absolute = true;
                                    offset = double.Parse(number);
                                }
                                double tt = offset + (absolute ? 0 : width);
                                switch (part[0].ToLowerInvariant())
                                {
                                    case "top":
                                        t = tt;
                                        break;

                                    case "left":
                                        l = tt;
                                        break;

                                    case "bottom":
                                        b = tt;
                                        break;

                                    case "right":
                                        r = tt;
                                        break;
                                }
                            }
                        }
                    }

                    // Thickness takes left, top, right, bottom in that order, unlike the t, r, b,
                    // l locals.
                    return new Thickness(l, t, r, b);
                }
                catch
                {
                }
            }

            // Any parse failure in any entry discards all entries, and the whole margin becomes
            // zero.
            return new Thickness(0);
        }

        /// <summary>
        /// Converting back is not implemented
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
