using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;

namespace WelnoTix.DataConverters
{
    /// <summary>
    /// Convert a Colour object to its name as a string, if one exists, otherwise the colour is output in hex notation
    /// </summary>
    [ValueConversion(typeof(Color), typeof(String))]
    public sealed class ColorToNameConverter : IValueConverter
    {
        #region Properties

        /// <summary>
        /// Dictionary of well-known colour objects and their associated names
        /// </summary>
        private static Dictionary<Color, string> KnownColors;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the lookup once per process from every public static Color property declared on
        /// Colors. Several names share one value, so the indexer keeps whichever name is read last
        /// and never throws on a duplicate key, unlike Add.
        /// </summary>
        static ColorToNameConverter()
        {
            KnownColors = new Dictionary<Color, string>();
            Type colourType = typeof(Colors);
            PropertyInfo[] colourProperties = colourType.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
            foreach (PropertyInfo colorPropInfo in colourProperties)
            {
                if (colorPropInfo.PropertyType == typeof(Color))
                {
                    // Properties are static, so the target passed to GetValue is null.
                    KnownColors[(Color)colorPropInfo.GetValue(null, null)] = colorPropInfo.Name;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Convert a color object to its paired name string
        /// </summary>
        /// <param name="value">The colour object has to be a Color or SolidColorBrush object</param>
        /// <param name="targetType">The target type would normally be a string type</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Culture information</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is Color)
                {
                    Color colour = (Color)value;
                    if (KnownColors.ContainsKey(colour))
                    {
                        return KnownColors[colour];
                    }
                    else
                    {
                        // Unnamed colours fall back to Color.ToString, which gives hex notation
                        // such as "#FF123456" including the alpha byte.
                        return colour.ToString();
                    }
                }
                // A brush is looked up by its Color only; brush opacity plays no part in the name.
                if (value is SolidColorBrush)
                {
                    SolidColorBrush colour = (SolidColorBrush)value;
                    if (KnownColors.ContainsKey(colour.Color))
                    {
                        return KnownColors[colour.Color];
                    }
                    else
                    {
                        return colour.Color.ToString();
                    }
                }
            }

            // Null and any type other than Color or SolidColorBrush end here, so the binding gets
            // an exception rather than a fallback string.
            throw new InvalidDataException();
        }

        /// <summary>
        /// Convert string back to a colour is not implemented
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
