/*
 * A friend as a container whose children are that friend's albums. RefreshChildContainers queues
 * GetAlbums, which requests /{id}/albums with the connector's token, deserializes the list and
 * passes it to ListAlbumsCompleted, on the UI dispatcher when one is set. That method replaces
 * lst_ChildContainers with one FacebookAlbum per entry; an album's photos are not fetched until
 * that album is refreshed.
 */
using WelnoTix.Base;
using WelnoTix.FacebookService;
using System;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using System.Web.Script.Serialization;
using System.IO;


namespace WelnoTix.FacebookService
{
	public class FacebookFriend: ContainerBase
	{
		
		
		private string s_UserID;
		
		
		/// <summary>
		/// Argument order is name then id, as FacebookFriendFolder passes them.
		/// </summary>
		public FacebookFriend(string name, string id, IContainer parent)
		{
			this.s_Name = name;
			this.s_UserID = id;
			this.m_Parent = parent;
		}
		
		
		public override void RefreshChildContainers(bool bForce)
		{
			// bForce is ignored and the call returns before any albums are loaded.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetAlbums));
		}
		
		
		private void GetAlbums(object state)
		{
			string apiUrl;
			HttpWebRequest objRequest;
			WebResponse response;
			Stream responseStream;
			StreamReader streamReader;
			string resultJSON;
			FacebookConnector owner;
			JavaScriptSerializer jsSerializer;
			FBAlbumResult albumResult;
			try
			{
                owner = this.Owner as FacebookConnector;

                apiUrl = "https://graph.facebook.com/" + this.s_UserID + "/albums?access_token=" + owner.AccessToken; 

				objRequest = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(apiUrl));
				objRequest.Method = "GET";
				response = objRequest.GetResponse();
				responseStream = response.GetResponseStream();
				streamReader = new StreamReader(responseStream);
				resultJSON = streamReader.ReadToEnd();
				streamReader.Close();
				responseStream.Close();
				response.Close();				

				jsSerializer = new JavaScriptSerializer();
				albumResult = jsSerializer.Deserialize<FBAlbumResult>(resultJSON);
				
				if (owner.UIDispatcher != null)
				{
					Action<FBAlbumResult> resdelegate = new Action<FBAlbumResult>(ListAlbumsCompleted);
					owner.UIDispatcher.Invoke(resdelegate, albumResult);
				}
				else
				{
					this.ListAlbumsCompleted(albumResult);
				}
			}
			catch (Exception ex)
			{
				WelnoTixConfig.Instance.LogError(ex);
			}
		}
		
		
		private void ListAlbumsCompleted(FBAlbumResult result)
		{
			FacebookAlbum newFolder;
			// Cleared and filled under the list's lock, since callers on other threads may read it
			// while it is rebuilt.
			lock (this.lst_ChildContainers)
			{
				this.lst_ChildContainers.Clear();
			}
			foreach (FBAlbum item in result.data)
			{
				newFolder = new FacebookAlbum(item.id, item.name, item.link, this);
				lock (this.lst_ChildContainers)
				{
					this.lst_ChildContainers.Add(newFolder);
				}
			}
		}
	}
}
