/*
 * Represents one image result, downloading the thumbnail and full image over HTTP. The constructor
 * derives a display name from the URL and a GUID-based thumbnail path inside the parent folder's
 * thumbnail directory. GetThumbNail runs synchronously and writes the file, then announces the
 * change. GetThumbNailAsync and GetLocalCopy move the thumbnail and full-image downloads onto pool
 * threads. Both downloads read into memory in 1024-byte chunks and write the file only once the
 * expected byte count has arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using WelnoTix.Base;
using System.Net;


namespace WelnoTix.GoogleImageSearchService
{
    public class GoogleSearchPhoto: PhotoBase
    {
        private string s_ImageUrl = "";
        private string s_ThumbUrl = "";
        private string s_ThumbnailPath = "";
        private string s_ImageID = "";

        public GoogleSearchPhoto(string imageUrl, string thumbUrl, string title, GoogleSearchFolder parent)
        {
            // Parsing the raw URL up front throws on a malformed address before any state is set;
            // the host is used for the title.
            Uri uri = new Uri(imageUrl);
            s_ImageID = Guid.NewGuid().ToString();
            s_ImageUrl = Uri.UnescapeDataString(imageUrl);
            
            if (thumbUrl != null)
                s_ThumbUrl = Uri.UnescapeDataString(thumbUrl);

            string extension = Path.GetExtension(s_ImageUrl);

            //Get rid of any extension queries, (such as "?"... "&"...) pulled from google search
            int temp = extension.IndexOfAny(new char[] { '?', '=', '&' });
            if (temp > 0)
                extension = extension.Remove(temp);            
            
            s_Name = Path.GetFileNameWithoutExtension(s_ImageUrl) + extension;
            s_Title = s_Name + " from " + uri.Host;

            m_Parent = parent;

            s_LocalCopyName = s_ImageID;

            // A fresh GUID names the file, so two results with the same file name never overwrite
            // each other's thumbnail.
            s_ThumbnailPath = Parent.ThumbnailFullPath + s_ImageID + extension;
        }

 
        public override string ThumbnailFullPath
        {
            get
            {
                // Returns null until the downloaded file exists, so callers see no thumbnail
                // before GetThumbNail finishes.
                if (File.Exists(s_ThumbnailPath))
                    return s_ThumbnailPath;

                return null;
            }
            
        }
         
        public override string FullName
        {
            get { return s_ImageUrl; }
            
        }


        /// <summary>
        /// Returns at once; progress is reported through DownloadAmount and completion through
        /// SetActionComplete in GetPhoto.
        /// </summary>
        public override void GetLocalCopy()
        {            
            //Do download in a background thread
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(GetPhoto));
        }

        public override void SyncLocalcopy()
        {
           throw new UnsupportedFileOperationException();
        }

        public override void DeleteLocalCopy()
        {
            // Delete failures are swallowed, so a file that is locked simply stays on disk.
            if (File.Exists(LocalCopyFullPath))
            {
                try
                {
                    File.Delete(LocalCopyFullPath);
                }
                catch { } //best effort
            }
        }
        public override void LoadMetaData()
        {
            throw new UnsupportedFileOperationException();
        }
        public override void SavemetaData()
        {
            throw new UnsupportedFileOperationException();
        }


        public void GetThumbNail()
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(s_ThumbUrl);
            request.Method = "GET";
                     
            WebResponse response = request.GetResponse();
           
            
            // ContentLength is -1 when the server sends no length, which the loop below treats as
            // "read until the stream ends".
            int contentLength = (int)response.ContentLength;             
            
            int amountDownloaded = 0;
            byte[] buffer = new byte[1024];   
            MemoryStream data = new MemoryStream();
          
            dt_DownloadStartTime = DateTime.UtcNow;
            i_TotalDownloadSize = contentLength;
            
            Stream responsestream = response.GetResponseStream();
           
            //Continue reading data until we have read everything
            while (contentLength < 0 || amountDownloaded < contentLength)
            {
                int toRead = buffer.Length;
                // With a known length the last read is capped to what remains: for 2500 bytes,
                // after 2048 are read only 452 are requested.
                if (contentLength >= 0 && contentLength - amountDownloaded < toRead)
                    toRead = contentLength - amountDownloaded;
                int bytesRead = responsestream.Read(buffer, 0, toRead);
                // A zero-byte read means the stream ended, which is the only exit when the length
                // is unknown.
                if (bytesRead <= 0)
                    break;
                data.Write(buffer, 0, bytesRead);
                amountDownloaded += bytesRead;
                i_AmountDownloaded = amountDownloaded;
            }            

            responsestream.Close();   

            // When the length was known and fewer bytes arrived, no file is written and the
            // response is closed before the exception propagates to the caller.
            if (contentLength > 0 && amountDownloaded < contentLength)
            {
                response.Close();
                throw new IOException("The response ended before the reported content length was received.");
            }
    
            FileStream thumbstream = File.Create(s_ThumbnailPath);
            data.WriteTo(thumbstream);
            thumbstream.Close();
            response.Close();
    
            // Raised only after the file is closed, so listeners that re-read ThumbnailFullPath
            // find the complete file.
            base.OnPropertyChanged("Thumbnail");
            
        }

        public void GetThumbNailAsync()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ThreadGetThumbnail));

        }

        /// <summary>
        /// Any failure is swallowed, so an unreachable thumbnail just leaves ThumbnailFullPath
        /// returning null.
        /// </summary>
        private void ThreadGetThumbnail(object state)
        {
            try
            {
                GetThumbNail();
            }
            catch { }//do nothing if we can't download thumbnail
             
        }


        private void GetPhoto(object state)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(s_ImageUrl);
                // Timeout is in milliseconds, so this allows about four minutes for the full
                // image.
                request.Timeout = 250000;
                request.Method = "GET";
                DownloadStartTime = DateTime.UtcNow; 
                DownloadAmount = 0;
                WebResponse response = request.GetResponse();
                int contentLength = (int)response.ContentLength;
                int amountDownloaded = 0;
                byte[] buffer = null;

                //Nothing to download if the server reports no content
                if (contentLength == 0)
                    return;  
                
                buffer = new byte[1024]; 
                MemoryStream data = new MemoryStream();
              
                DownloadSize = contentLength;

                Stream responsestream = response.GetResponseStream();
                
                //Continue reading data until we have read everything
                while (contentLength < 0 || amountDownloaded < contentLength)
                {
                    // Requests the remaining byte count, capped to the buffer; with an unknown
                    // length (-1) it always requests a full 1024 bytes.
                    int toRead = contentLength - amountDownloaded;
                    if (contentLength < 0 || toRead > buffer.Length)
                        toRead = buffer.Length;
                    int bytesRead = responsestream.Read(buffer, 0, toRead);
                    if (bytesRead <= 0)
                        break;
                    data.Write(buffer, 0, bytesRead);
                    amountDownloaded += bytesRead;
                    DownloadAmount = amountDownloaded;
                }            

                responsestream.Close();        

                // With an unknown length this is never true, since any count read is at least -1,
                // so whatever arrived is saved.
                if (amountDownloaded < contentLength)
                {
                    response.Close();
                    throw new IOException("The response ended before the reported content length was received.");
                }

                FileStream fsout = File.Create(LocalCopyFullPath);
                data.WriteTo(fsout);
                fsout.Close();
                // Runs only after the file has been fully written and closed.
                SetActionComplete();
                response.Close();

            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);                
            }
        }

        public override string ObjectType
        {
            get { return "GoogleSearchPhoto"; }

        }

       
    }
}
