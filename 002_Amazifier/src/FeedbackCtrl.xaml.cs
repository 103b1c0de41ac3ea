/*
 * Feedback panel that posts the user's name, email, installation id and message text to a web
 * endpoint and then signals the host through FinishedFeedback. A send failure shows a message box
 * and keeps the typed text. Success or the close button raises the event, and the message box
 * swaps a placeholder in and out as focus changes.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WelnoTix.Base;

namespace Amazifier
{
    public partial class FeedbackCtrl : UserControl
    {
        public event EventHandler FinishedFeedback;

        public FeedbackCtrl()
        {
            InitializeComponent();
        }

        private void AboutBox_SendFeedbackBtn_Click(object sender, RoutedEventArgs e)
        {
            // Name, email and installation id travel as request headers; only the message text
            // goes in the POST body.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://dyn.photoworks.example/AppScripts/SendFeedback.aspx");
            request.Method = "POST";
            request.Headers.Add("NAME", AboutBox_FeedbackName.Text);
            request.Headers.Add("EMAIL", AboutBox_FeedbackEmail.Text);
            request.Headers.Add("INST_ID", WelnoTixConfig.Instance.InstallationGuid.ToString());
            try
            {
                // Disposing the writer closes the request stream, which must happen before
                // GetResponse sends the request.
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(AboutBox_FeedbackMsg.Text);
                }

                WebResponse response = request.GetResponse();
                response.Close();
            }
            catch (WebException ex)
            {
                MessageBox.Show("Unable to send feedback: " + ex.Message);
                // Returning here skips the event and the clearing below, so the user can retry
                // without retyping.
                return;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Unable to send feedback: " + ex.Message);
                return;
            }

            // Sender is this control and the event args are null, so handlers must not read them.
            if (FinishedFeedback != null)
                FinishedFeedback(this, null);

            AboutBox_FeedbackEmail.Text = "";
            // Clearing sets an empty message; the placeholder only returns when the box next loses
            // focus.
            AboutBox_FeedbackMsg.Text = "";
            AboutBox_FeedbackName.Text = "";
        }

        private void AboutBox_FeedbackMsg_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void AboutBox_FeedbackMsg_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Removes the placeholder only if it is still there, so text the user has typed is
            // kept.
            if (AboutBox_FeedbackMsg.Text == "Please type your comments here..")
                AboutBox_FeedbackMsg.Text = "";
        }

        private void AboutBox_FeedbackMsg_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (AboutBox_FeedbackMsg.Text == "")
                AboutBox_FeedbackMsg.Text = "Please type your comments here..";
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (FinishedFeedback != null)
                FinishedFeedback(this, null);
        }
    }
}
