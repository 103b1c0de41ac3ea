using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using WelnoTix.Base;

namespace WelnoTix.PicasaWAService
{
    /// <summary>
    /// The "Albums" node of the signed-in user. It keeps no files of its own and reports its
    /// parent's local and thumbnail paths.
    /// </summary>
    public class PicasaPhotoAlbumFolder : ContainerBase
    {
        /// <summary>
        /// Parent is the connector this folder was built with, so both paths are the connector's.
        /// </summary>
        public override string LocalCopyFullPath
        {
            get { return Parent.LocalCopyFullPath; }
        }

        public override string ThumbnailFullPath
        {
            get { return Parent.ThumbnailFullPath; }
        }

        public PicasaPhotoAlbumFolder(PicasaConnector parent)
        {
            s_Name = "Albums";
            m_Parent = parent;
        }

        /// <summary>
        /// bForce is ignored; the fetch runs on a pool thread and this returns before the list
        /// changes.
        /// </summary>
        public override void RefreshChildContainers(bool bForce)
        {
            ThreadPool.QueueUserWorkItem(GetAlbums);
        }

        /// <summary>
        /// The album is created on a pool thread and the list is fetched again afterwards, so the
        /// new album shows up with the id the service gave it.
        /// </summary>
        public override IContainer AddContainer(string name)
        {
            // This album has no id or url. The list fetched afterwards holds new album objects, so
            // the one returned here never appears in it.
            PicasaPhotoAlbum album = new PicasaPhotoAlbum(null, name, null, this);
            ThreadPool.QueueUserWorkItem(CreateAlbum, album);
            return album;
        }

        private void CreateAlbum(object state)
        {
            try
            {
                ((PicasaPhotoAlbum)state).CreatePhotoAlbum(null);
                // Runs only when the create call did not throw.
                GetAlbums(null);
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        private void GetAlbums(object state)
        {
            try
            {
                // Owner must be a PicasaConnector; anything else throws on the next line and is
                // only logged. For user "someuser" the url is ".../user/someuser?kind=album".
                PicasaConnector p_object = Owner as PicasaConnector;
                string p_url = "https://picasaweb.google.com/data/feed/api/user/" + p_object.CurrentUser + "?kind=album";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(p_url);
                // Without a token the request goes out with no Authorization header.
                if (p_object.AccessToken != null)
                {
                    request.Headers.Add("Authorization: GoogleLogin auth=" + p_object.AccessToken);
                }

                WebResponse response = request.GetResponse();
                string result;
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
                response.Close();

                RespPhotoAlbums albums = ParseAlbums(result);

                // Invoke blocks this pool thread until the UI thread has rebuilt the list. Without
                // a dispatcher the list is changed on the pool thread.
                if (p_object.UIDispatcher != null)
                    p_object.UIDispatcher.Invoke(new Action<RespPhotoAlbums>(ListAlbumsCompleted), albums);
                else
                    ListAlbumsCompleted(albums);
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Reads an album feed (Atom with gphoto elements). An entry without gphoto:id, title or
        /// numphotos throws.
        /// </summary>
        public static RespPhotoAlbums ParseAlbums(string feed)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs and external entities in the feed are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(feed);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // XPath ignores the default namespace, so the Atom elements are matched only through a
            // mapped prefix; without it no entry would be found.
            nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            nsmgr.AddNamespace("gphoto", "http://schemas.google.com/photos/2007");

            RespPhotoAlbums result = new RespPhotoAlbums();
            result.albums = new List<PhotoAlbum>();

            foreach (XmlNode entry in doc.SelectNodes("atom:feed/atom:entry", nsmgr))
            {
                PhotoAlbum album = new PhotoAlbum();
                album.Id = entry.SelectSingleNode("gphoto:id", nsmgr).InnerText;
                album.Title = entry.SelectSingleNode("atom:title", nsmgr).InnerText;
                // A non-numeric count throws, and the whole feed is then dropped and logged by the
                // caller.
                album.NumberOfPhotos = int.Parse(entry.SelectSingleNode("gphoto:numphotos", nsmgr).InnerText);

                XmlNode node = entry.SelectSingleNode("atom:summary", nsmgr);
                album.Description = (node != null) ? node.InnerText : "";

                node = entry.SelectSingleNode("gphoto:user", nsmgr);
                album.OwnerId = (node != null) ? node.InnerText : "";

                node = entry.SelectSingleNode("atom:link[@rel='alternate']", nsmgr);
                // An alternate link without href throws here.
                album.Url = (node != null) ? node.Attributes["href"].Value : "";

                result.albums.Add(album);
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole list with albums built from the feed; an empty feed leaves the list
        /// empty.
        /// </summary>
        private void ListAlbumsCompleted(RespPhotoAlbums result)
        {
            lock (lst_ChildContainers)
            {
                lst_ChildContainers.Clear();
            }

            foreach (PhotoAlbum p in result.albums)
            {
                PicasaPhotoAlbum album = new PicasaPhotoAlbum(p.Id, p.Title, p.Url, this);
                album.Description = p.Description;
                album.NumberOfPhotos = p.NumberOfPhotos;
                lock (lst_ChildContainers)
                {
                    lst_ChildContainers.Add(album);
                }
            }
        }
    }
}
