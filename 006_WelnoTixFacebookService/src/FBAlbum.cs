/*
 * Holds one album from the Graph API albums response; FacebookFriend turns each entry into a
 * FacebookAlbum using id, name and link.
 */
namespace WelnoTix.FacebookService
{
    public class FBAlbum
    {
        public string id { get; set; }
        public FBUser from { get; set; }
        public string name { get; set; }
        public string link { get; set; }
        public string privacy { get; set; }
        public int count { get; set; }
        public string type { get; set; }
        public string created_time { get; set; }
        public string updated_time { get; set; }
    }
}
