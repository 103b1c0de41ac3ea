using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Net;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;						// for Registry
using WelnoTix.Base;
using WelnoTix.UIControls;
using WelnoTix.FileBrowser;					// Facebook login
using WelnoTix.Imaging;						// keeplogofilename

namespace Amazifier
{
	public partial class LoginCtrl : UserControl
	{
		/// <summary>
		/// Resolved from the visual tree on the first button click, not in the constructor. Login,
		/// RegisterFBUser and LinkFBUser all assume a click handler has already set it.
		/// </summary>
		IAmazifierHost m_Host;

		/// <summary>
		/// Set when the server answers FBUserNotFound. While it is true, the next Login click
		/// registers the Facebook user with the typed credentials instead of logging in. It is
		/// cleared after a successful register or any link attempt.
		/// </summary>
		bool b_LinkFB;

		// Constructor
		public LoginCtrl()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		#region Premium User Verification

		private void BtnLogin_Click(
			object			sender
			, RoutedEventArgs e
		)
		{
			if (m_Host == null)
			{
				m_Host = UIUtils.GetHost(this) as IAmazifierHost;
			}

			// The placeholder "Premium User Name" is non-empty, so it passes this check.
			if (string.IsNullOrEmpty(tbPwd.Password)
				|| string.IsNullOrEmpty(tbUsername.Text))
			{
				m_Host.ShowMessage("Username and Password Required", "Username and Password cannot be empty", null, null, "Ok");

				return;
			}

			if (b_LinkFB)
			{
				RegisterFBUser(m_Host.FileBrowser.FBUser);

				return;
			}

			Login(null);
		}

		private void BtnFBLogin_Click(object sender, RoutedEventArgs e)
		{
			if (m_Host == null)
			{
				m_Host = UIUtils.GetHost(this) as IAmazifierHost;
			}

			FileBrowserControl fb = m_Host.FileBrowser;

			// if not FB logged in, FB log in (which calls Login())
			string fbUser = fb.FBUser;

			// With no Facebook session, login completes asynchronously through OnLoggedIn, which
			// then calls Login with the Facebook ID.
			if (string.IsNullOrEmpty(fbUser))
			{
				// FB log in
				fb.FBUserLoggedIn += new UserLoginCompletedDelegate(OnLoggedIn);
				fb.LoginToFacebook(cbAutoLogin.IsChecked.Value);
			}
			else
			{
				// already FB logged in

				// if FB user has an account, log in
				Login(fbUser);
			}
		}

