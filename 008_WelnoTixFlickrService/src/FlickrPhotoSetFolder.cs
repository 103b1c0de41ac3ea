/*
 * Represents the "Albums" node under a FlickrConnector and loads two kinds of content from Flickr.
 * RefreshChildContainers fetches the signed-in user's photo sets with flickr.photosets.getList and
 * turns each into a FlickrPhotoSet child container. RefreshChildren fetches photos that are in no
 * set with flickr.photos.getNotInSet, turns each into a FlickrPhoto child, then downloads
 * thumbnails on another pool thread. AddContainer creates a set and then fetches the set list
 * again. Each request runs on a pool thread, is signed with the connector's secret, key and token,
 * and hands its deserialized reply to a completion method, on the connector's UI dispatcher when
 * one is set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using WelnoTix.Base;

namespace WelnoTix.FlickrService
{
    #region ---------------------------- Data Contracts --------------------------------
    /// <summary>
    /// Maps one set in the reply: id, primary photo, secret, server, farm and the counts are
    /// attributes, while title and description are child elements. NumberOfPhotos and
    /// NumberOfVideos are int, so a non-numeric value makes XmlSerializer throw.
    /// </summary>
    [Serializable()]
    public class PhotoSet
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("primary")]
        public string PrimaryPhotoId { get; set; }
        [XmlAttribute("secret")]
        public string Secret { get; set; }
        [XmlAttribute("server")]
        public string Server { get; set; }
        [XmlAttribute("farm")]
        public string Farm { get; set; }
        [XmlAttribute("photos")]
        public int NumberOfPhotos { get; set; }
        [XmlAttribute("videos")]
        public int NumberOfVideos { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }
        [XmlElement("description")]
        public string description { get; set; }

        public string OwnerId { get; set; }
        private string url;
        public string Url 
        {
            get 
            {
                if (url == null)
                    url = String.Format(System.Globalization.CultureInfo.InvariantCulture, @"http://www.flickr.com/photos/{0}/sets/{1}/", OwnerId, Id);

                return url;
            }
            set 
            { 
                url = value; 
            } 
        }
    }

    #endregion -------------------------- Data Contracts --------------------------------


    public class FlickrPhotoSetFolder : ContainerBase
    {
        /// <summary>
        /// The folder keeps no files of its own: local copies and thumbnails use the parent's
        /// paths.
        /// </summary>
        public override string LocalCopyFullPath
        {
            get { return Parent.LocalCopyFullPath; }
        }

        public override string ThumbnailFullPath
        {
            get { return Parent.ThumbnailFullPath; }
        }

        public FlickrPhotoSetFolder(FlickrConnector parent)
        {
            s_Name = "Albums";
            m_Parent = parent;
        }
        
        #region ------------------------------Overrides -----------------------------------

        /// <summary>
        /// bForce is ignored; each call starts a new fetch and returns before the list changes.
        /// </summary>
        public override void RefreshChildContainers(bool bForce)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetPhotoSets));
        }

        /// <summary>
        /// The folder itself lists the photos that are in no set.
        /// </summary>
        public override void RefreshChildren(bool bForce)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetPhotosNotInAlbum));
        }

        /// <summary>
        /// Flickr makes a set only around a first photo, so name arrives as the photo id, then
        /// "pixdelm", then the title. The set is made on a pool thread and then the list is
        /// fetched again, so nothing is returned here.
        /// </summary>
        public override IContainer AddContainer(string name)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(CreatePhotoSet), name);
            return null;
        }

        #endregion ------------------------- Overrides --------------------------------
        #region ---------------------- Asynchronous Methods ------------------------------

        public void GetPhotoSets(object state)
        {
            FlickrConnector fc = this.Owner as FlickrConnector;
  
            // Signature input is the secret, then name and value pairs in alphabetical order of
            // name: api_key, auth_token, method. This must match the query parameters exactly.
            string strInput = fc.Secret + "api_key" + fc.ApiKey + "auth_token" + fc.AccessToken + "methodflickr.photosets.getList";
            string md5 = fc.CalculateMD5Hash(strInput);
            string strURL = @"https://api.flickr.com/services/rest/?method=flickr.photosets.getList&api_key=" + fc.ApiKey + @"&auth_token=" + fc.AccessToken + @"&api_sig=" + md5;

            HttpWebRequest httpWebRequest = null;
            WebResponse response = null;
            Stream stream = null;

            // Any exception ends the refresh silently: nothing is logged and the child containers
            // stay as they were.
            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(Uri.EscapeUriString(strURL));
                httpWebRequest.Method = "GET";

                response = httpWebRequest.GetResponse();
                stream = response.GetResponseStream();

                RespPhotoSets result = Deserialize(stream);

                stream.Close();
                response.Close();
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
            catch
            { }
        }

        private void CreatePhotoSet(object state)
        {
            FlickrConnector fc = this.Owner as FlickrConnector;
            // Split stops after the first delimiter, so the title may contain it too:
            // "123pixdelmMy pixdelm trip" gives photo id "123" and title "My pixdelm trip". The
            // name must contain the delimiter for parts[1] to exist.
            string[] parts = ((string)state).Split(new string[] { "pixdelm" }, 2, StringSplitOptions.None);
            string photoId = parts[0];
            string title = parts[1];

            // Signed like the other calls: names in alphabetical order, the title unescaped.
            string strInput = fc.Secret + "api_key" + fc.ApiKey + "auth_token" + fc.AccessToken + "methodflickr.photosets.create" + "primary_photo_id" + photoId + "title" + title;
            string md5 = fc.CalculateMD5Hash(strInput);
            // Only the title is escaped, with EscapeDataString, so spaces or an ampersand in it
            // cannot break the query.
            string strURL = @"https://api.flickr.com/services/rest/?method=flickr.photosets.create&api_key=" + fc.ApiKey + @"&primary_photo_id=" + photoId + @"&title=" + Uri.EscapeDataString(title) + @"&auth_token=" + fc.AccessToken + @"&api_sig=" + md5;

            try
            {
                // Unlike the GET calls, the URL is not passed through EscapeUriString, which would
                // escape the percent signs of the already escaped title a second time.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL);
                request.Method = "POST";

                WebResponse response = request.GetResponse();
                response.Close();

                // Fetches the list again on this same thread so the new set appears; if the create
                // fails, the error is logged and this fetch does not run.
                GetPhotoSets(null);
            }
            catch (Exception err)
            {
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

            foreach (PhotoSet p in result.sets)
            {
                // The reply lists the signed-in user's sets, so the link is built with that user.
                p.OwnerId = (this.Owner as FlickrConnector).CurrentUser;
                // Url is first read here, after OwnerId is set, so the cached link points at that
                // user.
                FlickrPhotoSet client = new FlickrPhotoSet(p.Id, p.Title, p.Url, this);
                lock (lst_ChildContainers)
                {
                    lst_ChildContainers.Add(client);
                }
            }
        }

        public void GetPhotosNotInAlbum(object state)
        {
            FlickrConnector fc = this.Owner as FlickrConnector;

            string strInput = fc.Secret + "api_key" + fc.ApiKey + "auth_token" + fc.AccessToken + "methodflickr.photos.getNotInSet";
            string md5 = fc.CalculateMD5Hash(strInput);
            string strURL = @"https://api.flickr.com/services/rest/?method=flickr.photos.getNotInSet&api_key=" + fc.ApiKey + @"&auth_token=" + fc.AccessToken + @"&api_sig=" + md5;

            HttpWebRequest httpWebRequest = null;
            WebResponse response = null;
            Stream stream = null;

            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(Uri.EscapeUriString(strURL));
                httpWebRequest.Method = "GET";

                response = httpWebRequest.GetResponse();
                stream = response.GetResponseStream();

                var result = DeserializeNS(stream);
                // GetPhotoSizes runs for each photo here on the pool thread, one after another,
                // before the result is handed on, so the completion sees the photos after those
                // calls.
                foreach (var p in result.photoss)
                {
                    FlickrPhotoSet.GetPhotoSizes(p, fc);
                }

                stream.Close();
                response.Close();
                if (fc.UIDispatcher != null)
                {
                    //Invoke the method on the main UI thread
                    fc.UIDispatcher.Invoke(new Action<RespPhotos>(ListPhotosCompletedNS), result);
                }
                else
                {
                    ListPhotosCompletedNS(result);
                }
            }
            catch(Exception err)
            {
                // An exception from any step, including any GetPhotoSizes call, is logged and
                // abandons the whole refresh, leaving the children as they were.
                WelnoTixConfig.Instance.LogError(err); 
            }
        }

        /// <summary>
        /// Deserializes the stream into a RespPhotos object.
        /// </summary>
        public RespPhotos DeserializeNS(Stream s)
        {
            
            XmlSerializer serializer = new XmlSerializer(typeof(RespPhotos));
            RespPhotos result = (RespPhotos)serializer.Deserialize(s);
            s.Close();

            return result;
        }

        /// <summary>
        /// Method invoked when the async method completes.
        /// </summary>
        private void ListPhotosCompletedNS(RespPhotos photos)
        {
            // Rebuilds lst_Children from the reply, copying Height, Width and Title onto each
            // FlickrPhoto after it is constructed.
            lock (lst_Children)
            {
                lst_Children.Clear();
            }

            // The queue holds the same photos for the thumbnail pass, so a later refresh that
            // clears lst_Children does not change it.
            Queue<FlickrPhoto> lst = new Queue<FlickrPhoto>();
            foreach (FlkPhoto bp in photos.photoss)
            {
                var photo = new FlickrPhoto(bp.Id, bp.Title, bp.OriginalSource, bp.ThumbSource, bp.OriginalUrl,this);
                photo.Height = bp.Height;
                photo.Width = bp.Width;
                photo.Title = bp.Title;

                lst.Enqueue(photo);

                lock (lst_Children)
                {
                    lst_Children.Add(photo);
                }
            }

            // Thumbnails are fetched on another pool thread, so this method, which may be running
            // on the UI thread, returns without waiting for downloads.
            ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadThumbnails), lst);
        }

        

        private void DownloadThumbnails(object state)
        {
            // Any other state type does nothing; thumbnails are fetched one at a time in reply
            // order.
            if (state is Queue<FlickrPhoto>)
            {
                var shots = state as Queue<FlickrPhoto>;

                foreach (var s in shots)
                {
                    s.GetThumbNail();
                }
            }
        }

        #endregion ------------------------ Asynchronous Methods ------------------------------




      
    }
}
