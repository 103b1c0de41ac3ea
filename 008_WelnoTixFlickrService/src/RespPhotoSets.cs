/*
 * Maps the photosets list of an XML "rsp" reply onto PhotoSet objects for XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace WelnoTix.FlickrService
{
    [Serializable]
    [XmlRoot("rsp")]
    public class RespPhotoSets
    {
        [XmlArray("photosets")]
        [XmlArrayItem("photoset", typeof(PhotoSet))]
        public PhotoSet[] sets { get; set; }
    }
}
