/*
 * Shape of the albums response that FacebookFriend deserializes with JavaScriptSerializer.
 */
namespace WelnoTix.FacebookService
{
    public class FBAlbumResult
    {
        public FBAlbum[] data { get; set; }
        public FBAlbumPage paging { get; set; }
    }
}
