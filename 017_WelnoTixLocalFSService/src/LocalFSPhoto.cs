using System;
using System.IO;
using System.Windows.Media.Imaging;
using WelnoTix.Base;

namespace WelnoTix.LocalFSService
{
    /// <summary>
    /// A picture file on disk. The editor works on a copy named by a new Guid in the connector's
    /// cache folder; SavePhoto and SyncLocalcopy write the file itself.
    /// </summary>
    public class LocalFSPhoto : PhotoBase
    {
        private bool b_SaveFailed = false;

        public override string ThumbnailFullPath
        {
            get { return FullName; }
        }

        public LocalFSPhoto(string name, IContainer parent)
        {
            s_Name = name;
            s_FileExtension = Path.GetExtension(name);
            s_LocalCopyName = Guid.NewGuid().ToString() + s_FileExtension;
            m_Parent = parent;
        }

        /// <summary>
        /// Copies the file into the cache at once, so the copy is ready when this returns. A file
        /// that can't be read is logged and leaves no copy, as does one whose last save failed:
        /// the file doesn't hold the photo that was to be saved.
        /// </summary>
        public override void GetLocalCopy()
        {
            if (b_SaveFailed)
                return;
            try
            {
                File.Copy(FullName, LocalCopyFullPath, true);
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
                return;
            }
            SetActionComplete();
        }

        /// <summary>
        /// Writes the edited local copy back over the file, in the file's own format.
        /// </summary>
        public override void SyncLocalcopy()
        {
            BitmapSource bs;
            using (FileStream fs = File.OpenRead(LocalCopyFullPath))
            {
                bs = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            }
            SavePhoto(bs);
        }

        public override void DeleteLocalCopy()
        {
            if (File.Exists(LocalCopyFullPath))
                File.Delete(LocalCopyFullPath);
        }

        /// <summary>
        /// The format follows the file's extension: PNG, BMP or TIFF, and JPEG for any other.
        /// A file that can't be written (a name the file system refuses, a folder the user may
        /// not write) is logged.
        /// </summary>
        public override void SavePhoto(BitmapSource bs)
        {
            BitmapEncoder encoder;
            string ext = s_FileExtension.ToLowerInvariant();
            if (ext == ".png")
                encoder = new PngBitmapEncoder();
            else if (ext == ".bmp")
                encoder = new BmpBitmapEncoder();
            else if (ext == ".tif" || ext == ".tiff")
                encoder = new TiffBitmapEncoder();
            else
            {
                JpegBitmapEncoder jpeg = new JpegBitmapEncoder();
                jpeg.QualityLevel = 90;
                encoder = jpeg;
            }
            encoder.Frames.Add(BitmapFrame.Create(bs));

            try
            {
                using (FileStream fs = File.Create(FullName))
                {
                    encoder.Save(fs);
                }
                b_SaveFailed = false;
            }
            catch (Exception ex)
            {
                b_SaveFailed = true;
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        public override void LoadMetaData()
        {
            IPhoto photo = this;
            MetaTagHandler.LoadMetaData(FullName, ref photo);
        }
    }
}
