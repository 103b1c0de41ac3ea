/*
 * Represents a photo kept on Flickr and mirrored to local files under its parent container's
 * paths. Transfers run on thread-pool workers. GetLocalCopy queues GetPhoto, which downloads the
 * image, writes it to LocalCopyFullPath and calls SetActionComplete. SavePhoto writes a bitmap to
 * that path as a JPEG and then queues UploadPhoto. UploadPhoto sends a signed multipart POST,
 * takes the new photo id from the XML reply and copies the file to the path for that id. Both
 * workers report progress through DownloadStartTime, DownloadSize and DownloadAmount, and they log
 * failures instead of rethrowing them.
 */
using System.Text;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml;
using WelnoTix.Base;
using System.Threading;

namespace WelnoTix.FlickrService
{
	public class FlickrPhoto : PhotoBase
	{
        private String s_PhotoID;
        private String s_Link;
        private String s_ThumbLink;
        /// <summary>
        /// The constructor sets this to the parent's thumbnail directory plus the id plus ".jpg",
        /// and GetThumbNail writes the image here.
        /// </summary>
        private String s_ThumbNailPath = "";
        private String s_PubLink = "";
		
		#region Properties
        public String PhotoID
        {
            get { return s_PhotoID; }
            set { s_PhotoID = value; }
        }

        public override String LocalCopyFullPath
        {
            get
            {
                // The parent path and the id are joined with no separator or extension, so this
                // path changes once UploadPhoto replaces s_PhotoID.
                return Parent.LocalCopyFullPath + s_PhotoID;
            }
        }

        public override String ThumbnailFullPath
		{
            get
            {
                // This returns null until GetThumbNail has written the file, so callers can test
                // whether a local thumbnail exists.
                if (File.Exists(s_ThumbNailPath))
                {
                    return s_ThumbNailPath;
                }
                else
                {
                    return null;
                }
		    }
		}

		#endregion Properties
		

		#region Constructors
        public FlickrPhoto(String id, String name, String link, String thumbLink, String pubLink, IContainer parent)
		{
            s_PhotoID = id;
            // With no id, the current UTC tick count becomes the id so that local paths can still
            // be built, and a successful upload later overwrites it.
            if (id == null)
            {
                s_PhotoID = DateTime.UtcNow.Ticks.ToString();
            }
			s_Name = name;
            s_Link = link;
            s_ThumbLink = thumbLink;
            s_PubLink = pubLink;
            // The extension comes from the download link, so a link ending "/123_abc.jpg" gives
            // ".jpg".
            s_FileExtension = Path.GetExtension(link);
            m_Parent = parent;
            // This line must follow the assignment of m_Parent, because it reads Parent.
            s_ThumbNailPath = Parent.ThumbnailFullPath + s_PhotoID + ".jpg";
        }
		#endregion Constructors
		

