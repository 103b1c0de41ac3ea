/*
 * A one-way WPF binding converter that turns an UndoData into a history icon. It looks up the
 * step's ActionName in a static table of images loaded once from application resources, and uses a
 * default image for anything unmatched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Amazifier
{
    [ValueConversion(typeof(UndoData), typeof(BitmapSource))]
    class UndoDataToIconConverter : IValueConverter
    {
        static UndoDataToIconConverter()
        {
            _Icons = new Dictionary<string, BitmapImage>();
            // Each name must match an ActionName exactly, since lookup uses a case-sensitive
            // dictionary key; if building an image throws, that name is skipped and falls back to
            // the default.
            AddIcon("Crop Photo");
            AddIcon("Resize Photo");
            AddIcon("Rotate Photo");
            AddIcon("Adjust Exposure");
            AddIcon("Photo Frame");
            AddIcon("Touchup");
            AddIcon("Photo Effect");
            AddIcon("Scribble");
            AddIcon("Combine All");

            // The default icon is keyed by the empty string and added outside any try, so
            // Convert's fallback lookup finds it.
            _Icons.Add("", new BitmapImage(new Uri("pack://application:,,,/Amazifier;component/Images/UndoIcons/default.png")));
        }

        static Dictionary<string, BitmapImage> _Icons;

        static void AddIcon(string s)
        {
            try
            {
                _Icons.Add(s, new BitmapImage(new Uri("pack://application:,,,/Amazifier;component/Images/UndoIcons/" + s + ".png")));
            }
            catch { }
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is UndoData)
            {
                var ud = value as UndoData;
                BitmapImage icon = null;
                try
                {
                    // Unknown or null action names throw here and are caught, leaving icon null.
                    // Photo effects are named "<effect> Photo Effect" and share one icon.
                    icon = _Icons[ud.ActionName.EndsWith("Photo Effect") ? "Photo Effect" : ud.ActionName];
                }
                catch { }
                if (icon == null)
                    icon = _Icons[""];

                return icon;
            }
            else
            {
                // Values that are not UndoData, including null, yield null.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
