/*
 * Shows the premium subscription end date and runs two request flows, one for a support query and
 * one for a password change. It works by switching which panel is visible, one flow at a time. The
 * end date is refreshed whenever the shared config raises PropertyChanged, including from non-UI
 * threads. The support query and the password change are each sent as a synchronous HTTP POST from
 * a click handler. Their results are read from response headers and shown in a follow-up panel.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;

using WelnoTix.Base;
using WelnoTix.UIControls;

namespace Amazifier
{
    public partial class PremiumCtrl : UserControl
    {
        /// <summary>
        /// Host used for message dialogs, resolved on the first click that needs it and reused
        /// after that.
        /// </summary>
        private IAmazifierHost m_Host;

        public PremiumCtrl()
        {
            InitializeComponent();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            WelnoTixConfig.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
            // Calling the handler directly with null arguments fills the end date once on load,
            // before any change event arrives.
            Instance_PropertyChanged(null, null);
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The auto-login sets the premium values from a pool thread.
            if (!Dispatcher.CheckAccess())
            {
                // Re-queues the same handler on the UI thread with the original arguments, because
                // only that thread may touch the text block.
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(Instance_PropertyChanged), sender, e);
                return;
            }
            int days = WelnoTixConfig.Instance.PremiumDaysRemaining;
            // Values above 10000 days are treated as a lifetime subscription. Zero or negative
            // values are shown as unknown. For example, 30 days from today is shown as the date 30
            // days ahead in "d MMM yyyy" form.
            if (days > 10000)
            {
                tbPremiumSubsEndDate.Text = "Lifetime";
                return;
            }

            if (days <= 0)
            {
                tbPremiumSubsEndDate.Text = "Unknown";
                return;
            }

            DateTime dt = DateTime.Now + TimeSpan.FromDays(days);
            tbPremiumSubsEndDate.Text = dt.ToString("d MMM yyyy");
        }

        private void btnSubmitSupport_Click(object sender, RoutedEventArgs e)
        {
            if (m_Host == null)
                m_Host = this.GetHost() as IAmazifierHost;

            // Both title and description are required before anything is sent.
            if (string.IsNullOrEmpty(tbIssueTitle.Text) || string.IsNullOrEmpty(tbIssueDesc.Text))
            {
                m_Host.ShowMessage("Title Required", "Please specify a title and a brief description of your issue.", null, null, "Ok");
                return;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://dyn.photoworks.example/AppScripts/SendPremiumQuery.aspx");
            request.Method = "POST";
            // The user and title travel as custom request headers, and the description is the raw
            // request body.
            request.Headers.Add("PREMIUM_USER", WelnoTixConfig.Instance.PremiumUser);
            request.Headers.Add("TITLE", tbIssueTitle.Text);
            WebResponse response;
            try
            {
                // Disposing the writer flushes the body and closes the request stream; GetResponse
                // depends on that having happened first.
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(tbIssueDesc.Text);
                }

                response = request.GetResponse();
            }
            catch (WebException ex)
            {
                m_Host.ShowMessage("Error", ex.Message, null, null, "Ok");
                return;
            }
            // An absent or empty ERR_CODE header is read as success here. The reference number
            // then comes from the TICKET_ID header and the confirmation panel replaces the form.
            string err = response.Headers["ERR_CODE"];

            if (string.IsNullOrEmpty(err) == true)
            {
                tbIssueRefNo.Text = response.Headers["TICKET_ID"];
                tbEmail.Text = WelnoTixConfig.Instance.PremiumUser;
                SupportPnl.Visibility = Visibility.Collapsed;
                PostSupportPnl.Visibility = Visibility.Visible;
                return;
            }

            // The header text is parsed as an int and narrowed to a byte before being read as an
            // ErrorCodes value.
            ErrorCodes code = (ErrorCodes)(byte)int.Parse(err);
            if (code == ErrorCodes.InvalidUsername)
            {
                return;
            }
        }

        /// <summary>
        /// This handler and the ones after it only swap panel visibility, always returning to
        /// PremiumPanel on cancel or continue.
        /// </summary>
        private void btnPremiumSupport_Click(object sender, RoutedEventArgs e)
        {
            PremiumPanel.Visibility = Visibility.Collapsed;
            SupportPnl.Visibility = Visibility.Visible;
        }

        private void btnCancelSupport_Click(object sender, RoutedEventArgs e)
        {
            SupportPnl.Visibility = Visibility.Collapsed;
            PremiumPanel.Visibility = Visibility.Visible;
        }

        private void btnContinuePostIssue_Click(object sender, RoutedEventArgs e)
        {
            PostSupportPnl.Visibility = Visibility.Collapsed;
            PremiumPanel.Visibility = Visibility.Visible;
        }

        private void btnChangePremiumPwd_Click(object sender, RoutedEventArgs e)
        {
            PremiumPanel.Visibility = Visibility.Collapsed;
            ChgPwdPnl.Visibility = Visibility.Visible;
        }

        private void btnForgotPwd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to launch the browser is ignored.
                Process.Start("http://www.imagetoys.example/resetpwd.aspx");
            }
            catch
            {
            }
        }

        private void btnSubmitChgPwd_Click(object sender, RoutedEventArgs e)
        {
            if (m_Host == null)
                m_Host = this.GetHost() as IAmazifierHost;

            string url = "https://dyn.photoworks.example/appscripts/setpwd.aspx";

            // Checks run in order: both passwords present, then confirmation equal to the new
            // password. Each failure shows a message and sends nothing.
            if (string.IsNullOrEmpty(tbOldPwd.Password) || string.IsNullOrEmpty(tbNewPwd.Password))
            {
                m_Host.ShowMessage("Password Required", "Please type in the current password and the new password.", null, null, "Ok");
                return;
            }

            if (tbNewPwdConfirm.Password != tbNewPwd.Password)
            {
                m_Host.ShowMessage("Confirm Password", "Confirmation of new password does not match.", null, null, "Ok");
                return;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Headers.Add("USER_ID", WelnoTixConfig.Instance.PremiumUser);

            byte[] encryptedOldPwd = null;
            byte[] encryptedNewPwd = null;

            // Both passwords are hashed with MD5 over their ASCII bytes, so each hash is 16 bytes.
            using (MD5 md5Hash = MD5.Create())
            {
                encryptedOldPwd = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(tbOldPwd.Password));
                encryptedNewPwd = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(tbNewPwd.Password));
            }

            int oldLength = encryptedOldPwd.Length;
            int newLength = encryptedNewPwd.Length;

            // Body layout is a 4-byte old length, the old hash, a 4-byte new length, then the new
            // hash. The lengths are in the machine's byte order from BitConverter. With 16-byte
            // hashes the buffer is 40 bytes: length at 0, hash at 4–19, length at 20, hash at
            // 24–39.
            byte[] buf = new byte[oldLength + newLength + 8];
            Buffer.BlockCopy(BitConverter.GetBytes(oldLength), 0, buf, 0, 4);
            Buffer.BlockCopy(encryptedOldPwd, 0, buf, 4, oldLength);
            Buffer.BlockCopy(BitConverter.GetBytes(newLength), 0, buf, 4 + oldLength, 4);
            Buffer.BlockCopy(encryptedNewPwd, 0, buf, 8 + oldLength, newLength);

            // ContentLength is set before the stream is opened so the whole 40-byte body is
            // declared up front.
            request.ContentLength = buf.Length;
            WebResponse response;
            try
            {
                using (Stream writer = request.GetRequestStream())
                {
                    writer.Write(buf, 0, buf.Length);
                    writer.Close();
                }

                response = request.GetResponse();
            }
            catch (WebException ex)
            {
                m_Host.ShowMessage("Error", ex.Message, null, null, "Ok");
                return;
            }
            string err = response.Headers["ERR_CODE"];
            // Unlike the support flow, ERR_CODE is parsed directly and compared with Success.
            ErrorCodes code = (ErrorCodes)(byte)int.Parse(err);

            if (code != ErrorCodes.Success)
            {
                string msg = "";
                // Only two error codes get specific wording; every other non-success code shows a
                // generic error.
                if (code == ErrorCodes.InvalidUsername)
                    msg = "User Not Found.";
                else if (code == ErrorCodes.PasswordDoesNotMatch)
                    msg = "Invalid Password.";
                else
                    msg = "Error.";
                tbPwdChangeStatus.Text = msg;
            }
            else
                tbPwdChangeStatus.Text = "Success.";

            // The status panel is shown for both success and failure; the user goes back through
            // the Done button.
            ChgPwdPnl.Visibility = Visibility.Collapsed;
            PostChgPwdPnl.Visibility = Visibility.Visible;
        }

        private void btnCancelChgPwd_Click(object sender, RoutedEventArgs e)
        {
            ChgPwdPnl.Visibility = Visibility.Collapsed;
            PremiumPanel.Visibility = Visibility.Visible;
        }

        private void btnDoneChgPwd_Click(object sender, RoutedEventArgs e)
        {
            PostChgPwdPnl.Visibility = Visibility.Collapsed;
            PremiumPanel.Visibility = Visibility.Visible;
        }
    }
}
