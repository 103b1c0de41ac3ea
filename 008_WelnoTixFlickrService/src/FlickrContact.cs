/*
 * Lists one Flickr user's photo sets as child containers of a contact node. RefreshChildContainers
 * queues GetAlbums on the thread pool. GetAlbums builds a signed flickr.photosets.getList request
 * for the stored user id, deserializes the XML reply into RespPhotoSets and passes it to
 * ListAlbumsCompleted, on the connector's UI dispatcher when one is set. ListAlbumsCompleted
 * replaces lst_ChildContainers with one FlickrPhotoSet per returned set. Keys, token, signing and
 * the dispatcher all come from the owning FlickrConnector.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using WelnoTix.Base;

namespace WelnoTix.FlickrService
{
    public class FlickrContact: ContainerBase
    {
        /// <summary>
        /// Flickr user id that is sent as user_id and also included in the signature; only the
        /// constructor sets it.
        /// </summary>
        string s_UserID = null;

        public FlickrContact(string name, string id, IContainer parent)
        {
            this.s_Name = name;
            this.s_UserID = id;
            this.m_Parent = parent;
        }

        #region ----------------------------- Overrides -----------------------------------

        /// <summary>
        /// bForce is not read: every call queues a fresh fetch and returns at once, before the list
        /// has changed.
        /// </summary>
        public override void RefreshChildContainers(bool bForce)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetAlbums));
        }

        #endregion -------------------------- Overrides --------------------------------
        #region ---------------------- Asynchronous Methods ------------------------------
        private void GetAlbums(object state)
        {
            FlickrConnector fc = this.Owner as FlickrConnector;

            // The signature input is the secret followed by each parameter name and value, in
            // alphabetical order of name: api_key, auth_token, method, user_id. Its hash is sent
            // as api_sig, so any query parameter added later must also be added here in the same
            // order.
            string strInput = fc.Secret + "api_key" + fc.ApiKey + "auth_token" + fc.AccessToken + "methodflickr.photosets.getListuser_id" + this.s_UserID;
            string md5 = fc.CalculateMD5Hash(strInput);
            string strURL = @"https://api.flickr.com/services/rest/?method=flickr.photosets.getList&api_key=" + fc.ApiKey + @"&user_id=" + this.s_UserID + @"&auth_token=" + fc.AccessToken + @"&api_sig=" + md5;

            HttpWebRequest httpWebRequest = null;
            WebResponse response = null;
            Stream stream = null;

            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(Uri.EscapeUriString(strURL));
                httpWebRequest.Method = "GET";

                response = httpWebRequest.GetResponse();
                stream = response.GetResponseStream();

                RespPhotoSets result = Deserialize(stream);

                stream.Close();
                response.Close();

                // Without a dispatcher the completion runs here on the pool thread.
                if (fc.UIDispatcher != null)
                {
                    //Invoke the method on the main UI thread
                    fc.UIDispatcher.Invoke(new Action<RespPhotoSets>(ListAlbumsCompleted), result);
                }
                else
                {
                    ListAlbumsCompleted(result);
                }
            }
            catch(Exception err) 
            {
                // Network, HTTP and XML errors are logged, and the child list stays as it was.
                WelnoTixConfig.Instance.LogError(err); 
            }
        }

        /// <summary>
        /// Deserializes the stream into a RespPhotoSets object.
        /// </summary>
        private RespPhotoSets Deserialize(Stream s)
        {
            RespPhotoSets result = null;
            XmlSerializer serializer = new XmlSerializer(typeof(RespPhotoSets));
            result = (RespPhotoSets)serializer.Deserialize(s);
            s.Close();

            return result;
        }

        /// <summary>
        /// Method invoked when the async method completes.
        /// </summary>
        private void ListAlbumsCompleted(RespPhotoSets result)
        {
            lock (lst_ChildContainers)
            {
                lst_ChildContainers.Clear();
            }

            // The clear and each add take the lock separately, so another thread can briefly see
            // the list empty or only partly rebuilt.
            foreach (PhotoSet p in result.sets)
            {
                FlickrPhotoSet client = new FlickrPhotoSet(p.Id, p.Title, p.Url, this);
                lock (lst_ChildContainers)
                {
                    lst_ChildContainers.Add(client);
                }
            }
        }

       

        #endregion --------------------- Asynchronous Methods ---------------------------
    }
}
