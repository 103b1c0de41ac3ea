/*
 * Paging links returned alongside an album list in FBAlbumResult.
 */
namespace WelnoTix.FacebookService
{
    public class FBAlbumPage
    {
        public string previous { get; set; }
        public string next { get; set; }
    }
}
