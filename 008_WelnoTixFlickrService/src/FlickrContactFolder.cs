/*
 * Lists the signed-in user's Flickr contacts as child containers. RefreshChildContainers queues
 * GetFriends on the thread pool, which signs and sends flickr.contacts.getList, maps the XML reply
 * onto RespContacts and Contact, and hands the result to ListFriendsCompleted on the connector's
 * UI dispatcher when there is one. Each contact then becomes a FlickrContact child that is
 * refreshed as it is added.
 */
using WelnoTix.Base;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml.Serialization;

namespace WelnoTix.FlickrService
{
    /// <summary>
    /// Maps &lt;rsp&gt;&lt;contacts&gt;&lt;contact .../&gt;&lt;/contacts&gt;&lt;/rsp&gt;; each
    /// contact element becomes one Contact.
    /// </summary>
    [Serializable(), XmlRoot("rsp")]
    public class RespContacts
    {
        [XmlArray("contacts"), XmlArrayItem("contact", typeof(Contact))]
        public Contact[] contacts { get; set; }
    }

    /// <summary>
    /// Attributes of one contact; the numeric ones are read as int by XmlSerializer, so a
    /// non-integer value makes the whole deserialization throw.
    /// </summary>
    [Serializable()]
    public class Contact
    {
        [XmlAttribute("nsid")]
        public string ContactId { get; set; }
        [XmlAttribute("username")]
        public string Username { get; set; }
        [XmlAttribute("realname")]
        public string RealName { get; set; }
        [XmlAttribute("iconserver")]
        public int Iconserver { get; set; }
        [XmlAttribute("friend")]
        public int Friend { get; set; }
        [XmlAttribute("family")]
        public int Family { get; set; }
        [XmlAttribute("ignored")]
        public int Ignored { get; set; }
        [XmlAttribute("path_alias")]
        public string PathAlias { get; set; }
        [XmlAttribute("location")]
        public string Location { get; set; }
    }

    public class FlickrContactFolder : ContainerBase
    {
        #region Constructors

        public FlickrContactFolder(FlickrConnector parent)
        {
            s_Name = "Friends";
            this.m_Parent = parent;
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Returns at once, whatever bForce is; children appear only when the worker finishes.
        /// </summary>
        public override void RefreshChildContainers(bool bForce)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetFriends));
        }

        private void GetFriends(object state)
        {
            FlickrConnector connector = this.Owner as FlickrConnector;
            // Signed parameters are api_key, auth_token and method in alphabetical order, taken
            // from the connector, so the connector needs a token from its sign-in first.
            string sigStringContacts = connector.Secret+"api_key"+connector.ApiKey +"auth_token"+connector.AccessToken+ "methodflickr.contacts.getList";
            string apiSignature = connector.CalculateMD5Hash(sigStringContacts);

            string strGetContacts = "https://api.flickr.com/services/rest/?method=flickr.contacts.getList&api_key=" + connector.ApiKey + "&auth_token=" + connector.AccessToken + "&api_sig=" + apiSignature;

            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(strGetContacts));
                request.Method = "GET";

                WebResponse httpResponse = request.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();

                RespContacts photosResponse = Deserialize(responseStream);
                responseStream.Close();
                httpResponse.Close();

                // Invoke waits for ListFriendsCompleted to finish on the UI thread, so the child
                // list is changed there rather than on the worker.
                if (connector.UIDispatcher != null)
                    connector.UIDispatcher.Invoke(new Action<RespContacts>(ListFriendsCompleted), photosResponse);
                else ListFriendsCompleted(photosResponse);
            }
            catch (Exception ex)
            {
                // Errors are logged and the existing children stay as they were, since clearing
                // happens only in ListFriendsCompleted.
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        private RespContacts Deserialize(Stream s)
        {
            RespContacts result = null;
            XmlSerializer xs = new XmlSerializer(typeof(RespContacts));
            result = (RespContacts)xs.Deserialize(s);
            s.Close();
            return result;
        }

        /// <summary>
        /// Clears and then refills the child list, taking the lock for each single change rather
        /// than across the whole loop.
        /// </summary>
        private void ListFriendsCompleted(RespContacts result)
        {
            lock (this.lst_ChildContainers)
            {
                lst_ChildContainers.Clear();
            }
            foreach (Contact cont in result.contacts)
            {
                FlickrContact friend = new FlickrContact(cont.Username, cont.ContactId, this);
                friend.RefreshChildContainers(true);
                lock (this.lst_ChildContainers)
                {
                    lst_ChildContainers.Add(friend);
                }
            }
        }
        #endregion
    }
}
