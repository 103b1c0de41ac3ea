/*
 * Root of the Facebook source: it holds the access token, the cache folders and the UI dispatcher
 * that the album, friend and photo containers read through Owner. The constructor loads a token
 * saved in WelnoTixConfig; otherwise Connect runs the OAuth user-agent flow in a WebBrowser and
 * AuthLoginLoadCompleted takes the token from the redirect URL. Either way GetCurrentUserID then
 * asks the Graph API for the user's id and name and raises UserLoggedIn. RefreshChildContainers
 * builds two fixed folders, one for albums and one for friends.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Navigation;
using System.Web.Script.Serialization;
using WelnoTix.Base;
using System.Threading;


namespace WelnoTix.FacebookService
{
	/// <summary>
	/// Shape of the /me response; only id and name are read, by GetCurrentUserID.
	/// </summary>
	public class FBUserDetails
	{
		public string id { get; set; }
		public string name { get; set; }
		public string first_name { get; set; }
		public string last_name { get; set; }
		public string link { get; set; }
		public string gender { get; set; }
		public string timezone { get; set; }
		public string locale { get; set; }
		public string updated_time { get; set; }

	}

	public class FacebookConnector: ServiceBase
	{
		
		
		private string s_AccessToken;
		
		
		private string s_UserID;
		
		
		private string s_UserName;
		
		
		private string s_LocalCopyRoot;
		
		
		private string s_ThumbnailRoot;
		
		
		private bool b_Connected;
		
		
		/// <summary>
		/// Null means container callbacks run on the worker thread instead of the UI thread.
		/// </summary>
		private Dispatcher m_Dispatcher;
		
		
		private Window m_LoginWnd;
		
		
		/// <summary>
		/// Set by Connect when offline access is requested; makes AuthLoginLoadCompleted save the
		/// token to config.
		/// </summary>
		private bool b_AutoLgin;
		
		
		public bool Connected
		{
			get
			{
				return this.b_Connected;
			}
		}
		
		
		public override string LocalCopyFullPath
		{
			get
			{
				return this.s_LocalCopyRoot;
			}
		}
		
		
		public override string ThumbnailFullPath
		{
			get
			{
				return this.s_ThumbnailRoot;
			}
		}
		
		
		internal Dispatcher UIDispatcher
		{
			get
			{
				return this.m_Dispatcher;
			}
		}
		
		
		internal string AccessToken
		{
			get
			{
				return this.s_AccessToken;
			}
		}
		
		
		public string CurrentUser
		{
			get
			{
				return this.s_UserID;
			}
		}
		
		
		public string CurrentUserName
		{
			get
			{
				return this.s_UserName;
			}
		}
		
		
		public event UserLoginCompletedDelegate UserLoggedIn;
		
		
		public FacebookConnector(Dispatcher dispatcher)
		{
			this.s_LocalCopyRoot = "";
			this.s_ThumbnailRoot = "";
			this.s_Name = "facebook://";
			// Both cache folders sit under the configured working folder and are created if
			// absent; photos and thumbnails are stored in them by id.
			this.s_LocalCopyRoot = WelnoTixConfig.Instance.WorkingFolder + "Cache\\Facebook\\";
			this.s_ThumbnailRoot = WelnoTixConfig.Instance.WorkingFolder + "Cache\\Facebook\\Thumbnails\\";
			this.m_Dispatcher = dispatcher;
			if (!Directory.Exists(this.s_LocalCopyRoot))
			{
				Directory.CreateDirectory(this.s_LocalCopyRoot);
			}
			if (!Directory.Exists(this.s_ThumbnailRoot))
			{
				Directory.CreateDirectory(this.s_ThumbnailRoot);
			}
			this.s_AccessToken = WelnoTixConfig.Instance.FBConnectData;
			if (!string.IsNullOrEmpty(this.s_AccessToken))
			{
				this.b_Connected = true;
				// A saved token counts as connected without being checked; a rejected token only
				// shows as a logged error from GetCurrentUserID.
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetCurrentUserID));
			}
		}
		
		
		public override IPhoto AddPhoto(string fullPath, string name)
		{
			throw new NotSupportedException("Connector root does not contain photos.");
		}
		
		
		public override IContainer AddContainer(string name)
		{
			throw new NotSupportedException("Connector root does not contain albums.");
		}
		
		
		public override void RefreshChildContainers(bool bForce)
		{
			FacebookAlbumFolder fAlbumFolder;
			FacebookFriendFolder fFriendFolder;
			
			// Each rebuild replaces both folders with new instances, each starting its own
			// background fetch.
			this.lst_ChildContainers.Clear();
			fAlbumFolder = new FacebookAlbumFolder(this);
			
			this.lst_ChildContainers.Add(fAlbumFolder);
			fAlbumFolder.RefreshChildContainers(true);
			
			fFriendFolder = new FacebookFriendFolder(this);
			
			this.lst_ChildContainers.Add(fFriendFolder);
			fFriendFolder.RefreshChildContainers(true);
		}
		
		
		public override void RefreshChildren(bool bForce)
		{
			throw new NotSupportedException("Connector root does not contain photos.");
		}
		
		
		public void Connect(Window browserContainer, WebBrowser wb, bool requestOfflineSession)
		{
			string uri;
			uri = "";

            this.m_LoginWnd = browserContainer;
            // type=user_agent makes Facebook return the token in the redirect URL, which
            // AuthLoginLoadCompleted watches for.
            uri = "https://graph.facebook.com/oauth/authorize?client_id=YOUR_FACEBOOK_APP_ID&redirect_uri=http://www.facebook.com/connect/login_success.html&type=user_agent&display=popup&scope=user_photos,user_videos,publish_stream,friends_photos";
			if (requestOfflineSession)
			{
				this.b_AutoLgin = true;
				uri += ",offline_access";
			}

			wb.Navigated += new NavigatedEventHandler(this.AuthLoginLoadCompleted);
			wb.Navigate(new System.Uri(uri));
			// ShowDialog blocks until AuthLoginLoadCompleted sets DialogResult or the user closes
			// the window.
			this.m_LoginWnd.ShowDialog();
		}
		
		
		private void AuthLoginLoadCompleted(object sender, NavigationEventArgs e)
		{
			string url;
			int index;
			string accessData;
			// Only the success redirect is handled; other pages of the login flow pass through
			// untouched.
			if (e.Uri.PathAndQuery.StartsWith("/connect/login_success.html"))
			{
				url = e.Uri.OriginalString;
				index = url.IndexOf("access_token");
				if (index > 0)
				{
					this.b_Connected = true;
					accessData = url.Substring(index);
					// Example: from login_success.html#access_token=abc&expires_in=0 the substring
					// starts at access_token, so ParseQueryString yields abc.
					this.s_AccessToken = HttpUtility.ParseQueryString(accessData)["access_token"];

					if (this.b_AutoLgin)
					{
						WelnoTixConfig.Instance.FBConnectData = this.s_AccessToken;
					}
				}
				// Queued even when no token was found, in which case it uses whatever token was
				// held before.
				ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetCurrentUserID));
				if (this.m_LoginWnd != null)
				{
					this.m_LoginWnd.DialogResult = true;
				}
			}
		}
		
		
		public override void Disconnect()
		{
			// The token saved in config is left as is, so a new FacebookConnector would load it
			// again.
			this.s_AccessToken = null;
			this.b_Connected = false;
			this.lst_ChildContainers.Clear();
			this.lst_Children.Clear();
		}
		
		
		public IPhoto GetFBPhoto(string uri)
		{
			FacebookPhoto fbPhoto;
			
			fbPhoto = null;
			if (!this.b_Connected)
			{
				return fbPhoto;
			}

			return fbPhoto;
		}
		
		
		/// <summary>
		/// Runs on the thread pool; UserLoggedIn is raised on that worker thread, not through
		/// UIDispatcher, so handlers that touch the UI must marshal themselves.
		/// </summary>
		private void GetCurrentUserID(object state)
		{
			string url;
			HttpWebRequest objRequest;
			WebResponse response;
			Stream responseStream;
			StreamReader streamReader;
			string resultJSON;
			JavaScriptSerializer jsSerializer;
			FBUserDetails userdetails;
			
			try
			{
				url = "https://graph.facebook.com/me?access_token=" + this.s_AccessToken;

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
				userdetails = jsSerializer.Deserialize<FBUserDetails>(resultJSON);
				// Set before the event so handlers can read CurrentUser and CurrentUserName.
				this.s_UserID = userdetails.id;
				this.s_UserName = userdetails.name;
				if (this.UserLoggedIn != null)
				{
					this.UserLoggedIn(this.s_UserID);
				}
			}
			catch (Exception ex)
			{
				WelnoTixConfig.Instance.LogError(ex);
			}
		}
	}
}
