/*
 * One entry of an album's photos response; FacebookAlbum copies id, name, source, picture, link,
 * height and width into a FacebookPhoto.
 */
namespace WelnoTix.FacebookService
{
    public class FBPhoto
    {
        public string id { get; set; }
        public FBUser from { get; set; }
        public string name { get; set; }
        public string picture { get; set; }
        public string source { get; set; }
        public int height { get; set; }
        public int width { get; set; }
        public string link { get; set; }
        public string created_time { get; set; }
        public string updated_time { get; set; }
    }
}
