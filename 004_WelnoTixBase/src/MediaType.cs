/*
 * Broad media category stored as int; zero means Unknown.
 */
namespace WelnoTix.Base
{
    public enum MediaType : int
    {
        Unknown  = 0,
        
        Audio    = 1,
        
        Video    = 2,
        
        Image    = 3
    }
}
