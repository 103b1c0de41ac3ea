/*
 * Converts camera metadata strings, image paths and UI values for WPF bindings, and maps zoom
 * slider positions to zoom ratios. A string becomes an "f/" aperture text, an integer flash code
 * becomes a description, and a path or http URL becomes an ImageSource; visibility, boolean,
 * percent and brush-inversion converters sit alongside. The image converter keeps one
 * process-wide, lock-guarded cache keyed by lower-cased path. It falls back to two placeholder
 * bitmaps, which stay null until InitDefThumbs has loaded them, and copies each file-based bitmap
 * through GetClone into a frozen BitmapSource. ZoomUtils maps slider positions from -39 to 40 to
 * ratios from 0.025 to 16 and back, and steps a ratio through fixed increments.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Data;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO;
using System.Net.Cache;

namespace WelnoTix.DataConverters {
    /// <summary>
    /// Turns a digit string into an "f/" text whose last character becomes the single decimal
    /// digit; the conversion is one-way.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public sealed class RationalToFNumberStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Non-string input, including null, returns null, and so does an empty string.
            if (value is string) {
                string nVal = ((string)value);
                if (string.IsNullOrEmpty(nVal)) {
                    return null;
                }
                string sNumerator = nVal.Substring(0, nVal.Length - 1);
                uint numUInt = 4294967295;
                // The two subtractions remove 4294967296 in total. For "42949672985" the leading
                // part 4294967298 becomes 2, the last digit 5 is appended, and the result is
                // "f/2.5". A non-numeric leading part makes ulong.Parse throw out of Convert.
                ulong nVal1 = ulong.Parse(sNumerator) - ulong.Parse(numUInt.ToString()) - 1;
                string sWholeNum = nVal1.ToString();
                string sDec = nVal.Substring(nVal.Length - 1);
                string displayStr = sWholeNum + "." + sDec;
                return "f/" + displayStr;
            }
            return null;
        }

        /// <summary>
        /// Any attempt to write a value back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new InvalidDataException();
        }
    }

    [ValueConversion(typeof(string), typeof(string))]
    public sealed class FlashModeCodeToStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is string) {
                string nVal = ((string)value);
                if (string.IsNullOrEmpty(nVal)) {
                    return null;
                }
                // The text is parsed as a decimal integer and rendered as uppercase hexadecimal
                // without leading zeros, so "25" becomes "19" and "93" becomes "5D". The switch
                // keys below are written in that form, and non-numeric text makes int.Parse throw.
                int bufSize = int.Parse(nVal);
                string sFlashVal = bufSize.ToString("X");

                return GetDisplayString(sFlashVal);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new InvalidDataException();
        }

        /// <summary>
        /// Any code missing from the table yields "Unknown". This includes negative values, which
        /// render as eight hex digits.
        /// </summary>
        private string GetDisplayString(string str) {
            switch (str) {
                case "0":
                    return "No flash";
                case "1":
                    return "Flash fired";
                case "5":
                    return "Strobe return light not detected";
                case "7":
                    return "Strobe return light detected";
                case "9":
                    return "Flash fired, compulsory mode";
                case "D":
                    return "Flash fired, return light not detected";
                case "F":
                    return "Flash fired, return light detected";
                case "10":
                    return "No flash, compulsory mode";
                case "18":
                    return "No flash, auto mode";
                case "19":
                    return "Flash fired, auto mode";
                case "1D":		// "0x1D"
                    return "Flash fired, auto mode, return light not detected";
                case "1F":
                    return "Flash fired, auto mode, return light detected";
                case "20":
                    return "No flash function";
                case "41":
                    return "Flash fired, red-eye reduction mode";
                case "45":
                    return "Flash fired, red-eye reduction mode, return light not detected";
                case "47":
                    return "Flash fired, red-eye reduction mode, return light detected";
                case "59":
                    return "Flash fired, auto, red-eye reduction mode";
                case "5D":
                    return "Flash fired, return light not detected, auto, red-eye reduction mode";
                case "5F":
                    return "Flash fired, return light detected, auto, red-eye reduction mode ";
            }

            return "Unknown";
        }
    }

    /// <summary>
    /// Loads an ImageSource for a file path or an http URL. An optional "WxH" parameter sets the
    /// decode size, and results are shared across all instances through the static cache.
    /// </summary>
    [ValueConversion(typeof(string), typeof(ImageSource))]
    public sealed class StringToBitmapImageConverter : IValueConverter {

        /// <summary>
        /// Call this before binding, since both placeholder fields stay null until it succeeds.
        /// OnLoad caching decodes the whole file during EndInit, so the stream can be closed right
        /// after, and the frozen clone is what gets stored. A missing or undecodable file is
        /// swallowed and leaves that placeholder unchanged.
        /// </summary>
        public static void InitDefThumbs(string errorThumb, string downloadingThumb) {
            if (!string.IsNullOrEmpty(errorThumb)) {
                try {
                    BitmapImage errorImage = new BitmapImage();
                    errorImage.BeginInit();
                    errorImage.StreamSource = new FileStream(errorThumb, FileMode.Open, FileAccess.Read);
                    errorImage.CacheOption = BitmapCacheOption.OnLoad;
                    errorImage.CreateOptions = BitmapCreateOptions.None;
                    errorImage.EndInit();
                    m_ErrorThumb = GetClone(errorImage);
                    errorImage.StreamSource.Close();
                    errorImage.StreamSource.Dispose();
                }
                catch { }
            }
            if (!string.IsNullOrEmpty(downloadingThumb)) {
                try {
                    BitmapImage downloadingImage = new BitmapImage();
                    downloadingImage.BeginInit();
                    downloadingImage.StreamSource = new FileStream(downloadingThumb, FileMode.Open, FileAccess.Read);
                    downloadingImage.CacheOption = BitmapCacheOption.OnLoad;
                    downloadingImage.CreateOptions = BitmapCreateOptions.None;
                    downloadingImage.EndInit();
                    m_DownloadingThumb = GetClone(downloadingImage);
                    downloadingImage.StreamSource.Close();
                    downloadingImage.StreamSource.Dispose();
                }
                catch { }
            }
        }


        /// <summary>
        /// Keyed by the lower-cased path or URL and shared by every converter instance. Each read
        /// and write takes a lock on the dictionary itself, so Convert can run on several threads.
        /// </summary>
        private static Dictionary<string, ImageSource> _Cache = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Returned for a null or empty path; it is null until InitDefThumbs loads it.
        /// </summary>
        private static BitmapSource m_DownloadingThumb = null;
        /// <summary>
        /// Returned for unsupported, missing or failing sources; it is null until InitDefThumbs
        /// loads it.
        /// </summary>
        private static BitmapSource m_ErrorThumb = null;

        public StringToBitmapImageConverter() {
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

            // Zero means no size was requested. The full-decode path applies a decode size only
            // when both values are nonzero.
            short nDesiredWidth = 0;
            short nDesiredHeight = 0;
            try {
                string strPath = value as string;
                // The parameter takes the form width x height: "160X120" lower-cases to "160x120"
                // and yields 160 and 120. A part that fails short.TryParse leaves 0. A parameter
                // without 'x' makes Substring throw, and the outer catch then returns the error
                // placeholder.
                if (parameter != null && parameter is string) {
                    string paramVal = parameter as string;
                    paramVal = paramVal.ToLowerInvariant();
                    string newVal1 = paramVal.Substring(0, paramVal.IndexOf('x'));
                    string newVal2 = paramVal.Substring(paramVal.IndexOf('x') + 1);
                    short.TryParse(newVal1, out nDesiredWidth);
                    short.TryParse(newVal2, out nDesiredHeight);
                }

                // Lower-casing makes cache lookups case-insensitive, and lets the http prefix
                // check and the extension check ignore case.
                if (strPath != null) strPath = strPath.ToLowerInvariant();

                #region Get from cache if in there
                // Checked before the cache lookup, because a null key would make the dictionary
                // calls throw.
                if (string.IsNullOrEmpty(strPath)) {
                    return m_DownloadingThumb;
                }
                else {
                    // The cache key leaves out the size parameter, so a path first converted at
                    // one size comes back at that size for every later request.
                    lock (_Cache) {
                        if (_Cache.ContainsKey(strPath)) {
                            return _Cache[strPath];
                        }
                    }
                }
                #endregion

                #region Download url and store in cache
                // Any lower-cased string starting with "http", https included, is treated as a
                // URL.
                if (strPath.StartsWith("http")) {
                    try {
                        // The URL is cached as soon as the BitmapImage is created; the download
                        // itself completes later inside the BitmapImage, from the URL as given,
                        // since a server's paths may differ in case.
                        BitmapImage image = new BitmapImage(new Uri((string)value), new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable));
                        lock (_Cache) {
                            _Cache.Add(strPath, image);
                        }
                        // Unlike file results, the web image is returned and cached as created,
                        // without a frozen clone.
                        return image;
                    }
                    catch {
                        // A URI that cannot be parsed makes the constructor throw, and the error
                        // placeholder is returned.
                        return m_ErrorThumb;
                    }
                }
                #endregion

                #region Load from file
                bool bIsDirectory = false;
                FileInfo fi = new FileInfo(strPath);
                // A missing or zero-length file is accepted only when the path names a directory,
                // and a directory yields null rather than an image.
                if (!fi.Exists || fi.Length == 0) {
                    if (Directory.Exists(strPath)) {
                        bIsDirectory = true;
                    }
                    else {
                        return m_ErrorThumb;
                    }
                }
                if (bIsDirectory) {
                    return null;
                }
                else {
                    // Only these seven extensions are decoded. Anything else gets the error
                    // placeholder without the file being opened.
                    string strExt = Path.GetExtension(strPath).ToLowerInvariant();
                    if (strExt != ".jpg" && strExt != ".jpeg" && strExt != ".png" &&
                        strExt != ".tiff" && strExt != ".tif" && strExt != ".bmp" && strExt != ".gif") {
                        return m_ErrorThumb;
                    }
                }

                #region get preview image if available
                // With BitmapCacheOption.None the decoder reads lazily. It looks for embedded
                // images in this order: the first frame's thumbnail, then the container thumbnail,
                // then the preview.
                BitmapDecoder decoder = BitmapDecoder.Create(new Uri(strPath), BitmapCreateOptions.None, BitmapCacheOption.None);
                BitmapSource clonedSrc = decoder.Frames[0].Thumbnail;
                if (clonedSrc == null) {
                    clonedSrc = decoder.Thumbnail;
                }
                if (clonedSrc == null) {
                    clonedSrc = decoder.Preview;
                }
                #endregion
                // An embedded thumbnail is used as it is, so the requested width and height never
                // apply to it.
                if (clonedSrc != null) {
                    // get clone for assignment to avoid cross thread invalid access when isolating in parallel via collection view;
                    clonedSrc = GetClone(clonedSrc);

                    #region cache thumb image
                   lock (_Cache) {
                        _Cache.Add(strPath, clonedSrc);
                    }
                    #endregion
                    return clonedSrc;
                }

                // No embedded image was found, so the whole file is decoded.
                BitmapImage image1 = new BitmapImage();
                image1.BeginInit();
                image1.StreamSource = new FileStream(strPath, FileMode.Open, FileAccess.Read);
                // Setting both dimensions makes the decoder scale straight to that size, which can
                // change the aspect ratio. If either value is zero, the image decodes at full
                // size.
                if (nDesiredWidth != 0 && nDesiredHeight != 0) {
                    image1.DecodePixelWidth = nDesiredWidth;
                    image1.DecodePixelHeight = nDesiredHeight;
                }
                // OnLoad forces the full decode during EndInit, so the pixels are in memory before
                // the stream is closed below.
                image1.CacheOption = BitmapCacheOption.OnLoad;
                image1.CreateOptions = BitmapCreateOptions.None;
                image1.EndInit();
                // decoding done so get clone for return for assignment to avoid cross thread invalid access when isolating in parallel via collection view;
                BitmapSource clonedSrc1 = GetClone(image1);

                image1.StreamSource.Close();
                image1.StreamSource.Dispose();

                #region cache full image
                lock (_Cache) {
                	_Cache.Add(strPath, clonedSrc1);
                }
                #endregion

                #endregion

                return clonedSrc1;                
            }
            catch (Exception ex) {
                // Any exception from parsing, file access, decoding or caching ends up here, and
                // the method then returns the error placeholder.
                string msg = ex.Message;
            }
            return m_ErrorThumb;
        }

        #region clone bitmap
        /// <summary>
        /// Copies the pixels into a new BitmapSource with the same format and palette, sets it to
        /// 96 DPI whatever the source DPI was, and freezes it. The stride rounds bits per pixel up
        /// to whole bytes before multiplying by the width. Bgra32 at 32 bits and width 100 gives
        /// 400 bytes per row, and a 1-bit format counts as one byte per pixel.
        /// </summary>
        private static BitmapSource GetClone(BitmapSource bs) {
            PixelFormat format = bs.Format;
            int stride = (bs.Format.BitsPerPixel / 8 + (bs.Format.BitsPerPixel % 8 > 0 ? 1 : 0)) * bs.PixelWidth; // number of bytes per row 
            byte[] pixels = new byte[stride * bs.PixelHeight];// create byte array to copy pixel values
            bs.CopyPixels(pixels, stride, 0);
            BitmapSource cloned = BitmapSource.Create(bs.PixelWidth, bs.PixelHeight, 96, 96, bs.Format, bs.Palette, pixels, stride);
            cloned.Freeze();
            return cloned;
        }
        #endregion

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new InvalidDataException();
        }
    }

    /// <summary>
    /// Slider positions map to ratios piecewise and linearly. Below zero each step is 2.5 percent;
    /// above zero each band of ten doubles the ratio, in steps of 0.1, 0.2, 0.4 and 0.8.
    /// </summary>
    public static class ZoomUtils {
        static public double MaxSliderVal {
            get { return 40d; }
        }
        static public double MinSliderVal {
            get { return -39; }
        }

        /// <summary>
        /// Example: 25 falls in the 20 to 30 band and gives 4 + 0.4 * 5 = 6, while -39 gives 0.025
        /// and 40 gives 16. Values above 40, and NaN, match no branch and return 1.
        /// </summary>
        static public double SliderValToRatio(double dVal) {
            double dRetval = 1d;
            if (dVal < 0) {
                dRetval = 1d + 0.025 * dVal;
            }
            else if (dVal == 0) {
                dRetval = 1;
            }
            else if (dVal > 0 && dVal <= 10) {
                dRetval = 1d + 0.1 * dVal;
            }
            else if (dVal > 10 && dVal <= 20) {
                dRetval = 2d + 0.2 * (dVal - 10);
            }
            else if (dVal > 20 && dVal <= 30) {
                dRetval = 4d + 0.4 * (dVal - 20);
            }
            else if (dVal > 30 && dVal <= 40) {
                dRetval = 8d + 0.8 * (dVal - 30);
            }
            return dRetval;
        }
        /// <summary>
        /// This is the inverse of SliderValToRatio: ratio 6 gives (6 - 4) / 0.4 + 20 = 25. Ratios
        /// at or below 0.02 clamp to MinSliderVal, and ratios above 16 clamp to 40. Ratios between
        /// 0.02 and 0.025 give values slightly below -39; for example, 0.022 gives about -39.12.
        /// </summary>
        static public double RatioToSliderVal(double dRatio) {
            double dRetval = 1;

            if (dRatio <= 0.02) {
                dRetval = MinSliderVal;
            }
            else if (dRatio < 1 && dRatio > 0.02) {
                dRetval = (dRatio - 1) / 0.025;
            }
            else if (dRatio == 1) {
                dRetval = 0;
            }
            else if (dRatio > 1 && dRatio <= 2) {
                dRetval = (dRatio - 1) / 0.1;
            }
            else if (dRatio > 2 && dRatio <= 4) {
                dRetval = (dRatio - 2) / 0.2 + 10;
            }
            else if (dRatio > 4 && dRatio <= 8) {
                dRetval = (dRatio - 4) / 0.4 + 20;
            }
            else if (dRatio > 8 && dRatio <= 16) {
                dRetval = (dRatio - 8) / 0.8 + 30;
            }
            else if (dRatio > 16) {
                dRetval = 40;
            }
            return dRetval;
        }
        /// <summary>
        /// The step grows with the ratio: 0.01 below 0.1, 0.05 up to 0.5, 0.1 up to 1, 0.25 up to
        /// 2.5, 0.5 up to 6, and 1 beyond that. Each result is rounded to two decimals.
        /// </summary>
        static public double GetNextZoomRatioByStep(double dCurrRat, bool bDecrement) {
            double newVal = dCurrRat;
            // Increments use >= at each boundary and decrements use >, so a ratio sitting on a
            // boundary goes up by the larger step and down by the smaller one. From 1, an
            // increment gives 1.25 and a decrement gives 0.9.
            if (!bDecrement) {
                if (dCurrRat >= 0.1) {             // std zoom rats from 10%- 100%;
                    if (dCurrRat >= 0.5) {         // std zoom rats from 50%- 100%;
                        if (dCurrRat >= 1) {        // std zoom rats from 100%- 500%;	
                            if (dCurrRat >= 2.5) {   // std zoom rats from 250%- 500%;
                                if (dCurrRat >= 6) { // std zoom rats above 500% are multiples of 100%;
                                    newVal = Math.Round(dCurrRat + 1, 2);
                                    // Increments from 6 upward stop at 16, the ratio at slider
                                    // position 40.
                                    if (newVal > 16) newVal = 16;
                                }
                                else {
                                    newVal = Math.Round(dCurrRat + 0.5, 2);
                                }
                            }
                            else {
                                newVal = Math.Round(dCurrRat + 0.25, 2);
                            }
                        }
                        else {
                            newVal = Math.Round(dCurrRat + 0.1, 2);
                        }
                    }
                    else {
                        newVal = Math.Round(dCurrRat + 0.05, 2);
                    }
                }
                else {
                    newVal = Math.Round(dCurrRat + 0.01, 2);
                }
            }
            else {                                  // decrement;
                if (dCurrRat > 0.1) {           // std zoom rats from 10%- 100%;
                    if (dCurrRat > 0.5) {        // std zoom rats from 50%- 100%;
                        if (dCurrRat > 1) {         // std zoom rats from 100%- 500%;	
                            if (dCurrRat > 2.5) {    // std zoom rats from 250%- 500%;
                                if (dCurrRat > 6) {  // std zoom rats above 500% are multiples of 100%;
                                    newVal = Math.Round(dCurrRat - 1, 2);
                                }
                                else {
                                    newVal = Math.Round(dCurrRat - 0.5, 2);
                                }
                            }
                            else {
                                newVal = Math.Round(dCurrRat - 0.25, 2);
                            }
                        }
                        else {
                            newVal = Math.Round(dCurrRat - 0.1, 2);
                        }
                    }
                    else {
                        newVal = Math.Round(dCurrRat - 0.05, 2);
                    }
                }
                else {
                    // Near the bottom the floor is 0.01, so decrementing 0.01 leaves it at 0.01.
                    newVal = Math.Round(dCurrRat - 0.01, 2);
                    if (newVal < 0.01) newVal = 0.01;
                }
            }
            // This final clamp to the range 0.01 through 64 applies to both directions.
            if (newVal > 64) newVal = 64;
            if (newVal < 0.01) newVal = 0.01;

            return newVal;
        }
    }

    /// <summary>
    /// Fill maps to true and Uniform to false, in both directions. Any other Stretch value, or any
    /// other type, throws.
    /// </summary>
    [ValueConversion(typeof(Stretch), typeof(bool))]
    public sealed class MaintainAspectToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is Stretch) {
                Stretch val = (Stretch)value;
                if (val == Stretch.Fill) {
                    return true;
                }
                else if (val == Stretch.Uniform) {
                    return false;
                }
                else {
                    throw new InvalidDataException();
                }
            }
            else {
                throw new InvalidDataException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is bool) {
                bool val = (bool)value;
                if (val) {
                    return Stretch.Fill;
                }
                else {
                    return Stretch.Uniform;
                }
            }
            else {
                throw new InvalidDataException();
            }
        }
    }

    /// <summary>
    /// A string parameter containing '!' inverts the result, and one containing "collapse" in any
    /// case hides with Collapsed instead of Hidden. For example, "!Collapse" turns true into
    /// Collapsed and false into Visible.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]	// allow also inverted with !"collapse";
    public sealed class BoolToVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is bool) {
                bool val = (bool)value;
                bool bCollapsed = false;
                bool bInvert = false;
                if (parameter != null && parameter is string) {
                    string param = (string)parameter;
                    if (param.Contains('!')) {
                        bInvert = true;
                        // The '!' is removed before the collapse check, which is a substring
                        // match, so other text in the parameter is ignored.
                        param = param.Replace("!", null);
                    }
                    if (param.ToLowerInvariant().Contains("collapse"))
                        bCollapsed = true;
                }
                Visibility retInvertedVis = bCollapsed ? Visibility.Collapsed : Visibility.Hidden;
                if (val) {
                    return bInvert ? (retInvertedVis) : Visibility.Visible;
                }
                return bInvert ? Visibility.Visible : (retInvertedVis);
            }
            else {
                throw new InvalidDataException();
            }
        }

        /// <summary>
        /// ConvertBack ignores the parameter, so even on an inverted binding Visible maps back to
        /// true. Hidden and Collapsed both map to false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is Visibility) {
                Visibility val = (Visibility)value;
                return val == Visibility.Visible ? true : false;
            }
            else {
                throw new InvalidDataException();
            }
        }
    }

    /// <summary>
    /// Follows the same parameter rules as BoolToVisibilityConverter, applied to an int where zero
    /// means hidden.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public sealed class IntToVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is int) {
                int val = (int)value;
                bool bInvert = false;
                bool bCollapsed = false;
                if (parameter != null && parameter is string) {
                    string param = (string)parameter;
                    if (param.Contains('!')) {
                        bInvert = true;
                        param = param.Replace("!", null);
                    }
                    // Unlike BoolToVisibilityConverter, this check is case-sensitive, so only
                    // lower-case "collapse" selects Collapsed.
                    if (param.Contains("collapse"))
                        bCollapsed = true;
                }
                Visibility retVisInvertedUsed = bCollapsed ? Visibility.Collapsed : Visibility.Hidden;
                // Zero counts as false, and any other value, negative ones included, counts as
                // true.
                if (val == 0) {
                    return bInvert ? Visibility.Visible : (retVisInvertedUsed);
                }
                else {
                    return bInvert ? (retVisInvertedUsed) : Visibility.Visible;
                }
            }
            else {
                throw new InvalidDataException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is Visibility) {
                Visibility val = (Visibility)value;
                return val == Visibility.Visible ? true : false;
            }
            else {
                throw new InvalidDataException();
            }
        }
    }

    /// <summary>
    /// Zero gives false and any nonzero value gives true. A '!' anywhere in the parameter flips the
    /// result in both directions.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public sealed class IntToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is int) {
                int val = (int)value;
                bool bInvert = false;
                if (parameter != null && parameter is string) {
                    string param = (string)parameter;
                    if (param.Contains('!')) {
                        bInvert = true;
                    }
                }
                if (val == 0) {
                    return bInvert ? true : false;
                }
                else {
                    return bInvert ? false : true;
                }
            }
            else {
                throw new InvalidDataException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is bool) {
                bool bInvert = false;
                if (parameter != null && parameter is string) {
                    string param = (string)parameter;
                    if (param.Contains('!')) {
                        bInvert = true;
                    }
                }
                // Converting back yields only 0 or 1, so a source of 5 that reads as true comes
                // back as 1.
                if (bInvert) {
                    return (bool)value ? 0 : 1;
                }
                return (bool)value ? 1 : 0;
            }
            else {
                throw new InvalidDataException();
            }
        }
    }

    /// <summary>
    /// Shows a fraction as a whole-number percentage.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public sealed class DoubleToPercentStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if  (value is double) {
                double val = (double)value;
                // The cast truncates toward zero: 0.456 becomes 45.6 and then "45%", and -0.019
                // becomes "-1%". Only the exact parameter "bracket" wraps the result, as "(45%).".
                val *= 100;
                int nVal = (int)val;
                string outVal = nVal.ToString();
                outVal += "%";

                if (parameter != null && parameter is string && ((string)parameter) == "bracket") {
                    outVal = "(" + outVal + ").";
                }

                return outVal;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value is string) {
                string inVal = (string)value;
                inVal = inVal.Replace("%", "");
                // double.Parse uses the current thread culture rather than the culture argument.
                // It throws when the text left after removing '%' is not a number; "45%" gives
                // 0.45.
                double outDecVal = double.Parse(inVal);
                outDecVal /= 100;
                return outDecVal;
            }
            // Non-string input returns the int 0, not a double.
            return 0;
        }
    }

    /// <summary>
    /// Inverts each RGB channel as 255 minus its value and keeps alpha, so (A 255, R 10, G 200, B
    /// 30) becomes (255, 245, 55, 225). Inversion undoes itself, so ConvertBack runs the same code
    /// and a round trip gives back the original colour.
    /// </summary>
    [ValueConversion(typeof(System.Windows.Media.SolidColorBrush), typeof(System.Windows.Media.SolidColorBrush))]
    public sealed class BrushColorInvertingConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value != null && value is SolidColorBrush) {
                SolidColorBrush iBrush = (SolidColorBrush)value;
                System.Windows.Media.Color origColor = iBrush.Color;
                System.Windows.Media.Color invertedColor = System.Windows.Media.Color.FromArgb(origColor.A, (byte)(255 - origColor.R), (byte)(255 - origColor.G), (byte)(255 - origColor.B));
                // A new brush is returned each time, so the source brush keeps its colour.
                return new System.Windows.Media.SolidColorBrush(invertedColor);
            }
            // Null or any type other than SolidColorBrush throws, including gradient and other
            // brushes.
            throw (new System.IO.InvalidDataException());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value != null && value is SolidColorBrush) {
                SolidColorBrush iBrush = (SolidColorBrush)value;
                System.Windows.Media.Color origColor = iBrush.Color;
                System.Windows.Media.Color invertedColor = System.Windows.Media.Color.FromArgb(origColor.A, (byte)(255 - origColor.R), (byte)(255 - origColor.G), (byte)(255 - origColor.B));
                return new System.Windows.Media.SolidColorBrush(invertedColor);
            }
            throw (new System.IO.InvalidDataException());
        }
    }
}
