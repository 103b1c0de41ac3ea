using System.Collections.Generic;
using WelnoTix.Base;
using WelnoTix.PicasaWAService;

namespace WelnoTix.PicasaWAService
{
    /// <summary>
    /// Holds the album list of one response. The list is null until something assigns it.
    /// </summary>
    public class RespPhotoAlbums
    {
        /// <summary>
        /// Photo albums is a collection of Photo Album object.
        /// </summary>
        public List<PhotoAlbum> albums { get; set; }
    }

    //  Represents a Photo Album.
    public class PhotoAlbum
    {
        /// <summary>
        /// Returns the Photo Album ID.
        /// </summary>
        public string Id { get; set; }

        ///  Represents the authors of this Photo Album.
        public List<string> Authors { get; set; }

        ///  Represents the primary photo URL for this Photo Album.
        public string PrimaryPhotoURL { get; set; }

        ///  Returns the number of Photos belonging to this Photo Album.
        public int NumberOfPhotos { get; set; }

        ///  Represents the title of this Photo Album.
        public string Title { get; set; }

        ///  Represents the description of this Photo Album.
        public string Description { get; set; }

        ///  Represents the Photo Album Url.
        public string Url { get; set; }

        ///  Returns the Id of the user who is the owner of this Photo Album.
        public string OwnerId { get; set; }
    }
}
