/*
 * Keeps one web album photo in step with a local file: it downloads the full image or its
 * thumbnail, saves an edited image as JPEG, and uploads it back to the album. The local file name
 * is the parent folder path plus the photo ID, so every file step first checks that the ID is a
 * usable file name. Downloads and uploads run on thread pool threads. They report progress through
 * DownloadStartTime, DownloadSize and DownloadAmount, and signal the end through
 * SetActionComplete. An upload replaces the ID with the one the server returns, then moves the
 * local file to the matching new path.
 */
using System;
using System.Linq;
using WelnoTix.Base;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Threading;

namespace WelnoTix.PicasaWAService
{
    public class PicasaPhoto : PhotoBase
    {

        private String s_PhotoID;
        private String s_Link;
        private String s_ThumbLink;
        /// <summary>
        /// Built once in the constructor from the parent's thumbnail folder and the photo ID; it is
        /// not rebuilt when UploadPhoto changes s_PhotoID.
        /// </summary>
        private String s_ThumbNailPath = "";
        private String s_PubLink = "";
        private DateTime m_PubDate;
        public DateTime PubDate
        {
            get { return m_PubDate; }
            set { m_PubDate = value; }
        }
        public override String LocalCopyFullPath
        {
            // The ID is appended directly to the parent's path, so the parent path must end in a
            // separator for the file to land inside that folder.
            get { return Parent.LocalCopyFullPath + s_PhotoID; }
        }
        public override string ThumbnailFullPath
        {
            get
            {
                // Callers get null until a thumbnail file actually exists on disk, for example
                // before GetThumbNail has run.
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
        public PicasaPhoto(String id, String name, String link, String thumbLink, String pubLink, IContainer parent)
        {
            s_PhotoID = id;
            // AddPhoto passes a null ID, so a new local photo gets the current UTC tick count as a
            // temporary ID until an upload replaces it with the server's ID.
            if (id == null) { s_PhotoID = DateTime.UtcNow.Ticks.ToString(); }
            s_Name = name;
            s_Link = link;
            s_ThumbLink = thumbLink;
            s_PubLink = pubLink;
            // With a null link, as from AddPhoto, Path.GetExtension returns null.
            s_FileExtension = Path.GetExtension(link);
            m_Parent = parent;
            s_ThumbNailPath = Parent.ThumbnailFullPath + s_PhotoID + ".jpg";
        }

        public override void GetLocalCopy()
        {
            // Returns at once; the download runs on a worker thread, and its errors are logged
            // there rather than thrown to the caller.
            ThreadPool.QueueUserWorkItem(GetPhoto);
        }

        public override void SyncLocalcopy()
        {
            // not supported!
            throw new UnsupportedFileOperationException();
        }

        public override void DeleteLocalCopy()
        {
            EnsurePhotoIDIsFileName();
            File.Delete(LocalCopyFullPath);
        }

        private void EnsurePhotoIDIsFileName()
        {
            // Rejects null or empty IDs, "." and "..", and any character not allowed in a file
            // name. This keeps LocalCopyFullPath and the thumbnail path one plain file inside the
            // parent folder.
            if (string.IsNullOrEmpty(s_PhotoID) || s_PhotoID == "." || s_PhotoID == ".." ||
                s_PhotoID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new InvalidDataException("Photo ID is not a valid file name.");
            }
        }

        /// <summary>
        /// Used only when the response gives no length (ContentLength of -1), so the whole body is
        /// buffered in memory.
        /// </summary>
        private static byte[] ReadToEnd(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }


        public override void LoadMetaData()
        {
            // not supported!
            throw new UnsupportedFileOperationException();
        }

        public override void SavemetaData()
        {
            // not supported!
            throw new UnsupportedFileOperationException();
        }
        public void GetThumbNail()
        {
            EnsurePhotoIDIsFileName();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(s_ThumbLink);
            //Make a GET request, to get the picture
            request.Method = "GET";
            WebResponse response = request.GetResponse();
            //Get the bytes contained in the response
            int tot_bytesToRead = (int)response.ContentLength;
            int read_bytes = 0;
            // A length of -1 gives an empty array here, which ReadToEnd then replaces. The while
            // loop below is skipped because 0 < -1 is false.
            Byte[] bytes = new Byte[Math.Max(tot_bytesToRead, 0)];

            Stream outputStream = response.GetResponseStream();
            if (tot_bytesToRead < 0)
            {
                bytes = ReadToEnd(outputStream);
            }
            while (read_bytes < tot_bytesToRead)
            {
                // Read may return fewer bytes than asked, so the loop keeps the running offset; it
                // stops early if the stream ends.
                int nbr = outputStream.Read(bytes, read_bytes, tot_bytesToRead - read_bytes);
                if (nbr == 0) break;
                read_bytes += nbr;
            }
            outputStream.Close();

            //Save the picture to the save path
            FileStream fs = File.Create(s_ThumbNailPath);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
            response.Close();
        }

        private void GetPhoto(object state)
        {
            try
            {
            EnsurePhotoIDIsFileName();
            string path = LocalCopyFullPath;

            HttpWebRequest newRequest = (HttpWebRequest)WebRequest.Create(s_Link);
            //Make a GET request, to get the picture
            newRequest.Method = "GET";
            // HttpWebRequest.Timeout is in milliseconds, so this allows 250 seconds for the
            // response.
            newRequest.Timeout = 250000;
            WebResponse newResponse = newRequest.GetResponse();

            //Get the bytes contained in the response
            int total_bytesToRead = (int)newResponse.ContentLength;
            int read_bytes = 0;
            int bytesNeeded = 0;
            byte[] bytes = new Byte[Math.Max(total_bytesToRead, 0)];
            DownloadStartTime = DateTime.UtcNow;
            // Progress counters start here; with an unknown length they are set to the full
            // buffered size in one step.
            DownloadSize = total_bytesToRead;
            DownloadAmount = 0;

            Stream outputStream = newResponse.GetResponseStream();
            if (total_bytesToRead < 0)
            {
                bytes = ReadToEnd(outputStream);
                DownloadSize = bytes.Length;
                DownloadAmount = bytes.Length;
            }
            while (read_bytes < total_bytesToRead)
            {
                bytesNeeded = total_bytesToRead - read_bytes;
                // Reads at most 1024 bytes at a time so DownloadAmount moves in small steps. For
                // example, 2500 bytes arrive as reads of up to 1024, 1024 and 452.
                int nbr = outputStream.Read(bytes, read_bytes, bytesNeeded > 1024 ? 1024 : bytesNeeded);
                if (nbr == 0) break;
                read_bytes += nbr;
                DownloadAmount = read_bytes;
            }
            outputStream.Close();

            //Save the picture to the save path
            FileStream fs = File.Create(path);
            {
                //write stream
                fs.Write(bytes, 0, bytes.Length);
                //close stream
                fs.Close();
            }
            // Marks the action complete only after the file is written; any exception skips this
            // and is only logged.
            SetActionComplete();
            newResponse.Close();
            }
            catch (Exception e)
            {
                WelnoTixConfig.Instance.LogError(e);
            }
        }


        public override void SavePhoto(BitmapSource bs)
        {
            // This is the total pixel buffer size, not a row stride: 100 by 50 pixels gives 20000
            // bytes. The row stride below is 400 bytes.
            int stride = bs.PixelHeight * bs.PixelWidth * 4 ; // 4 bytes per pixel
            int width = bs.PixelWidth * 4;
            var fixedImage = new byte[stride];

            bs.CopyPixels(fixedImage, width, 0);


            // Builds a new bitmap from the copied pixels with the same size, DPI, format and
            // palette, and the encoder works from that.
            var fixedBs = BitmapSource.Create(bs.PixelWidth, bs.PixelHeight, bs.DpiX, bs.DpiY, bs.Format, bs.Palette, fixedImage, width); 


            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            // The image is saved as a JPEG at quality 90, overwriting any existing local copy.
            encoder.QualityLevel = 90;
            encoder.Frames.Add(BitmapFrame.Create(fixedBs));

            EnsurePhotoIDIsFileName();
            using (FileStream fs = File.Create(LocalCopyFullPath))
            {
                encoder.Save(fs);
            }
            encoder = null;
            // The upload starts only after the using block has closed the file, so UploadPhoto can
            // open it for reading.
            ThreadPool.QueueUserWorkItem(UploadPhoto);
        }

        public void UploadPhoto(object state)
        {
            try
            {
                string filePath = LocalCopyFullPath;
                // Both casts use as, so a different Owner or Parent type leaves null and fails
                // later with a NullReferenceException. The catch below only logs it.
                PicasaConnector p_object = Owner as PicasaConnector;
                PicasaPhotoAlbum p_album = Parent as PicasaPhotoAlbum;

                if (s_Name == null)
                    throw new ArgumentNullException("title");
                string title = Path.GetFileNameWithoutExtension(filePath);

                FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open,
                                                         System.IO.FileAccess.Read,
                                                         System.IO.FileShare.ReadWrite);
                if (fileStream == null)
                {
                    throw new ArgumentNullException("input");
                }
                else if (!fileStream.CanRead)
                {
                    throw new ArgumentException("Cannot read from stream", "input");
                }

                // upload to this url for new image uploads:
                // create url, don't use album's link because it is only valid after posting
                string uploadUrl = "https://picasaweb.google.com/data/feed/api/user/" + p_object.UserName + "/albumid/" + p_album.AlbumID;

                MultipartRequest request = new MultipartRequest(p_object, uploadUrl);
                MemoryStream memStream = null;
                // With write buffering off, the request needs ContentLength before
                // GetRequestStream. The whole multipart body is therefore built in memStream first
                // so its length is known.
                request.Request.AllowWriteStreamBuffering = false;


                memStream = new MemoryStream();
                request.OutputStream = memStream;

                // The body is built in a fixed order: an Atom metadata part, then the JPEG part.
                // Each part ends with EndPartialContent and then EndPart.
                request.BeginPart(true);
                request.AddHeader("Content-Type: application/atom+xml; \r\n", true);

                /* --------------- sub part 1 : image metadata */

                StringWriter stringWriter = new StringWriter();
                XmlTextWriter xml = new XmlTextWriter(stringWriter);

                xml.Formatting = Formatting.Indented;
                xml.Indentation = 2;
                xml.Namespaces = true;

                xml.WriteStartElement(null, "entry", null);
                xml.WriteAttributeString("xmlns", null, "http://www.w3.org/2005/Atom");
                xml.WriteAttributeString("xmlns", "media", null, "http://search.yahoo.com/mrss/");
                xml.WriteAttributeString("xmlns", "gphoto", null, "http://schemas.google.com/photos/2007");


                // The entry's title and summary come from the photo's name and description fields,
                // not from the file name.
                xml.WriteElementString("title", s_Name);
                xml.WriteElementString("summary", s_Desc);

                // category
                string[] attr = { "scheme", "http://schemas.google.com/g/2005#kind",
                "term", "http://schemas.google.com/photos/2007#photo" };

                xml.WriteStartElement(null, "category", null);
                for (int i = 0; i < attr.Length; i += 2)
                {
                    xml.WriteAttributeString(attr[i], attr[i + 1]);
                }
                xml.WriteRaw(null);
                xml.WriteEndElement();


                xml.Close();

                string atomPayload = stringWriter.ToString();
                request.WriteContent(atomPayload);

                request.EndPartialContent();
                request.EndPart(false);

                request.BeginPart();

                request.AddHeader("Content-Type: image/jpeg\r\n", true);

                /* --------------- sub part 2 : image */

                byte[] buffer = new Byte[8192];

                int bytesRead = 0;
                // Copies the JPEG into the second part in 8192-byte chunks.
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    request.WritePartialContent(buffer, 0, bytesRead);
                }
                fileStream.Close();

                request.EndPartialContent();

                request.EndPart(true);

                #region write headers, input, trailer and begin sending
                // The whole multipart body is measured here; this length drives both ContentLength
                // and the upload progress total.
                int streamData = (int)memStream.Length;
                request.Request.ContentLength = streamData;

                // add image data
                s_ActionVerb = "Uploading";
                OnPropertyChanged("ActionVerb");
                DownloadStartTime = DateTime.UtcNow;
                DownloadSize = streamData;
                DownloadAmount = 0;
                using (Stream stream = request.Request.GetRequestStream())
                {
                    // GetBuffer can be longer than the data, so the loop is bounded by streamData.
                    // For example, 40000 bytes go out as 16384, 16384 and 7232.
                    byte[] memBuffer = memStream.GetBuffer();
                    int written;
                    int offset = 0;
                    while (offset < streamData)
                    {
                        written = Math.Min(16384, streamData - offset);
                        stream.Write(memBuffer, offset, written);
                        DownloadAmount += written;
                        offset += written;
                    }
                }
                #endregion

                #region read response over the established connection
                string result = request.GetResponseAsString();

                // load results in Xml
                XmlDocument docPicasa = new XmlDocument();
                docPicasa.XmlResolver = null;
                docPicasa.LoadXml(result);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(docPicasa.NameTable);
                AddDefaultNamespaces(nsmgr);

                // top node
                XmlNode entryNode = docPicasa.SelectSingleNode("atom:entry", nsmgr);
                // Replaces the temporary tick-based ID with the server's ID. This changes
                // LocalCopyFullPath, so the file saved under the old name is copied to the new
                // name and the old one deleted.
                s_PhotoID = entryNode.SelectSingleNode("gphoto:id", nsmgr).InnerXml;
                EnsurePhotoIDIsFileName();
                File.Copy(filePath, LocalCopyFullPath, true);
                File.Delete(filePath);
                SetActionComplete();

                #endregion
            }
            catch (Exception e)
            {
                WelnoTixConfig.Instance.LogError(e);
            }
        }

        /// <summary>
        /// The XPath queries use these prefixes, so they must be registered before any
        /// SelectSingleNode call with "atom:" or "gphoto:".
        /// </summary>
        internal void AddDefaultNamespaces(XmlNamespaceManager nsmgr)
        {
            nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            nsmgr.AddNamespace("photo", "http://www.pheed.com/pheed/");
            nsmgr.AddNamespace("media", "http://search.yahoo.com/mrss/");
            nsmgr.AddNamespace("gphoto", "http://schemas.google.com/photos/2007");
            nsmgr.AddNamespace("batch", "http://schemas.google.com/gdata/batch");
        }

    }
}
