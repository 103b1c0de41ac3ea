/*
 * Fixed "Friends" node under the connector, listing the signed-in user's friends as containers.
 * RefreshChildContainers queues GetFriends, which requests /me/friends with the connector's token,
 * deserializes the reply and hands it to ListFriendsCompleted, through the UI dispatcher when one
 * is set. Each friend becomes a FacebookFriend child whose albums load only when that friend is
 * refreshed.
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
	public class FacebookFriendFolder: ContainerBase
	{
		
		
		public FacebookFriendFolder(FacebookConnector parent)
		{
			this.s_Name = "Friends";
			this.m_Parent = parent;
		}
		
		
		public override void RefreshChildContainers(bool bForce)
		{
			// Returns at once; the children change later, when the worker finishes.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.GetFriends));
		}
		
		
		private void GetFriends(object state)
		{
			
			try
			{
				FacebookConnector owner;
				owner = this.Owner as FacebookConnector;
				string apiUrl;
				apiUrl = "https://graph.facebook.com/me/friends?access_token=" + owner.AccessToken;
				HttpWebRequest objRequest;
				objRequest = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(apiUrl));
				objRequest.Method = "GET";
				WebResponse response;
				response = objRequest.GetResponse();
				Stream responseStream;
				responseStream = response.GetResponseStream();
				StreamReader streamReader;
				streamReader = new StreamReader(responseStream);
				string resultJSON;
				resultJSON = streamReader.ReadToEnd();
				streamReader.Close();
				responseStream.Close();
				response.Close();
				JavaScriptSerializer jsSerializer;
				jsSerializer = new JavaScriptSerializer();
				FBFriendResult friendResult;
				friendResult = jsSerializer.Deserialize<FBFriendResult>(resultJSON);
				
				if (owner.UIDispatcher != null)
				{
					Action<FBFriendResult> resdelegate = new Action<FBFriendResult>(this.ListFriendsCompleted);
					// Invoke waits for the UI thread to finish the list before this worker ends.
					owner.UIDispatcher.Invoke(resdelegate, friendResult);
				}
				else
				{
					this.ListFriendsCompleted(friendResult);
				}
			}
			catch (Exception ex)
			{
				WelnoTixConfig.Instance.LogError(ex);
			}
		}
		
		
		private void ListFriendsCompleted(FBFriendResult result)
		{
			FacebookFriend newFolder;
			// The old list is cleared before any new friend is added, so a reader may briefly see
			// it empty.
			lock (this.lst_ChildContainers)
			{
				this.lst_ChildContainers.Clear();
			}
			foreach (FBUser item in result.data)
			{
				newFolder = new FacebookFriend(item.name, item.id, this);

				lock (this.lst_ChildContainers)
				{
					this.lst_ChildContainers.Add(newFolder);
				}
			}
		}
	}
}