		#region Methods
        public override void GetLocalCopy()
		{
            // The call returns at once, and completion is signalled by SetActionComplete inside
            // GetPhoto.
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetPhoto));
		}

		public override void SyncLocalcopy()
		{
			throw new UnsupportedFileOperationException();
		}

        public override void DeleteLocalCopy()
        {
            File.Delete(LocalCopyFullPath);
        }

		public override void LoadMetaData()
		{
			throw new UnsupportedFileOperationException();
		}

		public override void SavemetaData()
		{
			throw new UnsupportedFileOperationException();
		}

		public override void SavePhoto(BitmapSource bs)
		{
            // Despite its name, stride holds the whole buffer size, and size holds the row stride.
            // A 100x50 image gives 20000 bytes and rows of 400 bytes. Both assume four bytes per
            // pixel.
            int stride = bs.PixelHeight * bs.PixelWidth * 4;
            int size = bs.PixelWidth * 4;
            byte[] pixels = new byte[stride];
            bs.CopyPixels(pixels, size, 0);
            BitmapSource bitmapSource = BitmapSource.Create(bs.PixelWidth, bs.PixelHeight, bs.DpiX, bs.DpiY, bs.Format, bs.Palette, pixels, size);
		    JpegBitmapEncoder b = new JpegBitmapEncoder();
            b.QualityLevel = 90;
            b.Frames.Add(BitmapFrame.Create(bitmapSource));
            // File.Create overwrites any existing local copy. The stream closes before the upload
            // is queued, so UploadPhoto can read the file.
            using (FileStream bitmapStream = File.Create(LocalCopyFullPath))
            {
                b.Save(bitmapStream);
            }
            b = null;
            // No state is passed, so UploadPhoto falls back to LocalCopyFullPath.
            ThreadPool.QueueUserWorkItem(new WaitCallback(UploadPhoto));
        }

		public void GetThumbNail()
		{
			// This runs on the caller's thread without a catch, so network and file errors reach
			// the caller.
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(s_ThumbLink);
			req.Method = "GET";
			WebResponse resp = req.GetResponse();

			byte[] chunk = new byte[4096];
			using (MemoryStream ms = new MemoryStream())
			{
				Stream st = resp.GetResponseStream();
				int bc;
				while ((bc = st.Read(chunk, 0, chunk.Length)) > 0)
				{
					ms.Write(chunk, 0, bc);
				}
				st.Close();

				// The whole response is buffered first, so the file is created only after the
				// download finishes.
				FileStream fs = File.Create(s_ThumbNailPath);
				ms.WriteTo(fs);
				fs.Close();
			}

            resp.Close();
		}

        public void UploadAsync(String fullPath)
        {
            // fullPath becomes the worker state, and the file at that path is deleted after a
            // successful upload.
            ThreadPool.QueueUserWorkItem(new WaitCallback(UploadPhoto), fullPath);
        }
		#endregion Methods
		
		private void GetPhoto(Object state)
		{
            try
            {
            String fullpath = LocalCopyFullPath;
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(s_Link);
            req.Timeout = 250000;
            req.Method = "GET";
            WebResponse resp = req.GetResponse();

			long contentLength = resp.ContentLength;
			// A missing length (-1) or one above int.MaxValue becomes 0, so a DownloadSize of 0
			// means the size is unknown.
			int fileSize = (contentLength > 0 && contentLength <= int.MaxValue) ? (int)contentLength : 0;
			int offset = 0;

			byte[] chunk = new byte[1024];
            DownloadStartTime = DateTime.UtcNow;
            DownloadSize = fileSize;
            DownloadAmount = 0;

			using (MemoryStream ms = new MemoryStream())
			{
				Stream st = resp.GetResponseStream();
				int bc;
				while ((bc = st.Read(chunk, 0, chunk.Length)) > 0)
				{
					ms.Write(chunk, 0, bc);
					offset += bc;
	                DownloadAmount = offset;
				}
	            st.Close();

	            FileStream fs = File.Create(fullpath);
	            ms.WriteTo(fs);
				fs.Close();
			}
            // This is reached only without an exception; failures go to the log and the action is
            // never marked complete.
            SetActionComplete();
            resp.Close();
            }
            catch (Exception e)
            {
                WelnoTixConfig.Instance.LogError(e);
            }
        }


        private void UploadPhoto(Object state)
        {
            try
            {
                // If Owner is not a FlickrConnector, m_Connector is null and its first use throws
                // into the catch below.
                FlickrConnector m_Connector = Owner as FlickrConnector;
                var fullpath = (state as String) ?? LocalCopyFullPath;
                // This title only names the photo part's filename, while the form's "title" field
                // uses the Title property.
                String title = Path.GetFileNameWithoutExtension(fullpath);
                String url = "https://api.flickr.com/services/upload/";
                String boundary = "FLICKR_MIME_" + DateTime.Now.ToString("yyyyMMddhhmmss", DateTimeFormatInfo.InvariantInfo);

                // The signature input is the secret followed by each key and its value in sorted
                // key order. For these keys that is secret + "api_key" + key + "auth_token" +
                // token + "title" + Title, and the result is hashed into api_sig.
                StringBuilder dataToHash = new StringBuilder(m_Connector.Secret, 2048);
                Dictionary<String, String> dict = new Dictionary<String, String>();
                dict.Add("title", Title);
                dict.Add("api_key", m_Connector.ApiKey);
                dict.Add("auth_token", m_Connector.AccessToken);

                String[] ka = new String[dict.Keys.Count];
                dict.Keys.CopyTo(ka, 0);
                // The keys are sorted so that the hash sees a fixed order.
                Array.Sort(ka);

                StringBuilder formatBuilder = new StringBuilder();
                foreach (string key in ka)
                {
                    dataToHash.Append(key);
                    dataToHash.Append(dict[key]);

                    formatBuilder.Append("--" + boundary + "\r\n");
                    formatBuilder.Append("Content-Disposition: form-data; name=\"" + key + "\"\r\n");
                    formatBuilder.Append("\r\n");
                    formatBuilder.Append(dict[key] + "\r\n");
                }


                // api_sig is added after the loop because it is not itself part of the hashed
                // data.
                formatBuilder.Append("--" + boundary + "\r\n");
                formatBuilder.Append("Content-Disposition: form-data; name=\"api_sig\"\r\n");
                formatBuilder.Append("\r\n");
                formatBuilder.Append(m_Connector.CalculateMD5Hash(dataToHash.ToString()) + "\r\n");

                //Photo header
                formatBuilder.Append("--" + boundary + "\r\n");
                formatBuilder.Append("Content-Disposition: form-data; name=\"photo\"; filename=\"" + Path.GetFileName(title) + "\"\r\n");
                formatBuilder.Append("Content-Type: image/jpeg\r\n");
                formatBuilder.Append("\r\n");

                UTF8Encoding encoding = new UTF8Encoding();
                byte[] formitembytes = encoding.GetBytes(formatBuilder.ToString());

                byte[] fileData = File.ReadAllBytes(fullpath);

                // The leading CRLF ends the photo bytes, and the boundary with a trailing "--"
                // closes the multipart body.
                byte[] boundarybytes = encoding.GetBytes("\r\n--" + boundary + "--\r\n");

                //Merge form and image data
                byte[] completeRequest = new byte[formitembytes.Length + fileData.Length + boundarybytes.Length];
                Buffer.BlockCopy(formitembytes, 0, completeRequest, 0, formitembytes.Length);
                Buffer.BlockCopy(fileData, 0, completeRequest, formitembytes.Length, fileData.Length);
                Buffer.BlockCopy(boundarybytes, 0, completeRequest, formitembytes.Length + fileData.Length, boundarybytes.Length);

                //HTTP POST requires header be correct
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                int dataLength = completeRequest.Length;
                // ContentLength must equal the exact byte count of completeRequest.
                request.ContentLength = dataLength;
                // Listeners are notified so that the action shown switches from downloading to
                // uploading.
                s_ActionVerb = "Uploading";
                OnPropertyChanged("ActionVerb");

                DownloadStartTime = DateTime.UtcNow;
                DownloadSize = dataLength;
                DownloadAmount = 0;

                using (Stream requestStream = request.GetRequestStream())
                {
                    int position = 0, readAmount = 0;
                    // The body is written in pieces of up to 1024 bytes so that DownloadAmount
                    // advances; 2500 bytes go out as 1024, 1024 and 452.
                    while (position < dataLength)
                    {
                        readAmount = dataLength - position;
                        int write = (readAmount > 1024) ? 1024 : readAmount;
                        requestStream.Write(completeRequest, position, write);
                        position += write;
                        DownloadAmount = position;
                    }
                }

                //catch the confirmation message
                HttpWebResponse webresponse = (HttpWebResponse)request.GetResponse();
                StreamReader responseReader = new StreamReader(webresponse.GetResponseStream());
                String responseBody = responseReader.ReadToEnd();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(responseBody);

                // If the reply has no photoid element, node is null and InnerText throws. The
                // catch then logs it, the file stays where it is and nothing is marked complete.
                XmlNodeList ndlPhotoID = doc.GetElementsByTagName("photoid");
                XmlNode node = ndlPhotoID[0];
                s_PhotoID = node.InnerText;
                responseReader.Close();
                webresponse.Close();

                // fullpath was captured under the old id, so LocalCopyFullPath now names the new
                // id. The file is copied there, overwriting any existing file, and the original is
                // deleted.
                File.Copy(fullpath, LocalCopyFullPath, true);
                File.Delete(fullpath);
                SetActionComplete();
            }
            catch (Exception e)
            {
                WelnoTixConfig.Instance.LogError(e);
            }
        }
    }
}
