/*
 * Represents one album as a container of photos. RefreshChildren queues a worker that requests the
 * album's photos with the owning connector's token, deserializes them and hands them to
 * ListPhotosCompleted, on the connector's UI dispatcher when one exists. That method rebuilds
 * lst_Children and queues a second worker that fetches the thumbnails one by one. lst_Children is
 * changed under its own lock because worker threads and the UI thread share it.
 */
using WelnoTix.Base;
using WelnoTix.FacebookService;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;


namespace WelnoTix.FacebookService
{
	public class FacebookAlbum: ContainerBase
	{
		
		
		private string s_AlbumID;
		
		private string s_Link;
		
		
		/// <summary>
		/// An album's photos are cached in the parent's folders; the album adds no folder of its
		/// own.
		/// </summary>
		public override string LocalCopyFullPath
		{
			get
			{
				return this.Parent.LocalCopyFullPath;
			}
		}
		
		
		public override string ThumbnailFullPath
		{
			get
			{
				return this.Parent.ThumbnailFullPath;
			}
		}
		
		
		/// <summary>
		/// Graph id used in the photos URL here and as the upload target by FacebookPhoto.
		/// </summary>
		internal string AlbumID
		{
			get
			{
				return this.s_AlbumID;
			}
		}
		
		
		public FacebookAlbum(string id, string name, string link, IContainer parent)
		{
			this.s_Name = name;
			this.s_AlbumID = id;
			this.s_Link = link;
			this.m_Parent = parent;
		}
		
		
		/// <summary>
		/// Adds a photo with no id, so FacebookPhoto gives it a tick-based id; fullPath is not used
		/// here.
		/// </summary>
		public override IPhoto AddPhoto(string fullPath, string name)
		{
			FacebookPhoto fb;
			fb = new FacebookPhoto(null, name, null, null, null, this);
			lock (this.lst_Children)
			{
				this.lst_Children.Add(fb);
			}
			return fb;
		}
		
		
		public override void RefreshChildren(bool bForce)
		{
			// bForce is ignored; every call starts a fresh request on the thread pool and returns
			// at once.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetAlbums));
		}
		
		
		private void GetAlbums(object state)
		{
			string url;
			HttpWebRequest objRequest;
			WebResponse response;
			Stream responseStream;
			StreamReader streamReader;
			string resultJSON;
			FacebookConnector owner;
			JavaScriptSerializer jsSerializer;
			FBPhotoResult albumResult;
			try
			{
				// If Owner is not a FacebookConnector, owner is null and the URL line throws
				// inside the try, so only a log entry results.
				owner = this.Owner as FacebookConnector;

				url = "https://graph.facebook.com/" + this.s_AlbumID + "/photos?access_token=" + owner.AccessToken;

                objRequest = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(url));
				objRequest.Method = "GET";
				response = objRequest.GetResponse();
				responseStream = response.GetResponseStream();
				streamReader = new StreamReader(responseStream);
				resultJSON = streamReader.ReadToEnd();
				streamReader.Close();
				responseStream.Close();
				response.Close();

				jsSerializer = new JavaScriptSerializer();
				albumResult = jsSerializer.Deserialize<FBPhotoResult>(resultJSON);


				
				if (owner.UIDispatcher != null)
				{
					Action<FBPhotoResult> d = new Action<FBPhotoResult>(ListPhotosCompleted);
					// Invoke blocks this worker until the list has been rebuilt on the UI thread.
					owner.UIDispatcher.Invoke(d, albumResult);

				}
				else
				{
					this.ListPhotosCompleted(albumResult);
				}
			}
			catch (Exception ex)
			{
				WelnoTixConfig.Instance.LogError(ex);
			}
		}
		
		
		private void ListPhotosCompleted(FBPhotoResult result)
		{
			Queue<FacebookPhoto> thumb_q;
			FacebookPhoto newItem;
			lock (this.lst_Children)
			{
				this.lst_Children.Clear();
			}
			thumb_q = new Queue<FacebookPhoto>();
			foreach (FBPhoto item in result.data)
			{
				newItem = new FacebookPhoto(item.id, item.name, item.source, item.picture, item.link, this);
				newItem.Height = item.height;
				newItem.Width = item.width;
				newItem.Title = item.name;
				
				thumb_q.Enqueue(newItem);
				lock (this.lst_Children)
				{
					this.lst_Children.Add(newItem);
				}
			}
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.DownloadThumbnails), thumb_q);
		}
		
		
		private void DownloadThumbnails(object state)
		{
			try
			{
				if (state is Queue<FacebookPhoto>)
				{
					Queue<FacebookPhoto> thumb_q = state as Queue<FacebookPhoto>;
					// GetThumbNail throws on failure, so one failed download ends the loop and the
					// remaining photos stay without thumbnails.
					foreach (FacebookPhoto item in thumb_q)
					{
						item.GetThumbNail();
					}
					
					return;
				}
			}
			catch (Exception ex)
			{
				WelnoTixConfig.Instance.LogError(ex);
			}
		}
	}
}
