/*
 * Name and id pair used for friends and item owners.
 */
namespace WelnoTix.FacebookService
{
    public class FBUser
    {
        public string name { get; set; }
        public string id { get; set; }
    }
}
