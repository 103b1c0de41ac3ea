using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelnoTix.Base
{
    /// <summary>
    /// Small helpers shared by the parts: statistics, thumbnails, transforms, files and checksums.
    /// </summary>
    public static class Utils
    {
        // Width a thumbnail is decoded at; the height follows the image's aspect.
        private const int THUMBNAIL_DECODE_WIDTH = 256;

        private static uint[] s_Crc32Table;

        /// <summary>
        /// Median of the values: the middle one, or the mean of the two middle ones for an even
        /// count. The list itself is left in its order.
        /// </summary>
        public static double GetMedian(List<double> values)
        {
            List<double> sorted = new List<double>(values);
            sorted.Sort();
            int mid = sorted.Count / 2;
            if (sorted.Count % 2 == 0)
                return (sorted[mid - 1] + sorted[mid]) / 2;
            return sorted[mid];
        }

        /// <summary>
        /// Decodes a small, frozen copy of the image file, read at once so that the file is not
        /// kept open.
        /// </summary>
        public static BitmapImage ExtractThumbnail(string path)
        {
            BitmapImage bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bmp.DecodePixelWidth = THUMBNAIL_DECODE_WIDTH;
            bmp.UriSource = new Uri(Path.GetFullPath(path));
            bmp.EndInit();
            bmp.Freeze();
            return bmp;
        }

        /// <summary>
        /// The transform of type T: the transform itself, or the first one of that type in a
        /// TransformGroup; null when there is none.
        /// </summary>
        public static T GetTransform<T>(Transform transform) where T : Transform
        {
            if (transform is T)
                return (T)transform;
            TransformGroup group = transform as TransformGroup;
            if (group != null)
            {
                foreach (Transform t in group.Children)
                {
                    if (t is T)
                        return (T)t;
                }
            }
            return null;
        }

        /// <summary>
        /// Bytes of a hexadecimal string, two digits a byte ("0AFF" gives 0x0A, 0xFF).
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            return bytes;
        }

        /// <summary>
        /// Deletes the folder with everything in it; read-only files are deleted too.
        /// </summary>
        public static void DeleteDir(string path)
        {
            foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                File.SetAttributes(f, FileAttributes.Normal);
            Directory.Delete(path, true);
        }

        /// <summary>
        /// CRC-32 (the IEEE polynomial, as in zip and PNG) of the file's bytes.
        /// </summary>
        public static UInt32 CalculateCheckSum(string path)
        {
            if (s_Crc32Table == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_Crc32Table = table;
            }

            uint crc = 0xFFFFFFFF;
            byte[] buffer = new byte[64 * 1024];
            using (FileStream fs = File.OpenRead(path))
            {
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                        crc = s_Crc32Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                }
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
