/*
 * Represents one Flickr photo set and fills it with its photos. RefreshChildren queues GetAlbums,
 * which fetches the set's photo list, calls GetPhotoSizes once per photo on the same worker to
 * fill in image URLs and size, and passes the result to ListPhotosCompleted on the UI dispatcher.
 * That method builds FlickrPhoto children and queues a second worker to fetch thumbnails.
 * AddToPhotoSet sends a signed addPhoto call in the background, and cache paths are taken from the
 * parent container.
 */
using WelnoTix.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace WelnoTix.FlickrService
{
    public class FlickrPhotoSet : ContainerBase
    {
        
        #region private variables

        /// <summary>
        /// Flickr photoset id, sent as photoset_id in both the URL and the signature.
        /// </summary>
        private string s_AlbumID;
        private string s_Link;

        #endregion

        #region Public Properties

        public string AlbumID
        {
            get
            {
                return s_AlbumID;
            }
        }

        /// <summary>
        /// Both cache paths come from the parent container rather than being stored here.
        /// </summary>
        public override string LocalCopyFullPath
        {
            get
            {
                return Parent.LocalCopyFullPath;
            }
        }

        public override string ThumbnailFullPath
        {
            get
            {
                return Parent.ThumbnailFullPath;
            }
        }

        #endregion
        
        #region Constructors

        public FlickrPhotoSet(string id, string name, string link, IContainer parent)
        {
            s_Name = name;
            s_AlbumID = id;
            s_Link = link;
            this.m_Parent = parent;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a local FlickrPhoto that holds only the name, with no id, sources or URL.
        /// </summary>
        public override IPhoto AddPhoto(string fullPath, string name)
        {
            FlickrPhoto photo = new FlickrPhoto(null, name, null, null, null, this);
            lock (lst_Children)
            {
                lst_Children.Add(photo);
            }
            return photo;
        }

        public override void RefreshChildren(bool bForce)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(GetAlbums));
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Runs on a pool thread. The getPhotos signature lists api_key, auth_token, method and
        /// photoset_id alphabetically, matching the URL parameters.
        /// </summary>
        private void GetAlbums(object state)
        {
            FlickrConnector connector = this.Owner as FlickrConnector;

            string sigStringPhotoSet = connector.Secret +"api_key"+connector.ApiKey +"auth_token"+connector.AccessToken+"methodflickr.photosets.getPhotosphotoset_id" + this.s_AlbumID;

            string apiSignature = connector.CalculateMD5Hash(sigStringPhotoSet);
            string strGetPhotos = "https://api.flickr.com/services/rest/?method=flickr.photosets.getPhotos&api_key=" + connector.ApiKey + "&photoset_id=" + this.s_AlbumID + "&auth_token=" + connector.AccessToken + "&api_sig=" + apiSignature;
            
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(strGetPhotos));
                request.Method = "GET";

                WebResponse httpResponse = request.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();

                RespPhotoSet photosResponse = Deserialize(responseStream);
                // One getSizes request per photo, in sequence; GetPhotoSizes catches its own
                // errors, so a failing photo keeps empty sources and the loop goes on. A set of 50
                // photos costs 51 requests before anything is shown.
                foreach (FlkPhoto p in photosResponse.photos)
                {
                    GetPhotoSizes(p, connector);
                }
                responseStream.Close();
                httpResponse.Close();

                // Invoke blocks this worker until ListPhotosCompleted has run on the UI thread.
                if (connector.UIDispatcher != null)
                    connector.UIDispatcher.Invoke(new Action<RespPhotoSet>(ListPhotosCompleted), photosResponse);
                else ListPhotosCompleted(photosResponse);
            }
            catch (Exception ex)
            {
                // A failed list request or deserialization is logged and the current children are
                // left untouched.
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        private RespPhotoSet Deserialize(Stream s)
        {
            XmlSerializer xs = new XmlSerializer(typeof(RespPhotoSet));
            RespPhotoSet result = (RespPhotoSet)xs.Deserialize(s);
            s.Close();
            return result;
        }

        /// <summary>
        /// Public and static so a photo from any listing can be filled in; the signature covers
        /// api_key, auth_token, method and photo_id.
        /// </summary>
        public static void GetPhotoSizes(FlkPhoto photo, FlickrConnector connector)
        {
            string sigStringPhotoSizes = connector.Secret+"api_key"+connector.ApiKey +"auth_token"+connector.AccessToken+ "methodflickr.photos.getSizesphoto_id" + photo.Id;
            string apiSignature = connector.CalculateMD5Hash(sigStringPhotoSizes);

            string strGetPhotoSizes = "https://api.flickr.com/services/rest/?method=flickr.photos.getSizes&api_key=" + connector.ApiKey + "&photo_id=" + photo.Id + "&auth_token=" + connector.AccessToken + "&api_sig=" + apiSignature;
            
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(strGetPhotoSizes));
                request.Method = "GET";

                WebResponse httpResponse = request.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();
                
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(responseStream);
                XmlNodeList sizeNodes = xDoc.GetElementsByTagName("size");
                // Thumbnail sets only the thumbnail source. Every other matched label overwrites
                // the same URL, source and size, so the last of them in the reply wins: with sizes
                // listed Square, Thumbnail, Small, Medium, Original the photo ends with the
                // Original values. Labels not named here are skipped.
                foreach (XmlElement xE in sizeNodes)
                {
                    if (xE.GetAttribute("label") == "Thumbnail")
                    {
                        photo.ThumbSource = xE.GetAttribute("source");
                    }
                    if (xE.GetAttribute("label") == "Small")
                    {
                        photo.OriginalUrl = xE.GetAttribute("url");
                        photo.OriginalSource = xE.GetAttribute("source");
                        // GetAttribute gives an empty string for a missing attribute and int.Parse
                        // then throws; the catch below logs it and the photo keeps whatever was
                        // set before.
                        photo.Width = int.Parse(xE.GetAttribute("width"));
                        photo.Height = int.Parse(xE.GetAttribute("height"));
                    }

                    if (xE.GetAttribute("label") == "Square")
                    {
                        photo.OriginalUrl = xE.GetAttribute("url");
                        photo.OriginalSource = xE.GetAttribute("source");
                        photo.Width = int.Parse(xE.GetAttribute("width"));
                        photo.Height = int.Parse(xE.GetAttribute("height"));
                    }

                    if (xE.GetAttribute("label") == "Medium")
                    {
                        photo.OriginalUrl = xE.GetAttribute("url");
                        photo.OriginalSource = xE.GetAttribute("source");
                        photo.Width = int.Parse(xE.GetAttribute("width"));
                        photo.Height = int.Parse(xE.GetAttribute("height"));
                    }

                    if (xE.GetAttribute("label") == "Medium 640")
                    {
                        photo.OriginalUrl = xE.GetAttribute("url");
                        photo.OriginalSource = xE.GetAttribute("source");
                        photo.Width = int.Parse(xE.GetAttribute("width"));
                        photo.Height = int.Parse(xE.GetAttribute("height"));
                    }

                    if (xE.GetAttribute("label") == "Large")
                    {
                        photo.OriginalUrl = xE.GetAttribute("url");
                        photo.OriginalSource = xE.GetAttribute("source");
                        photo.Width = int.Parse(xE.GetAttribute("width"));
                        photo.Height = int.Parse(xE.GetAttribute("height"));
                    }

                    if (xE.GetAttribute("label") == "Original")
                    {
                        photo.OriginalUrl = xE.GetAttribute("url");
                        photo.OriginalSource = xE.GetAttribute("source");
                        photo.Width = int.Parse(xE.GetAttribute("width"));
                        photo.Height = int.Parse(xE.GetAttribute("height"));
                    }
                }
                responseStream.Close();
                httpResponse.Close();
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread when a dispatcher exists. The children are replaced by new
        /// FlickrPhoto objects built from the filled FlkPhoto data, and the same objects, collected
        /// in a queue, go to a worker so thumbnails download without holding up this thread.
        /// </summary>
        private void ListPhotosCompleted(RespPhotoSet result)
        {
            lock (lst_Children)
            {
                lst_Children.Clear();
            }
            Queue<FlickrPhoto> lstPhotos = new Queue<FlickrPhoto>();
            foreach (FlkPhoto p in result.photos)
            {
                FlickrPhoto photo = new FlickrPhoto(p.Id, p.Title, p.OriginalSource, p.ThumbSource, p.OriginalUrl, this);
                photo.Height = p.Height;
                photo.Width = p.Width;
                photo.Title = p.Title;
                lstPhotos.Enqueue(photo);
                lock (lst_Children)
                {
                    lst_Children.Add(photo);
                }
            }
            ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadThumbnails), lstPhotos);
        }

        /// <summary>
        /// Walks the queue without dequeuing; each GetThumbNail call runs in turn on this one
        /// worker.
        /// </summary>
        private void DownloadThumbnails(object state)
        {
            if (state is Queue<FlickrPhoto>)
            {
                Queue<FlickrPhoto> lstState = state as Queue<FlickrPhoto>;
                foreach (FlickrPhoto photo in lstState)
                {
                    photo.GetThumbNail();
                }
            }
        }
        
        /// <summary>
        /// Returns at once; the ids travel to the worker packed in an object array in the order
        /// photo, set.
        /// </summary>
        public void AddToPhotoSet(string photoId, string photoAlbumId)
        {
            object[] param = new object[] { photoId, photoAlbumId };
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.BeginAddPhotoSet), param);
        }

        private void BeginAddPhotoSet(object param)
        {
            string photoId = "";
            string photoAlbumId = "";
            if (param is object[])
            {
                object[] arr = param as object[];
                photoId = arr[0] as string;
                photoAlbumId = arr[1] as string;
            }

            // A missing or empty id ends the call silently, with no request sent.
            if (string.IsNullOrEmpty(photoId) || string.IsNullOrEmpty(photoAlbumId))
                return;

            FlickrConnector connector = this.Owner as FlickrConnector;
            // Signature order api_key, auth_token, method, photo_id, photoset_id is alphabetical,
            // as Flickr requires.
            string sigStringAddPhoto = connector.Secret + "api_key" + connector.ApiKey + "auth_token" + connector.AccessToken + "methodflickr.photosets.addPhotophoto_id" + photoId + "photoset_id" + photoAlbumId;

            string apiSignature = connector.CalculateMD5Hash(sigStringAddPhoto);
            string strGetPhotos = "https://api.flickr.com/services/rest/?method=flickr.photosets.addPhoto&api_key=" + connector.ApiKey + "&photo_id=" + photoId + "&photoset_id=" + photoAlbumId + "&auth_token=" + connector.AccessToken + "&api_sig=" + apiSignature;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(strGetPhotos));
                // Sent as POST while the parameters stay in the query string.
                request.Method = "POST";

                // The using blocks close the response and its stream even when loading the XML
                // throws.
                using (WebResponse httpResponse = request.GetResponse())
                using (Stream responseStream = httpResponse.GetResponseStream())
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(responseStream);
                    XmlElement rspEl = xDoc.GetElementsByTagName("rsp")[0] as XmlElement;
                    string stat = rspEl.GetAttribute("stat");
                }
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
        }
        #endregion
    }
}
