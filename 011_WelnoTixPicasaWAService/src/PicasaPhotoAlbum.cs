/*
 * Holds one web album as a container of PicasaPhoto children. RefreshChildren fetches the album's
 * photo feed on a thread pool thread and parses each Atom entry into a photo. It then replaces the
 * child list, on the connector's UI dispatcher when one is set. Thumbnails are then downloaded one
 * by one on another worker. Local paths are taken from the parent, and lst_Children is locked
 * around every change because these threads share it. CreatePhotoAlbum posts an Atom entry that
 * creates a new album under the connector's user.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using System.IO;
using WelnoTix.Base;
using System.Collections.ObjectModel;
using System.Security;
using System.Windows.Threading;
using System.Threading;


namespace WelnoTix.PicasaWAService
{
    public class PicasaPhotoAlbum : ContainerBase
    {
        private string s_AlbumID;
        private string s_Link;

        public int NumberOfPhotos
        {
            get { return i_numberOfPhotos; }
            set { i_numberOfPhotos = value; }
        }

        public string access
        {
            get { return s_access; }
            set { s_access = value; }
        }

        private string s_access;
        private int i_numberOfPhotos;

        public int RemainingPhotos
        {
            get { return i_remainingPhotos; }
            set { i_remainingPhotos = value; }
        }

        private int i_remainingPhotos;

        /// <summary>
        /// Photos append their IDs to this path, so every album under the same parent shares one
        /// local folder.
        /// </summary>
        public override string LocalCopyFullPath
        {
            get { return Parent.LocalCopyFullPath; }
        }

        public override string ThumbnailFullPath
        {
            get { return Parent.ThumbnailFullPath; }
        }

        internal string AlbumID
        {
            get { return s_AlbumID; }
        }

        public PicasaPhotoAlbum(String id, String name, String link, IContainer parent)
        {
            s_Name = name;
            s_AlbumID = id;
            s_Link = link;
            m_Parent = parent;
        }

        public override IPhoto AddPhoto(string fullPath, string name)
        {
            // The null ID makes PicasaPhoto assign a tick-based temporary ID; the null links mean
            // it has nothing to download until uploaded.
            PicasaPhoto item = new PicasaPhoto(null, // photo ID
                name, null, null, null, this);

            lock (lst_Children)
            {
                lst_Children.Add(item);
            }
            return item;
        }

        public override void RefreshChildren(bool bForce)
        {
            // Ignores bForce; every call queues a fresh feed request.
            ThreadPool.QueueUserWorkItem(GetAlbums);
        }
        
        public void GetAlbums(object state)
        {
            try
            {
            PicasaConnector p_object = Owner as PicasaConnector;
            string contactId = "";
            // A contact's album is read under that contact's ID; otherwise the connector's current
            // user is used.
            if (Parent is PicasaContact)
            {
                contactId = ((PicasaContact)Parent).ContactID;
            }
            else
            {
                contactId = p_object.CurrentUser;
            }
            string p_url = "https://picasaweb.google.com/data/feed/api/user/" + contactId + "/albumid/" + s_AlbumID + "?kind=photo";
            // The token goes into the query only when non-empty, but the header below is added
            // whenever it is non-null, so an empty token still sends the header.
            if (!string.IsNullOrEmpty(p_object.AccessToken))
            {
                p_url += "&authkey=" + p_object.AccessToken;
            }
            string result = null;
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(p_url);
            if (p_object.AccessToken != null)
            {
                request.Headers.Add("Authorization: GoogleLogin auth=" + p_object.AccessToken);
            }
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Encoding enc = Encoding.UTF8;
            if (response.ContentEncoding != "")
            {
                // If the reported encoding name is not recognised, the error is logged and UTF-8
                // is kept.
                try { enc = Encoding.GetEncoding(response.ContentEncoding); }
                catch (Exception x) { WelnoTixConfig.Instance.LogError(x); }
            }
            using (Stream stream = response.GetResponseStream())
            {
                StreamReader sr = new StreamReader(stream, enc);
                result = sr.ReadToEnd();
            }
            response.Close();
            XmlDocument docPicasa = new XmlDocument();
            docPicasa.XmlResolver = null;
            docPicasa.LoadXml(result);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(docPicasa.NameTable);
            AddDefaultNamespaces(nsmgr);
            XmlNode feedNode = docPicasa.SelectSingleNode("atom:feed", nsmgr);
            List<PicasaPhoto> listPics = new List<PicasaPhoto> { };
            // Photos are collected into a separate list first, so the children are not changed
            // until every entry has parsed. One bad entry throws, and the catch below logs it,
            // leaving the old children in place.
            foreach (XmlNode nodeitem in feedNode.SelectNodes("atom:entry", nsmgr))
            {
                PicasaPhoto pic = this.ParsePicture(nodeitem, nsmgr);
                listPics.Add(pic);
            }

            if (p_object.UIDispatcher != null)
            {
                // Invoke runs ListPhotosCompleted synchronously on the UI thread, so UI-bound
                // collection changes happen there.
                p_object.UIDispatcher.Invoke(new Action<List<PicasaPhoto>>(ListPhotosCompleted), listPics);
            }
            else
            {
                this.ListPhotosCompleted(listPics);
            }
            }
            catch (Exception ex) { WelnoTixConfig.Instance.LogError(ex); }

        }

       

        private PicasaPhoto ParsePicture(XmlNode nodeitem, XmlNamespaceManager nsmgr)
        {
            // Title, description, published date, thumbnail, content, width, height and keywords
            // are required. A missing one makes SelectSingleNode return null and the next member
            // access throw.
            string title = nodeitem.SelectSingleNode("atom:title", nsmgr).InnerText;

            string link = "";
            // Takes the first link whose rel is "alternate"; with none, link stays empty.
            foreach (XmlNode node in nodeitem.SelectNodes("atom:link", nsmgr))
            {
                if (node.Attributes.GetNamedItem("rel").Value == "alternate")
                {
                    link = node.Attributes.GetNamedItem("href").Value;
                    break;
                }
            }
            string description = nodeitem.SelectSingleNode("media:group/media:description", nsmgr).InnerText;

            System.Globalization.CultureInfo provider = System.Globalization.CultureInfo.InvariantCulture;
            // Only timestamps whose fraction is exactly ".000Z" parse. Any other fraction or
            // offset throws a FormatException.
            DateTime pubDate = DateTime.ParseExact(nodeitem.SelectSingleNode("atom:published", nsmgr).InnerText, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.000Z'", provider);

            string thumbnailLink = nodeitem.SelectSingleNode("media:group/media:thumbnail", nsmgr).Attributes.GetNamedItem("url").Value;
            string pictureLink = nodeitem.SelectSingleNode("media:group/media:content", nsmgr).Attributes.GetNamedItem("url").Value;
            // Parsing as uint first rejects negative text before the cast to int.
            int width = (int)uint.Parse(nodeitem.SelectSingleNode("gphoto:width", nsmgr).InnerText);
            int height = (int)uint.Parse(nodeitem.SelectSingleNode("gphoto:height", nsmgr).InnerText);
            XmlNode node2 = nodeitem.SelectSingleNode("gphoto:index", nsmgr);
            uint index = 0;
            if (node2 != null)
            {
                index = uint.Parse(node2.InnerText);
            }
            node2 = nodeitem.SelectSingleNode("gphoto:id", nsmgr);
            // When the feed has no gphoto:id, the ID becomes "auto" plus the title's hash code, so
            // two photos with the same title get the same ID.
            string id = (node2 != null) ? node2.InnerText : ("auto" + title.GetHashCode());
            String keywords = nodeitem.SelectSingleNode("media:group/media:keywords", nsmgr).InnerText;

            PicasaPhoto photo = new PicasaPhoto(id, title, pictureLink, thumbnailLink, link, this);
            photo.Width = width;
            photo.Height = height;
            // Keywords are split on commas with no trimming, so "a, b" gives "a" and " b", and
            // empty text gives one empty keyword.
            photo.Keywords = new ObservableCollection<string>(keywords.Split(','));
            photo.Description = description;

            photo.PubDate = pubDate;
            return photo;
        }

        private void ListPhotosCompleted(List<PicasaPhoto> result)
        {
            lock (lst_Children)
            {
                // Clears and refills the children under separate locks, so another thread may
                // briefly see a partly filled list.
                lst_Children.Clear();
            }
            Queue<PicasaPhoto> toDownload = new Queue<PicasaPhoto>();
            foreach (PicasaPhoto p in result)
            {
                toDownload.Enqueue(p);
                lock (lst_Children)
                {
                    lst_Children.Add(p);
                }
            }
            // Thumbnails are fetched after the children are in place, on a separate worker, so the
            // UI thread does not wait for them.
            ThreadPool.QueueUserWorkItem(DownloadThumbnails, toDownload);
        }

        void DownloadThumbnails(object state)
        {
            if (state is Queue<PicasaPhoto>)
            {
                Queue<PicasaPhoto> queue = state as Queue<PicasaPhoto>;
                // Thumbnails are fetched one after another on this single worker.
                foreach (PicasaPhoto Photo in queue)
                {
                    Photo.GetThumbNail();
                }
            }
        }




        /// <summary>
        /// Takes an object argument so it matches the thread pool callback signature. Unlike
        /// GetAlbums, it has no catch, so errors go to the caller.
        /// </summary>
        public void CreatePhotoAlbum(object state)
        {
            PicasaConnector p_object = Owner as PicasaConnector;
            if (s_Name == null)
                throw new ArgumentNullException("title");
            if (s_Desc == null)
                s_Desc = "";

            // Every album created here is public, whatever access was set before.
            access = "public";


            string url = "https://picasaweb.google.com/data/feed/api/user/" + p_object.UserName;
            
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xml = new XmlTextWriter(stringWriter);

            xml.Formatting = Formatting.Indented;
            xml.Indentation = 2;
            xml.Namespaces = true;

            xml.WriteStartElement(null, "entry", null);
            xml.WriteAttributeString("xmlns", null, "http://www.w3.org/2005/Atom");
            xml.WriteAttributeString("xmlns", "media", null, "http://search.yahoo.com/mrss/");
            xml.WriteAttributeString("xmlns", "gphoto", null, "http://schemas.google.com/photos/2007");

            string[] toWrite = { "type", "text" };

            // Title and summary both get type="text" from toWrite, which holds one name/value
            // pair.
            xml.WriteStartElement(null, "title", null);
            for (int i = 0; i < toWrite.Length; i += 2)
            {
                xml.WriteAttributeString(toWrite[i], toWrite[i + 1]);
            }
            xml.WriteString(s_Name);
            xml.WriteEndElement();


            xml.WriteStartElement(null, "summary", null);
            for (int i = 0; i < toWrite.Length; i += 2)
            {
                xml.WriteAttributeString(toWrite[i], toWrite[i + 1]);
            }
            xml.WriteString(s_Desc);
            xml.WriteEndElement();

            xml.WriteElementString("access", "http://schemas.google.com/photos/2007", access.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture));
            // The seconds are truncated to a whole number before being multiplied by 1000, so the
            // milliseconds part is always zero. For example, 12.7 seconds becomes 12000.
            xml.WriteElementString("timestamp", "http://schemas.google.com/photos/2007", ((long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds * 1000).ToString());

            // category
            string[] attr = { "scheme", "http://schemas.google.com/g/2005#kind",
                "term", "http://schemas.google.com/photos/2007#album" };

            xml.WriteStartElement(null, "category", null);
            for (int i = 0; i < attr.Length; i += 2)
            {
                xml.WriteAttributeString(attr[i], attr[i + 1]);
            }
            xml.WriteRaw(null);
            xml.WriteEndElement();


            xml.Close();

            string atomPayload = stringWriter.ToString();

            // The payload is sent as UTF-8, matching the charset in the content type below.
            byte[] bytes = Encoding.UTF8.GetBytes(atomPayload);

            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
            if (p_object.AccessToken != null)
            {
                request.Headers.Add("Authorization: GoogleLogin auth=" + p_object.AccessToken);
            }
            request.ContentType = "application/atom+xml; charset=UTF-8";
            request.Method = "POST";


            // The body is written and closed before GetResponse, so the POST is complete when the
            // response is read.
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            string result = null;
            using (Stream responseStream = response.GetResponseStream())
            {
                StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
                result = streamReader.ReadToEnd();
            }
            string str = response.StatusCode.ToString();
            response.Close();
        }


        /// <summary>
        /// Registers the prefixes used by the XPath queries in GetAlbums and ParsePicture; it must
        /// run before any of those queries.
        /// </summary>
        internal void AddDefaultNamespaces(XmlNamespaceManager nsmgr)
        {
            nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
            nsmgr.AddNamespace("photo", "http://www.pheed.com/pheed/");
            nsmgr.AddNamespace("media", "http://search.yahoo.com/mrss/");
            nsmgr.AddNamespace("gphoto", "http://schemas.google.com/photos/2007");
            nsmgr.AddNamespace("batch", "http://schemas.google.com/gdata/batch");
        }
    }
}
