using System;
using System.Globalization;
using System.Windows.Data;

namespace WelnoTix.DataConverters
{
    /// <summary>
    /// ArithmeticConverter applies a sequence of operations to a double value. The operations are given by the
    /// linked Parameter field as a semicolon separated list, where each entry starts with an operator ('*' to
    /// multiply or '+' to add) followed by the operand, e.g. "*0.5;+10".
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class ArithmeticConverter : IValueConverter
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
            // The value must be a boxed double; another type throws here, outside the try block.
            var width = (double)value;
            var target = parameter as string;

            if ((target != null) && (target != ""))
            {
                try
                {
                    // Operations apply left to right, so "*0.5;+10" on 100 gives 60, while
                    // "+10;*0.5" gives 55.
                    string[] tokens = target.Split(';');
                    foreach (string final in tokens)
                    {
                        // An empty entry, such as one left by a trailing ';', throws here and
                        // stops the sequence. Because width is changed in place, a failure keeps
                        // the operations already applied rather than restoring the input.
                        char op = final[0];
                        var value1 = final.Substring(1);
                        // Parsed with the current thread culture, not the culture argument. An
                        // entry whose operator is neither '*' nor '+' is parsed but ignored.
                        var value2 = double.Parse(value1);
                        if (op == '*')
                        {
                            width *= value2;
                        }
                        else if (op == '+')
                        {
                            width += value2;
                        }
                    }
                }
                catch
                {
                }
            }

            return width;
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
