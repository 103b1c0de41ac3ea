/*
 * A Facebook photo that can be cached locally, downloaded, resized and uploaded. Its id names the
 * cached full image and its thumbnail under the parent's folders; a photo made without an id gets
 * a tick-based one until an upload returns the real id. GetLocalCopy and UploadAsync run on the
 * thread pool and report progress through DownloadSize and DownloadAmount, while GetThumbNail runs
 * on the caller's thread. SavePhoto writes a scaled JPEG to the cache and then uploads it, and the
 * upload moves the cache file to the new id.
 */
using WelnoTix.Base;
using WelnoTix.FacebookService;
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Web.Script.Serialization;
using System.Text;
using System.IO;
using System.Globalization;


namespace WelnoTix.FacebookService
{
	
	
	/// <summary>
	/// Reply of a photo upload; only the new id is read.
	/// </summary>
	public class FBPhotoUploadResult
	{
		
		
		public string id;
	}
	
	
	public class FacebookPhoto: PhotoBase
	{
		
		
		private string s_PhotoID;
		
		
		private string s_ThumbNailPath;
		
		
		private string s_Link;
		
		
		private string s_ThumbLink;
		
		
		private string s_PubLink;
		
		
		/// <summary>
		/// No extension is added: the cached file is named by the id alone and changes name when
		/// s_PhotoID changes after an upload.
		/// </summary>
		public override string LocalCopyFullPath
		{
			get
			{
				return this.Parent.LocalCopyFullPath + this.s_PhotoID;
			}
		}
		
		
		/// <summary>
		/// Null until GetThumbNail has written the file, so callers must handle a missing
		/// thumbnail.
		/// </summary>
		public override string ThumbnailFullPath
		{
			get
			{
				if (File.Exists(this.s_ThumbNailPath))
				{
					return this.s_ThumbNailPath;
				}
				else
				{
					return null;
				}
			}
		}
		
		
		public FacebookPhoto(string id, string name, string link, string thumbLink, string pubLink, IContainer parent)
		{
			this.s_ThumbNailPath = "";
			this.s_PubLink = "";
			this.s_PhotoID = id;
			if (id == null)
			{
				// A new photo gets the current UTC ticks as its id, which UploadPhoto later
				// replaces with the id Facebook returns.
				this.s_PhotoID = DateTime.UtcNow.Ticks.ToString();
			}
			this.s_Name = name;
			// The extension comes from the source link; Path.GetExtension gives null when link is
			// null, as for photos added through FacebookAlbum.AddPhoto.
			this.s_FileExtension = Path.GetExtension(link);
			this.s_Link = link;
			this.s_ThumbLink = thumbLink;
			this.s_PubLink = pubLink;
			this.m_Parent = parent;
			this.s_ThumbNailPath = this.Parent.ThumbnailFullPath + id + ".jpg";
		}
		
		
		public override void GetLocalCopy()
		{
			// Returns at once; progress and completion are reported through the base-class fields
			// that GetPhoto sets.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetPhoto));
		}
		
		
		public override void SyncLocalcopy()
		{
			throw new UnsupportedFileOperationException();
		}
		
		
		public override void DeleteLocalCopy()
		{
			File.Delete(this.LocalCopyFullPath);
		}
		
		
		public override void SavePhoto(BitmapSource bs)
		{
			int imgsize;
			int row;
			byte[] arr_full;
			BitmapSource bsFull;
			int height;
			int width;
			double scale;
			TransformedBitmap tb1;
			JpegBitmapEncoder encoder;
			// The buffer is sized for 4 bytes per pixel, e.g. 1000 x 800 needs 3,200,000 bytes and
			// a 4,000-byte stride.
			imgsize = (bs.PixelHeight * bs.PixelWidth) * 4;
			row = (int)bs.PixelWidth * 4;
			arr_full = new byte[(int)imgsize];
			bs.CopyPixels(arr_full, row, 0);
			bsFull = BitmapSource.Create(bs.PixelWidth, bs.PixelHeight, bs.DpiX, bs.DpiY, bs.Format, bs.Palette, arr_full, row);
			height = this.i_Height;
			width = this.i_Width;
			scale = 1;
			// Scale comes from the stored Height and Width, not from bs: e.g. 1440 x 960 gives
			// 720/1440 = 0.5, so the longer side ends at 720; up to 720 on both sides keeps scale
			// 1.
			if ((height > 720) || (width > 720))
			{
				if (height > width)
				{
					scale = 720 / ((double)height);
				}
				else
				{
					scale = 720 / ((double)width);
				}
			}
			tb1 = new TransformedBitmap();
			tb1.BeginInit();
			tb1.Source = bsFull;
			ScaleTransform st = new ScaleTransform(scale, scale);
			tb1.Transform = st;

			tb1.EndInit();
			encoder = new JpegBitmapEncoder();
			encoder.QualityLevel = 90;
			encoder.Frames.Add(BitmapFrame.Create(tb1));
			using (FileStream fs = File.Create(this.LocalCopyFullPath))
			{
				encoder.Save(fs);
			}
			encoder = null;
			// A null state makes UploadPhoto upload this cache file to the parent album.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.UploadPhoto), null);
		}
		
		
		public override void LoadMetaData()
		{
			throw new UnsupportedFileOperationException();
		}
		
		
		public override void SavemetaData()
		{
			throw new UnsupportedFileOperationException();
		}
		
		
		/// <summary>
		/// Runs synchronously and has no catch, so download or file errors reach the caller;
		/// FacebookAlbum's thumbnail worker logs them. A cached thumbnail is never downloaded
		/// again.
		/// </summary>
		public void GetThumbNail()
		{
			int totalLength;
			int startPos;
			int bytesRead;
			byte[] buffer;
			HttpWebRequest objRequest;
			WebResponse response;
			totalLength = -1;
			startPos = 0;
			bytesRead = 0;
			if (File.Exists(this.s_ThumbNailPath))
			{
				return;
			}
				objRequest = (HttpWebRequest)HttpWebRequest.Create(this.s_ThumbLink);
				objRequest.Method = "GET";
				response = objRequest.GetResponse();
				totalLength = (int)response.ContentLength;
				startPos = 0;
				bytesRead = 0;
				// Without a ContentLength (-1) the whole body is read to its end.
				buffer = new byte[Math.Max(totalLength, 0)];
				Stream responseStream = response.GetResponseStream();
				if (totalLength < 0)
				{
					MemoryStream body = new MemoryStream();
					responseStream.CopyTo(body);
					buffer = body.ToArray();
				}
				bytesRead = 0;
				// With a known length the loop fills the buffer exactly; after the read-to-end
				// path totalLength is -1 and the loop is skipped.
				while (startPos < totalLength)
				{
					// A read that returns 0 before totalLength is reached means the body ended
					// early.
					bytesRead = responseStream.Read(buffer, startPos, totalLength - startPos);
					if (bytesRead == 0)
					{
						throw new EndOfStreamException();
					}
					startPos += bytesRead;
				}
				
				responseStream.Close();
				FileStream fs = File.Create(this.s_ThumbNailPath);
				fs.Write(buffer, 0, buffer.Length);
				fs.Close();
				 
				response.Close();
				// Raises PropertyChanged for Thumbnail so bound views can pick up the new file.
				base.OnPropertyChanged("Thumbnail");

		}
		
		
		/// <summary>
		/// Downloads the full image from the source link into the cache path while reporting
		/// progress; errors are logged, and the action is marked complete only after the file is
		/// written.
		/// </summary>
		private void GetPhoto(object state)
		{
			int remainingLength;
			int bytesRead;
			string localPath;
			try
			{
				localPath = this.LocalCopyFullPath;
				HttpWebRequest objRequest = (HttpWebRequest)HttpWebRequest.Create(this.s_Link);
				objRequest.Timeout = 250 * 1000;
				objRequest.Method = "GET";
				WebResponse response = objRequest.GetResponse();
				// -1 means the server sent no length; the buffer then starts empty and the whole
				// body is copied in one step.
				int totalLength = (int)response.ContentLength;
				int startPos = 0;
				remainingLength = 0;
				bytesRead = 0;
				byte[] buffer = new byte[Math.Max(totalLength, 0)];
				this.s_ActionVerb = "Downloading";
				this.DownloadStartTime = DateTime.UtcNow;
				this.DownloadSize = totalLength;
				this.DownloadAmount = 0;
				Stream responseStream = response.GetResponseStream();
				if (totalLength < 0)
				{
					MemoryStream body = new MemoryStream();
					responseStream.CopyTo(body);
					buffer = body.ToArray();
					this.DownloadSize = buffer.Length;
					this.DownloadAmount = buffer.Length;
				}
				while (startPos < totalLength)
				{
					remainingLength = totalLength - startPos;
					// Reads at most 1024 bytes per pass so DownloadAmount advances in small steps;
					// e.g. 2500 bytes take reads of 1024, 1024 and 452.
					bytesRead = responseStream.Read(buffer, startPos, (remainingLength > 1024) ? 1024 : remainingLength);
					if (bytesRead == 0)
					{
						throw new EndOfStreamException();
					}
					startPos += bytesRead;
					this.DownloadAmount = startPos;
				}
				
				responseStream.Close();
				FileStream fs = File.Create(localPath);
				fs.Write(buffer, 0, buffer.Length);
				fs.Close();
				this.SetActionComplete();
				response.Close();
			}
			catch (Exception ex)
			{
				WelnoTixConfig.Instance.LogError(ex);
			}
		}
		
		
		public void UploadAsync(string fullPath)
		{
			// Returns at once; fullPath is passed as state, so it goes to the parent album and not
			// to the feed.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.UploadPhoto), fullPath);
		}
		
		
		/// <summary>
		/// state is a bool that picks the feed (true) or the album (false), or the path of the file
		/// to upload to the album; anything else uploads the local copy to the album.
		/// </summary>
		private void UploadPhoto(object state)
		{
			string boundary;
			StringBuilder sb;
			byte[] beginBoundary;
			byte[] img;
			int lenPhoto;
			byte[] endBoundary;
			HttpWebRequest objRequest;
			Stream stream_request;
			WebResponse response;
			Stream stream_response;
			string resultJSON;
			JavaScriptSerializer jsSerializer;
			FBPhotoUploadResult result;
			
			try
			{
				bool publish = false;
				if (state is bool)
				{
					publish = (bool)state;
				}
				
				// For a bool state, as for null, the file sent is the cached local copy.
				string fullPath = (state as string) ?? this.LocalCopyFullPath;
				FacebookConnector owner;
				owner = this.Owner as FacebookConnector;

				string albumID = "";
				// Photos not inside an album go to the user's own photos through the "me" id.
				if (this.Parent is FacebookAlbum)
				{

					albumID = ((FacebookAlbum)this.Parent).AlbumID;
				}
				else
				{
					albumID = "me";
				}
				string uploadUrl = "";

				if (publish)
				{
					 uploadUrl = "https://graph.facebook.com/me/feed?access_token=" + owner.AccessToken;
				}
				else
				{
				 uploadUrl = "https://graph.facebook.com/" + albumID + "/photos?access_token=" + owner.AccessToken;
				}

				// The current local ticks in lowercase hex form the multipart boundary shared by
				// the header and every part.
				boundary = DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);
				sb = new StringBuilder();
				// Body layout: an access_token field, a message field holding the photo's name,
				// then the file part whose filename is the full local path.
				sb.Append("--").Append(boundary).Append("\r\n");
				sb.Append("Content-Disposition: form-data; name=\"access_token\"");
				sb.Append("\r\n");
				sb.Append("\r\n");
				sb.Append(owner.AccessToken);
				sb.Append("\r\n");
				sb.Append("--").Append(boundary).Append("\r\n");
				sb.Append("Content-Disposition: form-data; name=\"message\"");
				sb.Append("\r\n");
				sb.Append("\r\n");
				sb.Append(this.s_Name);
				sb.Append("\r\n");
                sb.Append("--").Append(boundary).Append("\r\n");
				sb.Append("Content-Disposition: form-data; filename=\"").Append(fullPath).Append("\"").Append("\r\n");
				sb.Append("Content-Type: image/jpg").Append("\r\n").Append("\r\n");
				beginBoundary = Encoding.UTF8.GetBytes(sb.ToString());
				img = File.ReadAllBytes(fullPath);
				lenPhoto = (int)img.Length;
				endBoundary = Encoding.UTF8.GetBytes("\r\n" + "--" + boundary + "--" + "\r\n");



				objRequest = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(uploadUrl));
				objRequest.Method = "POST";
				objRequest.ContentType = "multipart/form-data; boundary=" + boundary;
				// ContentLength must equal every byte written below, so the three pieces are
				// measured first; e.g. 300 + 50000 + 40 bytes gives 50340.
				objRequest.ContentLength = beginBoundary.Length + lenPhoto + endBoundary.Length;
				this.s_ActionVerb = "Uploading";
				base.OnPropertyChanged("ActionVerb");
				this.DownloadStartTime = DateTime.UtcNow;
				this.DownloadSize = (int)objRequest.ContentLength;
				this.DownloadAmount = 0;
				using (stream_request = objRequest.GetRequestStream())
				{
					int startPos;
					int remainingLength;
					int bytesRead;
					int totalLength;
					startPos = 0;
					remainingLength = 0;
					bytesRead = 0;
					stream_request.Write(beginBoundary, 0, beginBoundary.Length);
					this.DownloadAmount += beginBoundary.Length;
					totalLength = lenPhoto;
					while (startPos < totalLength)
					{
						remainingLength = totalLength - startPos;
						// Writes in 1024-byte slices so DownloadAmount tracks the upload; the last
						// slice takes the remainder.
						bytesRead = (remainingLength > 1024) ? 1024 : remainingLength;
						stream_request.Write(img, startPos, bytesRead);
						startPos += bytesRead;
						this.DownloadAmount = startPos;
					}
					
					stream_request.Write(endBoundary, 0, endBoundary.Length);
					this.DownloadAmount += endBoundary.Length;
				}
				response = objRequest.GetResponse();
				resultJSON = "";

				using (stream_response = response.GetResponseStream())
				{
					StreamReader streamReader = new StreamReader(stream_response);
					resultJSON = streamReader.ReadToEnd();
					streamReader.Close();
				}

				jsSerializer = new JavaScriptSerializer();
				result = jsSerializer.Deserialize<FBPhotoUploadResult>(resultJSON);
				// From here LocalCopyFullPath names the new id, which the copy below relies on.
				this.s_PhotoID = result.id;
				response.Close();

				// Moves the cached file from the old id name to the new one; a file given by path
				// is copied and kept. When the ids are the same, the delete removes the only copy.
				File.Copy(fullPath, this.LocalCopyFullPath, true);
				if (!(state is string))
					File.Delete(fullPath);
				this.SetActionComplete();
			}
			catch (Exception ex)
			{
				WelnoTixConfig.Instance.LogError(ex);
			}
		}
	}
}
