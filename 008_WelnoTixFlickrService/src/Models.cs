/*
 * XmlSerializer shapes for Flickr REST replies, each rooted at the rsp element: a photo set
 * listing, a photo listing and a list of image sizes. Each array property maps a wrapper element
 * to its repeated children, and each attribute maps to the property carrying its name.
 */
using System;
using System.Xml.Serialization;

namespace WelnoTix.FlickrService
{
    [Serializable(), XmlRoot("rsp")]
    public class RespPhotoSet
    {
        /// <summary>
        /// Reads &lt;rsp&gt;&lt;photoset&gt;&lt;photo .../&gt;&lt;/photoset&gt;&lt;/rsp&gt;, the
        /// reply of flickr.photosets.getPhotos.
        /// </summary>
        [XmlArray("photoset"), XmlArrayItem("photo", typeof(FlkPhoto))]
        public FlkPhoto[] photos { get; set; }
    }

    [Serializable(), XmlRoot("rsp")]
    public class RespPhotos
    {
        /// <summary>
        /// Same photo elements, but under a photos wrapper instead of photoset.
        /// </summary>
        [XmlArray("photos"), XmlArrayItem("photo", typeof(FlkPhoto))]
        public FlkPhoto[] photoss { get; set; }
    }

    /// <summary>
    /// One photo element of a listing. Only id and title come from the reply; the sources, url
    /// and size are filled in from flickr.photos.getSizes.
    /// </summary>
    [Serializable()]
    public class FlkPhoto
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("title")]
        public string Title { get; set; }
        [XmlIgnore]
        public string ThumbSource { get; set; }
        [XmlIgnore]
        public string OriginalSource { get; set; }
        [XmlIgnore]
        public string OriginalUrl { get; set; }
        [XmlIgnore]
        public int Width { get; set; }
        [XmlIgnore]
        public int Height { get; set; }
    }

    [Serializable(), XmlRoot("rsp")]
    public class RespPhotoSizes
    {
        [XmlArray("sizes"), XmlArrayItem("size", typeof(Size))]
        public Size[] pSizes { get; set; }
    }

    /// <summary>
    /// One size entry; width and height are read as int, so a non-numeric value makes
    /// deserialization throw.
    /// </summary>
    [Serializable()]
    public class Size
    {
        [XmlAttribute("label")]
        public string Label { get; set; }
        [XmlAttribute("width")]
        public int Width { get; set; }
        [XmlAttribute("height")]
        public int Height { get; set; }
        [XmlAttribute("source")]
        public string Source { get; set; }
        [XmlAttribute("url")]
        public string Url { get; set; }
    }
}