		private void btnForgotPwd_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("http://www.photomagic.example/resetpwd.aspx");
			}
			catch
			{
			}
		}

		private void tbUsername_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Pairs with LostKeyboardFocus: the placeholder is cleared on entry and restored when
			// the box is left empty.
			if (tbUsername.Text == "Premium User Name")
			{
				tbUsername.Text = "";
			}
		}

		private void tbUsername_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (tbUsername.Text == "")
			{
				tbUsername.Text = "Premium User Name";
			}
		}
		#endregion

		// Verify Log in
		// if(fb_id != null) then user is logged in with facebook
		// else a username/password is sent for login
		private void Login(string fbID)
		{
			try
			{
				// Look for this username and password
				string serverurl = "http://dyn.imagecloud.example/appscripts/login.aspx";

				// Only using the POST method and not actually submitting any form data, but a POST is needed so the ContentLength header value can be specified.
				HttpWebRequest r = (HttpWebRequest)WebRequest.Create(serverurl);
				// With ContentLength 0 the Facebook path sends an empty body. The password path
				// overwrites it with the hash length.
				r.Method = "POST";
				r.ContentLength = 0;

				if (string.IsNullOrEmpty(fbID))
				{
					r.Headers.Add("USER_ID", tbUsername.Text);

					// set encrypted password for password
					// This'll be compared to MD5(password) stored in DB
					byte[] bt = Encoding.ASCII.GetBytes(tbPwd.Password);
					byte[] bEnc = null;

					using (MD5 md5 = MD5.Create())
					{
						bEnc = md5.ComputeHash(bt);
					}

					// An MD5 digest is always 16 bytes, so the body is exactly 16 raw bytes.
					r.ContentLength = bEnc.Length;

					using (Stream reqStream = r.GetRequestStream())
					{
						reqStream.Write(bEnc, 0, bEnc.Length);
					}
				}
				else
				{
					// FB login, use to look up stored FB ID
					r.Headers.Add("FB_USER", fbID);
				}

				// GetResponse throws for non-success HTTP statuses; these land in the catch below
				// as a generic error.
				WebResponse rp = r.GetResponse();
				string errCode = rp.Headers["ERR_CODE"];

				// An absent or empty ERR_CODE header means success.
				if (string.IsNullOrEmpty(errCode))
				{
					// successfully completed
					WelnoTixConfig.Instance.PremiumSessionID = rp.Headers["SESSION_ID"];

					int iDaysRem = 0;
					// A missing or non-numeric DAYS_REM leaves 0.
					int.TryParse(rp.Headers["DAYS_REM"], out iDaysRem);

					WelnoTixConfig.Instance.PremiumDaysRemaining = iDaysRem;
					WelnoTixConfig.Instance.PremiumUser = rp.Headers["PREMIUM_USER"];
					WelnoTixConfig.Instance.PremiumFBUser = rp.Headers["FB_USER"];

					if (cbAutoLogin.IsChecked.Value)
					{
						// fbID is null for a username/password login.
						WelnoTixConfig.Instance.SetAutoLogin(tbUsername.Text, tbPwd.Password, fbID);
					}
					else
					{
						WelnoTixConfig.Instance.ClearAutoLogin();
					}

					// if user isn't custom login, but is Facebook creds, but Facebook is logged in
					// ask to connect
					if (string.IsNullOrEmpty(WelnoTixConfig.Instance.PremiumFBUser))
					{
						if (!string.IsNullOrEmpty(m_Host.FileBrowser.FBUser))
						{
							// ask user

							bool? b
								= m_Host.ShowMessage(	"Link your Facebook account",
														"Would you like to link your Facebook account so that you can log in to Amazifier using your Facebook login?",
														"Yes",
														"No.",
														null);

							if (b == true)
							{
								LinkFBUser(m_Host.FileBrowser.FBUser);
							}
						}
					}
				}
				else
				{
					// The code is parsed as int, then truncated to a byte before the enum cast,
					// e.g. "258" becomes 2. A non-numeric value throws FormatException and is
					// caught below.
					ErrorCodes ec = (ErrorCodes)(byte)int.Parse(errCode);

					// Switch the UI into link mode. The next Login click goes to RegisterFBUser
					// via b_LinkFB.
					if (ec == ErrorCodes.FBUserNotFound)
					{
						// this account is not created with a certain FB account
						BtnFBLogin.Visibility = Visibility.Collapsed;
						tbNoPremACForFB.Visibility = Visibility.Visible;

						// set flag
						b_LinkFB = true;
					}
					else
					{
						string message = "";

						switch (ec)
						{
							case ErrorCodes.PremiumUserNotFound:
								message = "Amazifier cannot find the Premium username you have entered. Please enter again and try.";
								break;
							case ErrorCodes.PremiumSubscriptionExpired:
								message = "Sorry, the Subscription for the username you entered has expired. You can renew your subscription at http://www.photomagic.example/getpremium.aspx.";
								break;
							case ErrorCodes.PasswordDoesNotMatch:
								message = "The password you entered does not match the password we have for you. Please enter again and try.";
								break;
							default:
								message = "An error occurred while logging you in. Please check your Internet connection and try again.";
								break;
						}

						m_Host.ShowMessage("Login Failed", message, null, null, "Ok");
					}
				}

				rp.Close();
			}
			catch(Exception x)
			{
				// Network, HTTP status and parse failures all end here with the same message.
				m_Host.ShowMessage("An error occurred", "There was an error logging in - please try again.", null, null, "Ok");
				WelnoTixConfig.Instance.LogError(x);
			}
		}

		/// <summary>
		/// No try/catch here: request, response and parse exceptions reach the caller.
		/// </summary>
		private void RegisterFBUser(string fbUser)
		{
			// Look for this username and password
			string serverurl = "http://dyn.imagecloud.example/appscripts/registerfbuser.aspx";

			HttpWebRequest r = (HttpWebRequest)WebRequest.Create(serverurl);
			r.Method = "POST";
			r.Headers.Add("FB_USER", fbUser);

			r.Headers.Add("USER_ID", tbUsername.Text);

			// set encrypted password for password
			// This'll be compared to MD5(password) stored in DB
			byte[] bt = Encoding.ASCII.GetBytes(tbPwd.Password);
			byte[] bEnc = null;

			using (MD5 md5 = MD5.Create())
			{
				bEnc = md5.ComputeHash(bt);
			}

			r.ContentLength = bEnc.Length;

			using (Stream reqStream = r.GetRequestStream())
			{
				reqStream.Write(bEnc, 0, bEnc.Length);
			}

			WebResponse rp = r.GetResponse();
			string errCode = rp.Headers["ERR_CODE"];

			if (string.IsNullOrEmpty(errCode))
			{
				// successfully completed
				WelnoTixConfig.Instance.PremiumSessionID = rp.Headers["SESSION_ID"];

				int iDaysRem = 0;
				int.TryParse(rp.Headers["DAYS_REM"], out iDaysRem);

				WelnoTixConfig.Instance.PremiumDaysRemaining = iDaysRem;
				WelnoTixConfig.Instance.PremiumUser = rp.Headers["PREMIUM_USER"];
				WelnoTixConfig.Instance.PremiumFBUser = rp.Headers["FB_USER"];

				// Cleared only on success, so a failed attempt registers again on the next click.
				b_LinkFB = false;
			}
			else
			{
				ErrorCodes ec = (ErrorCodes)(byte)int.Parse(errCode);

				string message = "";

				switch (ec)
				{
					case ErrorCodes.PremiumUserNotFound:
						message = "Amazifier cannot find the Premium username you have entered. Please enter again and try.";
						break;
					case ErrorCodes.PremiumSubscriptionExpired:
						message = "Sorry, the Subscription for the username you entered has expired. You can renew your subscription at http://www.photomagic.example/getpremium.aspx.";
						break;
					case ErrorCodes.PasswordDoesNotMatch:
						message = "The password you entered does not match the password we have for you. Please enter again and try.";
						break;
					default:
						message = "An error occurred. Please check your Internet connection and try again.";
						break;
				}

				m_Host.ShowMessage("Operation Failed", message, null, null, "Ok");
			}
		}

		// Log FB user to the Amaz account
		// This should be already have verified by the browser page when the user logged in
		private void LinkFBUser(string fbUser)
		{
			// Look for this username and password
			string serverurl = "http://dyn.imagecloud.example/appscripts/linkfbuser.aspx";

			HttpWebRequest r = (HttpWebRequest)WebRequest.Create(serverurl);
			r.Method = "POST";
			r.Headers.Add("FB_USER", m_Host.FileBrowser.FBUser);
			r.Headers.Add("USER_ID", WelnoTixConfig.Instance.PremiumUser);

			WebResponse rp = r.GetResponse();
			string errCode = rp.Headers["ERR_CODE"];

			if (string.IsNullOrEmpty(errCode))
			{
				// successfully completed
				WelnoTixConfig.Instance.PremiumUser = rp.Headers["PREMIUM_USER"];
				WelnoTixConfig.Instance.PremiumFBUser = rp.Headers["FB_USER"];
			}

			// Cleared whatever ERR_CODE says, so a failed link is not retried.
			b_LinkFB = false;
		}

		private void OnLoggedIn(string userID)
		{
			// Login reads the text boxes and shows dialogs, so it runs on the UI thread. Invoke
			// blocks the calling thread until Login returns.
			this.Dispatcher
				.Invoke(
					new Action<string>(Login),
					userID);
		}
	}
}
