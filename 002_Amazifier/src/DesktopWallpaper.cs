/*
 * Sets the current user's desktop wallpaper from a WPF bitmap. SetAsWallpaper first saves the
 * image as a full-quality JPEG at a fixed path under the roaming application data folder. It then
 * writes that path and the chosen layout to the Control Panel\Desktop registry key, and finally
 * calls SystemParametersInfo so Windows reloads the wallpaper. The layout comes from the static
 * WalpaperStyle property, which must be set before the call; if it is never set, it stays at
 * Stretched, the enum's zero value.
 */
using System;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;

namespace Amazifier
{
    public class DesktopWallpaper
    {
        /// <summary>
        /// The action code and the two flags are OR'd together in the final call, so the change is
        /// stored in the user profile and announced to open windows.
        /// </summary>
        private const int SPI_SETDESKWALLPAPER = 20;
        private const int SPIF_UPDATEINIFILE = 0x01;
        private const int SPIF_SENDWININICHANGE = 0x02;

        // SetWallpaper always reads in the file from this path
        // so writing to the file must be in the new path!!!
        private static string savePath =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
            "\\Microsoft\\Windows\\Themes\\TranscodedWallpaper.jpg";

        public enum Style : int
        {
            Stretched,
            Centered,
            Tiled
        }

        static public Style WalpaperStyle
        {
            get;
            set;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SystemParametersInfo(int uAction,
            int uParam, string lpvParam, int fuWinIni);

        public static void SetAsWallpaper(BitmapSource source)
        {
            SaveImageFile(source);

            // Write to the registry the Style, and the file to use...
            RegistryKey key = Registry.CurrentUser.OpenSubKey(
                @"Control Panel\Desktop", true);

            // It is important to use full paths for the data file!
            key.SetValue("Wallpaper", savePath);

            // Windows reads WallpaperStyle and TileWallpaper as a pair, stored as strings:
            // Stretched gives 2/0, Centered 1/0 and Tiled 1/1. Any value outside the enum falls
            // back to the stretched pair.
            switch (WalpaperStyle)
            {
                case Style.Stretched:
                    key.SetValue(@"WallpaperStyle", 2.ToString());
                    key.SetValue(@"TileWallpaper", 0.ToString());
                    break;
                case Style.Centered:
                    key.SetValue(@"WallpaperStyle", 1.ToString());
                    key.SetValue(@"TileWallpaper", 0.ToString());
                    break;
                case Style.Tiled:
                    key.SetValue(@"WallpaperStyle", 1.ToString());
                    key.SetValue(@"TileWallpaper", 1.ToString());
                    break;

                default:
                    key.SetValue(@"WallpaperStyle", 2.ToString());
                    key.SetValue(@"TileWallpaper", 0.ToString());
                    break;
            }

            // The JPEG must already be on disk, since this call points Windows at savePath.
            SystemParametersInfo(SPI_SETDESKWALLPAPER, 2, savePath,
                SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }

        private static void SaveImageFile(BitmapSource source)
        {
            BitmapSource img = source;

            // FileMode.Create replaces any earlier image at savePath.
            FileStream fstream = new FileStream(savePath, FileMode.Create);

            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.QualityLevel = 100;
            encoder.Frames.Add(BitmapFrame.Create(img));
            encoder.Save(fstream);

            fstream.Close();
        }
    }
}
