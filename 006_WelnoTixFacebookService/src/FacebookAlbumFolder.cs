/*
 * Builds the "Albums" folder under a Facebook connector by fetching the signed-in user's albums
 * from the Graph API on a thread-pool thread. RefreshChildContainers queues GetAlbums, which
 * builds the request URL and passes it to ListAlbums. ListAlbums downloads and deserializes the
 * JSON, then hands the result to ListAlbumsCompleted, through the connector's UI dispatcher when
 * one is set. ListAlbumsCompleted rebuilds the shared child list under a lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

using WelnoTix.Base;

using WelnoTix.FacebookService;

namespace WelnoTix.FacebookService
{
    public class FacebookAlbumFolder : ContainerBase
    {
        /// <summary>
        /// Both paths come from the parent connector, so this folder has no storage location of its
        /// own.
        /// </summary>
        public override string LocalCopyFullPath
        {
            get { return this.Parent.LocalCopyFullPath; }
        }
        public override string ThumbnailFullPath
        {
            get { return this.Parent.ThumbnailFullPath; }
        }

        //construction
        public FacebookAlbumFolder(FacebookConnector parent)
        {
            s_Name = "Albums";
            m_Parent = parent;
        }

        //children
        public override void RefreshChildContainers(bool bForce)
        {
            // Returns at once; children appear only after the queued download finishes.
            ThreadPool.QueueUserWorkItem(GetAlbums);
        }

        private void GetAlbums(object state)
        {
            try
            {
                FacebookConnector con = this.Owner as FacebookConnector;

                // The limit asks for at most 100 albums in one response, and no further pages are
                // requested.
                string strURL = "https://graph.facebook.com/me/albums?access_token=" + con.AccessToken + "&limit=100";

                ListAlbums(strURL);
            }
            catch (Exception exc)
            {
                // Any failure, such as a network error or an owner that is not a
                // FacebookConnector, is logged and leaves the child list unchanged.
                WelnoTixConfig.Instance.LogError(exc);
            }
            
        }

        private FBAlbumResult ListAlbums(string url)
        {
            FacebookConnector con = this.Owner as FacebookConnector;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Uri.EscapeUriString(url));
  
            request.Method = "GET";

            //recieve the json data from FB
            WebResponse response = request.GetResponse();
            Stream s = response.GetResponseStream();
            StreamReader readStream = new StreamReader(s);
            string jsondata = readStream.ReadToEnd();
            readStream.Close();

            s.Close();
            response.Close();

            //deserialize things
            var jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            FBAlbumResult result = jss.Deserialize<FBAlbumResult>(jsondata);

            if (con.UIDispatcher != null)
                con.UIDispatcher.Invoke(new Action<FBAlbumResult>(ListAlbumsCompleted), result);
            else
                ListAlbumsCompleted(result);           

            return result;
        }

        private void ListAlbumsCompleted(FBAlbumResult result)
        {
            lock (lst_ChildContainers)
            {
                // Clearing first drops albums that are gone on the server, so the duplicate check
                // below only filters repeats within this one response.
                lst_ChildContainers.Clear();
            }

            foreach (FBAlbum fbAlbum in result.data)
            {
                FacebookAlbum newAlbum = new FacebookAlbum(fbAlbum.id, 
                    fbAlbum.name, fbAlbum.link, 
                    this);

                bool found = false;

                //make sure the album is not already there
                lock (lst_ChildContainers)
                {
                    foreach (FacebookAlbum album in lst_ChildContainers)
                    {
                        // If the response lists the same album id twice, only the first becomes a
                        // child.
                        if (album.AlbumID == fbAlbum.id)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        lst_ChildContainers.Add(newAlbum);
                }
            }
        }
    }
}
