/*
 * Photos response; data is a public field that JavaScriptSerializer fills.
 */
namespace WelnoTix.FacebookService
{
    public class FBPhotoResult
    {
        public FBPhoto[] data;
    }
}
