/*
 * Connects the application to Flickr through the frob-based sign-in and acts as the root container
 * of the Flickr tree. Connect asks the REST service for a frob, opens a signed login page in a
 * caller-supplied WPF browser shown as a modal dialog, and when the browser reaches the auth page
 * it trades the frob for a token, user nsid and username. Every request, here and in the folder
 * classes, is signed by CalculateMD5Hash over the shared secret followed by parameter names and
 * values. The key, secret, token and UI dispatcher held here are read by the child containers,
 * which reach this object through Owner.
 */
using System;
using System.Linq;
using System.Text;
using WelnoTix.Base;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO;
using System.Xml;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.Security.Cryptography;
namespace WelnoTix.FlickrService
{
    /// <summary>
    /// Manages connection to Flickr photo sharing site.
    /// </summary>
    public class FlickrConnector : ServiceBase
    {
        #region Private Variables

        /// <summary>
        /// Key and secret go into every signed request; both can be replaced through ApiKey and
        /// Secret, and must be set before Connect builds its signatures.
        /// </summary>
        private string s_ApiKey = "YOUR_FLICKR_API_KEY";
        private string s_Secret = "YOUR_FLICKR_SHARED_SECRET";
        /// <summary>
        /// Frob from flickr.auth.getFrob; RequestToken needs it to obtain a token.
        /// </summary>
        private string s_Frob;
        /// <summary>
        /// Sent as auth_token by the child containers; null until RequestToken gets an ok reply,
        /// and null again after Disconnect.
        /// </summary>
        private string s_AccessToken;
        /// <summary>
        /// User nsid from the getToken reply; CurrentUser returns this rather than the username.
        /// </summary>
        private string s_UserID;
        private string s_UserName;
        /// <summary>
        /// Set from whether the token request returned a non-empty token; Disconnect resets it.
        /// </summary>
        private bool b_Connected;
        private string s_LocalCopyRoot="";
        private string s_ThumbnailRoot = "";
        /// <summary>
        /// Dispatcher given to the constructor; the folder classes run their list updates through
        /// it on the UI thread, and call them directly when it is null.
        /// </summary>
        Dispatcher m_Dispatcher;
        #endregion

        public event UserLoginCompletedDelegate UserLoggedIn;

        #region Properties

        public bool Connected
        {
            get
            {
                return b_Connected;
            }
        }

        public override string LocalCopyFullPath
        {
            get
            {
                return s_LocalCopyRoot;
            }
        }

        public override string ThumbnailFullPath
        {
            get
            {
                return s_ThumbnailRoot;
            }
        }

        internal Dispatcher UIDispatcher
        {
            get
            {
                return this.m_Dispatcher;
            }
        }

        public string CurrentUser
        {
            get
            {
                return s_UserID;
            }
        }

        #endregion
        #region Public Properties

        public string ApiKey
        {
            get
            {
                return s_ApiKey;
            }
            set
            {
                s_ApiKey = value;
            }
        }

        public string Frob
        {
            get
            {
                return s_Frob;
            }
            set
            {
                s_Frob = value;
            }
        }
        public string AccessToken
        {
            get
            {
                return s_AccessToken;
            }
            set
            {
                s_AccessToken = value;
            }
        }

