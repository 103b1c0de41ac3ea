/*
 * Friends response; FacebookFriendFolder makes one FacebookFriend per entry.
 */
namespace WelnoTix.FacebookService
{
    public class FBFriendResult
    {
        public FBUser[] data { get; set; }
    }
}
