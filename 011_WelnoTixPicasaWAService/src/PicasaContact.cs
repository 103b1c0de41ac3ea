using WelnoTix.Base;

namespace WelnoTix.PicasaWAService
{
    /// <summary>
    /// Another user whose albums are listed; albums under it are read from that user's feed.
    /// </summary>
    public class PicasaContact : ContainerBase
    {
        private string s_ContactID;

        public string ContactID
        {
            get { return s_ContactID; }
        }

        public PicasaContact(string name, string id, IContainer parent)
        {
            s_Name = name;
            s_ContactID = id;
            m_Parent = parent;
        }
    }
}