        public string Secret
        {
            get
            {
                return s_Secret;
            }
            set
            {
                s_Secret = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Names the container, builds the cache and thumbnail paths under the configured working
        /// folder and creates any folder that is missing.
        /// </summary>
        public FlickrConnector(Dispatcher dispatcher)
        {
            s_Name = "flickr://";

            s_LocalCopyRoot = WelnoTixConfig.Instance.WorkingFolder + @"Cache\Flickr\";
            s_ThumbnailRoot = WelnoTixConfig.Instance.WorkingFolder + @"Cache\Flickr\Thumbnails\";
            m_Dispatcher = dispatcher;

            if (!Directory.Exists(s_LocalCopyRoot))
                Directory.CreateDirectory(s_LocalCopyRoot);

            if (!Directory.Exists(s_ThumbnailRoot))
                Directory.CreateDirectory(s_ThumbnailRoot);

            if (!String.IsNullOrEmpty(s_AccessToken))
            {
                b_Connected = true;
            }
        }
        #endregion

        #region Public methods
        public override IPhoto AddPhoto(string fullPath, string name)
        {
            return base.AddPhoto(fullPath, name);
        }

        public override IContainer AddContainer(string name)
        {
            return base.AddContainer(name);
        }

        /// <summary>
        /// Rebuilds the two fixed children, the contacts folder and the photo set folder, on every
        /// call; bForce is not consulted. The contacts folder's refresh only queues a worker item,
        /// so its own children fill in later.
        /// </summary>
        public override void RefreshChildContainers(bool bForce)
        {
            lst_ChildContainers.Clear();

            FlickrContactFolder contact = new FlickrContactFolder(this);
            lst_ChildContainers.Add(contact);
            contact.RefreshChildContainers(true);

            FlickrPhotoSetFolder album = new FlickrPhotoSetFolder(this);
            lst_ChildContainers.Add(album);
            album.RefreshChildContainers(true);
        }

        public override void RefreshChildren(bool bForce)
        {
            base.RefreshChildren(bForce);
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Returns the lowercase hex MD5 of the UTF-8 text, the form Flickr expects in api_sig.
        /// BitConverter gives "AB-0C" for bytes 0xAB, 0x0C; dropping the dashes and lowering gives
        /// "ab0c", so the 16 hash bytes become 32 characters.
        /// </summary>
        internal string CalculateMD5Hash(string sigStringPhotoSet)
        {
            byte[] signature = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(sigStringPhotoSet));
            return BitConverter.ToString(signature).Replace("-", String.Empty).ToLower(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
        #region API methods
        public void Connect(Window browserContainer, WebBrowser wb)
        {
            // frob signature
            string frobSig = s_Secret + "api_key" + s_ApiKey + "methodflickr.auth.getFrob";
            // The signed text is the secret followed by each parameter name and value with names
            // in alphabetical order (api_key, method); the URL has to carry the same values for
            // Flickr to accept the signature.
            string apiSIg = CalculateMD5Hash(frobSig);
            string frobUri = "https://api.flickr.com/services/rest/?method=flickr.auth.getFrob&api_key=" + s_ApiKey + "&api_sig=" + apiSIg;
            // RequestFrob yields null on any failure, and string concatenation then puts an empty
            // frob into the login signature and URL.
            s_Frob = RequestFrob(frobUri);
 
            // login uri
            string pPerms = "write";

            // The login signature covers api_key, frob and perms in that alphabetical order; write
            // permission is requested.
            string loginSig = s_Secret + "api_key" + s_ApiKey + "frob" + s_Frob + "perms" + pPerms;
            string apiSigLogin = CalculateMD5Hash(loginSig);
            string loginUri = "https://flickr.com/services/auth/?api_key="
                + s_ApiKey
                + "&perms="
                + pPerms
                + "&frob="
                + s_Frob
                + "&api_sig="
                + apiSigLogin;
            // Login blocks in ShowDialog, so Connect returns only once the login window has
            // closed.
            Login(loginUri, browserContainer, wb);
        }

        /// <summary>
        /// Drops the token and the cached children; a later Connect fetches a new frob and must go
        /// through the browser sign-in again.
        /// </summary>
        public override void Disconnect()
        {
            s_AccessToken = null;
            b_Connected = false;
            lst_ChildContainers.Clear();
            lst_Children.Clear();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Acquires frob from Flickr site.
        /// </summary>
        /// <param name="uriStr">Frob request URL.</param>
        /// <returns>frob</returns>
        private string RequestFrob(string uriStr)
        {
            try
            {
                // EscapeUriString percent-encodes characters not allowed in a URI while leaving
                // the query separators as they are.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(uriStr));
                request.Method = "GET";

                WebResponse httpResponse = request.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();

                XmlDocument frobDoc = new XmlDocument();
                frobDoc.Load(responseStream);
                // Takes the first frob element; a reply without one throws here and, like any
                // network or XML error, falls into the empty catch so the method returns null.
                string frob = frobDoc.GetElementsByTagName("frob")[0].InnerText;
                responseStream.Close();
                httpResponse.Close();

                return frob;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Launch browser window for Flickr account login page.
        /// </summary>
        /// <param name="uri">Login URL.</param>
        private void Login(string uri, Window browserContainer, WebBrowser wb)
        {
            // Kept so AuthLoginLoadCompleted can close the dialog once the token request has run.
            m_LoginWnd = browserContainer;

            // The handler is attached before navigating so the very first page load already
            // reaches it.
            wb.Navigated += new NavigatedEventHandler(AuthLoginLoadCompleted);
            wb.Navigate(new Uri(uri));
            m_LoginWnd.ShowDialog();
        }

        Window m_LoginWnd;

        /// <summary>
        /// Runs after each page load in the browser; only the auth page address, in either scheme,
        /// counts as the end of the user's sign-in. The token request runs here on the UI thread,
        /// and setting DialogResult closes the modal window so ShowDialog in Login returns.
        /// </summary>
        private void AuthLoginLoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Uri.AbsoluteUri == "https://www.flickr.com/services/auth/" || e.Uri.AbsoluteUri == "http://www.flickr.com/services/auth/")
            {
                b_Connected = !String.IsNullOrEmpty(RequestToken());

                if (m_LoginWnd != null)
                {
                    m_LoginWnd.DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Acquires token from Flickr site.
        /// </summary>
        private string RequestToken()
        {
            // A token already held is returned without a request; without a frob there is nothing
            // to exchange, so null comes back.
            if (!String.IsNullOrEmpty(s_AccessToken)) return s_AccessToken;
            if (String.IsNullOrEmpty(s_Frob)) return null;

            // Signed parameters are api_key, frob and method, again in alphabetical order.
            string sigStringToken = s_Secret+"api_key"+s_ApiKey +"frob"+s_Frob+"methodflickr.auth.getToken";
            string apiSignature = CalculateMD5Hash(sigStringToken);
            string strTokenRequest = "https://api.flickr.com/services/rest/?method=flickr.auth.getToken&api_key=" + s_ApiKey + "&frob=" + s_Frob + "&api_sig=" + apiSignature;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Uri.EscapeUriString(strTokenRequest));
                request.Method = "GET";

                WebResponse httpResponse = request.GetResponse();
                Stream responseStream = httpResponse.GetResponseStream();

                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(responseStream);
                XmlElement rspEl = xDoc.GetElementsByTagName("rsp")[0] as XmlElement;
                string stat = rspEl.GetAttribute("stat");
                // Only an ok reply stores token, nsid and username; otherwise the token field,
                // still null or empty, is returned and AuthLoginLoadCompleted records no
                // connection.
                if (stat == "ok")
                {
                    s_AccessToken = xDoc.GetElementsByTagName("token")[0].InnerText;
                    XmlElement userEl = xDoc.GetElementsByTagName("user")[0] as XmlElement;
                    s_UserID = userEl.GetAttribute("nsid");
                    s_UserName = userEl.GetAttribute("username");
                }
                responseStream.Close();
                httpResponse.Close();
                return s_AccessToken;
            }
            catch { }
            return null;
        }
        #endregion
    }
}
