/*
 * Abstract base for an IItem that keeps a name, description, thumbnail and local-copy file names,
 * and a last-sync time, under an optional IContainer parent. Full name and paths are built by
 * asking the parent for its own full value and appending this item's part, so the chain runs up to
 * the root. Owner climbs the same chain to the first IService. Thumbnail turns the thumbnail path
 * into a frozen in-memory bitmap, either from a web address or by decoding a local image file, and
 * GetClone copies the pixels so no file stays locked.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
namespace WelnoTix.Base 
{  
public abstract class Item : IItem
    {
  
        #region data
        /// <summary>
        /// These start empty, so an item with no thumbnail or local copy name set yields just its
        /// parent's path.
        /// </summary>
        protected string 
            s_Name = "",
            s_Desc ="",
            s_ThumbName="",
            s_LocalCopyName="";
        /// <summary>
        /// Stays MinValue until LastSyncTime is set.
        /// </summary>
        protected DateTime
            dt_LastSyncTime = DateTime.MinValue;
        protected IContainer
            m_Parent;
        #endregion

        #region Public Props
        public virtual string Name
        {
            get
            {
                return s_Name;
            }
            set 
            {
                s_Name = value;
            }
        }
        public virtual string Description
        {
            get { return s_Desc; }
            set { s_Desc = value; }
        }
        public virtual IContainer Parent
        {
            get { return m_Parent; }
            set { m_Parent = value; }
        }
        public virtual string ThumbnailName
        {
            get { return s_ThumbName; }
            set { s_ThumbName = value; }
        }
        public virtual string LocalCopyName
        {
            get { return s_LocalCopyName; }
            set { s_LocalCopyName = value; }
        }
        /// <summary>
        /// Plain concatenation with no separator: a parent FullName of "Trips/" and a name of
        /// "beach.jpg" give "Trips/beach.jpg", so any separator must already end the parent's
        /// value.
        /// </summary>
        public virtual string FullName
        {
            get 
            {
                if (m_Parent != null)
                    return m_Parent.FullName + s_Name;
                else
                    return s_Name;
            }            
        }
        /// <summary>
        /// Built the same way from the parent's ThumbnailFullPath and s_ThumbName; Thumbnail reads
        /// this path.
        /// </summary>
        public virtual string ThumbnailFullPath
        {
            get 
            {
                if (m_Parent != null)
                    return m_Parent.ThumbnailFullPath + s_ThumbName;
                else
                    return s_ThumbName;
            }
        }

        public virtual string LocalCopyFullPath
        {
            get 
            {

                if (m_Parent != null)
                    return m_Parent.LocalCopyFullPath + s_LocalCopyName;
                else
                    return s_LocalCopyName;
            }            
        }
        public virtual DateTime LastSyncTime
        {
            get { return dt_LastSyncTime; }
            set { dt_LastSyncTime = value; }
        }
        /// <summary>
        /// Returns the nearest ancestor that is an IService, with the parent's own Owner carrying
        /// the search upward. At the root, the item itself is returned if it is an IService,
        /// otherwise null.
        /// </summary>
        public virtual IService Owner
        {
            get
            {
                if (m_Parent != null)
                {
                    if (m_Parent is IService)
                        return m_Parent as IService;
                    else
                        return m_Parent.Owner;
                }
                else
                    return this as IService;
            }
        }
        /// <summary>
        /// Returns null unless the path names an existing file or starts with "http" in any letter
        /// case.
        /// </summary>
        public virtual BitmapSource Thumbnail
        {
            get
            {
                string fullpath = this.ThumbnailFullPath;
                if (System.IO.File.Exists(fullpath) || (!string.IsNullOrEmpty(fullpath) && fullpath.StartsWith("http", StringComparison.OrdinalIgnoreCase)))
                {
                    
                    short 
                        thumbWidth = 160,
                        thumbHeight = 120;
                    fullpath = fullpath.ToLowerInvariant();
                    if (string.IsNullOrEmpty(fullpath))
                    {
                        return null;
                    }
                    // Web paths are handed to WPF with a request cache policy that uses a cached
                    // copy when one exists and fetches otherwise; no size limit or clone is
                    // applied.
                    if (fullpath.StartsWith("http"))
                    {
                        BitmapImage cached = new BitmapImage(new Uri(fullpath), new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable));
                        return cached;
                    }
                    bool
                        IsDir = false;
                    System.IO.FileInfo
                        f = new FileInfo(fullpath);
                    // Missing or zero-length files give null, and a directory also gives null
                    // through IsDir.
                    if (!f.Exists || f.Length <= 0)
                    {
                        if (System.IO.Directory.Exists(fullpath))
                        {
                            IsDir = true;
                        }
                        else
                            return null;
                    }

                    if (IsDir)
                        return null;
                    // Only these seven image extensions are decoded; any other extension gives
                    // null.
                    string ext = System.IO.Path.GetExtension(fullpath).ToLowerInvariant();
                    if (ext != ".jpg"
                        && ext != ".jpeg"
                        && ext != ".png"
                        && ext != ".tiff"
                        && ext != ".tif"
                        && ext != ".bmp"
                        && ext != ".gif")
                    {
                        return null;
                    }
                    //don't cache image on disk
                    BitmapDecoder decoder = BitmapDecoder.Create(
                                                new Uri(fullpath),
                                                BitmapCreateOptions.None,
                                                BitmapCacheOption.None);

                    // Prefers the first frame's embedded thumbnail, then the container thumbnail,
                    // then the preview, so the full image is decoded only when none of them
                    // exists.
                    BitmapSource sourceThumb = decoder.Frames[0].Thumbnail;
                    if (sourceThumb == null)
                        sourceThumb = decoder.Thumbnail;
                    if (sourceThumb == null)
                        sourceThumb = decoder.Preview;
                    if (sourceThumb != null)
                    {
                        //clone to avoid lock on sys bitmap
                        return GetClone(sourceThumb);
                    }
                    else
                    {
                        // Fallback: decode the whole file from a stream, scaled during decoding to
                        // 160 by 120; with both sizes set, WPF does not keep the aspect ratio.
                        BitmapImage thumb = new BitmapImage();
                        thumb.BeginInit();
                        thumb.StreamSource = new FileStream(fullpath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        if (thumbWidth != 0 && thumbHeight != 0)
                        {
                            thumb.DecodePixelWidth = thumbWidth;
                            thumb.DecodePixelHeight = thumbHeight;
                        }
                        thumb.CacheOption = BitmapCacheOption.None;
                        thumb.CreateOptions = BitmapCreateOptions.None;
                        thumb.EndInit();
                        //clone to avoid lock
                        BitmapSource retThum = GetClone(thumb);
                        // The clone holds its own pixels, so the stream can be closed before
                        // returning.
                        thumb.StreamSource.Close();
                        thumb.StreamSource.Dispose();
                        return retThum;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Copies the pixels into a new frozen BitmapSource at 96 DPI, keeping size, format and
        /// palette, so the result no longer depends on the decoder or its file and can be used from
        /// other threads.
        /// </summary>
        private static BitmapSource GetClone(BitmapSource bs)
        {
            // clone it so that we don't need to hold a lock on the file
            System.Windows.Media.PixelFormat format = bs.Format;
            // Bytes per pixel, rounded up, times width: a 32-bit format 160 pixels wide gives 4 *
            // 160 = 640 bytes per row, and 120 rows need a 76800-byte buffer.
            int stride = (((format.BitsPerPixel / 8) + ((bs.Format.BitsPerPixel % 8) > 0 ? 1 : 0)) * bs.PixelWidth);
            byte[] buffer = new byte[stride * bs.PixelHeight];
            bs.CopyPixels(buffer, stride, 0);
            BitmapSource copy = BitmapSource.Create(bs.PixelWidth, bs.PixelHeight, 96, 96, bs.Format, bs.Palette, buffer, stride);
            copy.Freeze();
            return copy;
        }
        #endregion
    }
    
}
