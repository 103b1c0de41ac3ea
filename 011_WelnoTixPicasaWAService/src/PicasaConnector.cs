using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Threading;
using WelnoTix.Base;

namespace WelnoTix.PicasaWAService
{
    /// <summary>
    /// Root of the Picasa Web Albums tree. Signs in with Google's ClientLogin and keeps the Auth
    /// token that every feed request sends in its GoogleLogin header.
    /// </summary>
    public class PicasaConnector : ServiceBase
    {
        #region Private Variables

        private string s_AccessToken;
        private string s_UserName;
        private bool b_Connected;
        private string s_LocalCopyRoot = "";
        private string s_ThumbnailRoot = "";
        private Dispatcher m_Dispatcher;
        #endregion

        #region Properties

        public bool Connected
        {
            get { return b_Connected; }
        }

        public override string LocalCopyFullPath
        {
            get { return s_LocalCopyRoot; }
        }

        public override string ThumbnailFullPath
        {
            get { return s_ThumbnailRoot; }
        }

        internal Dispatcher UIDispatcher
        {
            get { return m_Dispatcher; }
        }

        /// <summary>
        /// Null until a sign-in succeeds, and again after Disconnect.
        /// </summary>
        internal string AccessToken
        {
            get { return s_AccessToken; }
        }

        /// <summary>
        /// The account name given at sign-in; the feeds are addressed by it.
        /// </summary>
        public string CurrentUser
        {
            get { return s_UserName; }
        }

        /// <summary>
        /// Same field as CurrentUser.
        /// </summary>
        public string UserName
        {
            get { return s_UserName; }
        }
        #endregion

        #region Constructor

        public PicasaConnector(Dispatcher dispatcher)
        {
            s_Name = "picasa://";
            // WorkingFolder is joined without a separator, so it must end with one: "C:\W\" gives
            // "C:\W\Cache\Picasa\".
            s_LocalCopyRoot = WelnoTixConfig.Instance.WorkingFolder + @"Cache\Picasa\";
            s_ThumbnailRoot = WelnoTixConfig.Instance.WorkingFolder + @"Cache\Picasa\Thumbnails\";
            m_Dispatcher = dispatcher;

            if (!Directory.Exists(s_LocalCopyRoot))
                Directory.CreateDirectory(s_LocalCopyRoot);

            // The thumbnail folder lies inside the copy folder, so both exist once the constructor
            // returns.
            if (!Directory.Exists(s_ThumbnailRoot))
                Directory.CreateDirectory(s_ThumbnailRoot);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// bForce is ignored. The list always holds one Albums node, whose own refresh runs on a
        /// pool thread, so this returns before any album is known.
        /// </summary>
        public override void RefreshChildContainers(bool bForce)
        {
            lst_ChildContainers.Clear();

            PicasaPhotoAlbumFolder albums = new PicasaPhotoAlbumFolder(this);
            lst_ChildContainers.Add(albums);
            albums.RefreshChildContainers(true);
        }

        /// <summary>
        /// Blocks until the service answers. A refused login is logged and leaves the connector
        /// disconnected.
        /// </summary>
        public void Connect(string user, string pwd)
        {
            // Escaping keeps an "&" or "=" in the name or password from splitting the form: "a&b"
            // is sent as "a%26b".
            string postData = "accountType=GOOGLE&Email=" + Uri.EscapeDataString(user)
                + "&Passwd=" + Uri.EscapeDataString(pwd)
                + "&service=lh2&source=WelnoTix-Amazifier";
            byte[] bytes = Encoding.UTF8.GetBytes(postData);

            try
            {
                // A refused login makes GetResponse throw a WebException, which lands in the catch
                // below.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://www.google.com/accounts/ClientLogin");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = bytes.Length;

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                WebResponse response = request.GetResponse();
                string result;
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
                response.Close();

                // The reply holds SID=, LSID= and Auth= lines; only Auth is used.
                foreach (string line in result.Split('\n'))
                {
                    // Trim removes a trailing "\r" when the reply uses CRLF. If several Auth lines
                    // come back, the last one wins.
                    if (line.StartsWith("Auth="))
                        s_AccessToken = line.Substring(5).Trim();
                }

                // User name and Connected are set only when a token came back; otherwise both keep
                // their earlier values.
                if (!string.IsNullOrEmpty(s_AccessToken))
                {
                    s_UserName = user;
                    b_Connected = true;
                }
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// The user name is kept, so UserName still returns the last account after this.
        /// </summary>
        public override void Disconnect()
        {
            s_AccessToken = null;
            b_Connected = false;
            lst_ChildContainers.Clear();
            lst_Children.Clear();
        }
        #endregion
    }
}
