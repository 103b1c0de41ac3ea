/*
 * Collects a sender, recipients and subject, renders the on-screen postcard to a JPEG, and uploads
 * it with a previously supplied photo to a web endpoint on a thread-pool thread while reporting
 * progress. InitAttachments fills m_ImageData, which SendMail packs into the request body, so it
 * has to run before a send. BtnSend_Click validates the input, stores the fields, encodes the
 * postcard, hides the control, shows the host's progress panel and queues TrySendMail. SendMail
 * writes the body in chunks and updates DownloadAmount, whose PropertyChanged notifications feed
 * the progress display; the panel is then hidden through the dispatcher. The text boxes clear
 * their placeholder text on focus and restore it when left empty.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using WelnoTix.UIControls;
using WelnoTix.Imaging;
using WelnoTix.Base;
using WelnoTix.Printing;

using System.Threading;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Security;
using System.IO.Compression;

namespace Amazifier
{
	public partial class EmailControl : UserControl, IActivityReporter, INotifyPropertyChanged
	{
		/// <summary>
		/// Set on the UI thread in BtnSend_Click and read by SendMail on the pool thread.
		/// </summary>
		private string s_To = "";
		private string s_From = "";
		private string s_Subject = "";

		/// <summary>
		/// JPEG of the 720x400 postcard render, produced by BtnSend_Click just before the upload is
		/// queued.
		/// </summary>
		private byte[] m_RenderedPostCard;
		
		/// <summary>
		/// JPEG of the photo, produced by InitAttachments.
		/// </summary>
		private byte[] m_ImageData;
	
		public EmailControl()
		{
			this.InitializeComponent();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Only hides the control; the typed fields keep their text.
			this.Visibility = Visibility.Collapsed;
		}

		private void BtnSend_Click(object sender, RoutedEventArgs e)
		{
			IAmazifierHost host = UIUtils.GetHost(this) as IAmazifierHost;

			// Placeholder text passes this check, but neither placeholder contains '@', so
			// IsValidEmailAddress rejects it below.
			if (String.IsNullOrEmpty(tbFrom.Text) || String.IsNullOrEmpty(tbTo.Text))
			{
				host.ShowMessage("Sender and Receipient cannot be empty.",
                                    "Email addresses of the receipient and sender cannot be empty.",
                                    "Ok", null, null);
				return;
			}
			else
			{
				s_From = tbFrom.Text;
				s_Subject = tbSubject.Text;
				if (!IsValidEmailAddress(s_From))
				{
					host.ShowMessage("Invalid email address.",
										"The Sender email addresses you have entered seems to be in an incorrect format. Please check and try again.",
										"Ok", null, null);
					return;
				}

				s_To = "";
				string s_Temp = tbTo.Text;
				
				string [] ss_Recepients = s_Temp.Split(new char[] {'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string r in ss_Recepients)
				{
					if (!IsValidEmailAddress(r))
					{
						host.ShowMessage("Invalid email address.",
										"A receipient email address you have entered seems to be in an incorrect format. Please check and try again.",
										"Ok", null, null);
						return;
					}
					s_To += r + "|";
				}

				// Renders the PostCard element into a fixed 720x400 bitmap at 96 DPI, so anything
				// outside that area is cut.
				RenderTargetBitmap rtb = new RenderTargetBitmap(720, 400, 96, 96, PixelFormats.Default );
				rtb.Render(PostCard);

				string s_TempFilePath = WelnoTix.Base.WelnoTixConfig.Instance.WorkingFolder + DateTime.Now.Ticks;

				using (MemoryStream ms = new MemoryStream())
				{
					try
					{
						JpegBitmapEncoder encoder = new JpegBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(rtb));
						encoder.Save(ms);
						byte[] bb = ms.ToArray();
						m_RenderedPostCard = new byte[bb.Length];
						Buffer.BlockCopy(bb, 0, m_RenderedPostCard, 0, bb.Length);
					}
					finally
					{
						ms.Dispose();
					}
				}

				// Hiding the form and showing progress happens on the UI thread before the work is
				// queued.
				Visibility = Visibility.Collapsed;

				host.ShowActivityProgress(this);

				// TrySendMail runs on a pool thread, so it reaches the UI only through
				// Dispatcher.Invoke.
				ThreadPool.QueueUserWorkItem(TrySendMail);
			}
		}

		// A failed upload on the pool thread is logged and the progress panel closed, instead of
		// ending the process.
		private void TrySendMail(object state)
		{
			try
			{
				SendMail(state);
			}
			catch (Exception x)
			{
				WelnoTixConfig.Instance.LogError(x);
				// Invoke blocks the pool thread until the UI thread has hidden the progress panel.
				Dispatcher.Invoke(new Action<IActivityReporter>(InvokePhotoActionComplete), this);
			}
		}

		private void SendMail(object state)
		{
			string s_URL = @"http://mail.example/appscripts/sendemail.aspx";

            HttpWebRequest req = HttpWebRequest.Create(s_URL) as HttpWebRequest;
            req.Method = "POST";
            req.ContentLength = 0;

			// Addresses and subject travel as HTTP headers, with recipients in the '|'-joined
			// form.
			req.Headers.Add("RECEIPIENT", s_To);
			req.Headers.Add("SENDER", s_From);
			req.Headers.Add("SUBJECT", s_Subject);

			int i_RenderLength = m_ImageData.Length;
			int i_PostCardLength = m_RenderedPostCard.Length;
			int i_ByteLength = i_RenderLength + i_PostCardLength + 8; //8 bytes indicate the length of the two contained byte arrays
			byte[] bb = new byte[i_ByteLength];

			req.ContentLength = i_ByteLength;

			int i = 0;

			// Body layout: 4-byte postcard length, postcard bytes, 4-byte photo length, photo
			// bytes, in BitConverter's machine byte order. With a 30000-byte postcard and
			// 50000-byte photo the total is 80008, the photo length sits at offset 30004 and the
			// photo data starts at 30008.
			Buffer.BlockCopy(BitConverter.GetBytes(i_PostCardLength), 0, bb, i, 4);
			i += 4; //current offset
			Buffer.BlockCopy(m_RenderedPostCard, 0, bb, i, i_PostCardLength);
			i += i_PostCardLength;

			Buffer.BlockCopy(BitConverter.GetBytes(i_RenderLength), 0, bb, i, 4);
			i += 4; //current offset
			Buffer.BlockCopy(m_ImageData, 0, bb, i, i_RenderLength);
			i += i_RenderLength;

			// Progress fields are reset before the stream opens; their setters raise
			// PropertyChanged on this pool thread.
			DownloadStartTime = DateTime.UtcNow;
			DownloadSize = (int)req.ContentLength;
			DownloadAmount = 0;

			using (Stream outStream = req.GetRequestStream())
			{
				int j = 0;
				int i_Step = 0;

				// Writes at most 1024 bytes per pass so DownloadAmount advances; 80008 bytes take
				// 78 full chunks and a final 136-byte write.
				while (j < i_ByteLength)
				{
					i_Step = i_ByteLength - j;
					int i_Write = (i_Step > 1024) ? 1024 : i_Step;

					outStream.Write(bb, j, i_Write);

					j += i_Write;
					DownloadAmount = j;
				}
			}

			// GetResponse waits for the server reply; a WebException raised here reaches
			// TrySendMail's handler.
			using (WebResponse resp = req.GetResponse())
			{
				string s_message_id = resp.Headers["ERR_CODE"];
			}

			Dispatcher.Invoke(new Action<IActivityReporter>(InvokePhotoActionComplete), this);
		}

		private void InvokePhotoActionComplete(IActivityReporter sender)
		{
			// When the host lookup returns null, hiding the progress panel is skipped.
			IWelnoTixHost host = UIUtils.GetHost(this);
			if (host != null)
			{
				host.HideActivityProgress();
			}
		}

		internal void InitAttachments(BitmapSource bs)
		{
			// Caption is the current date as day, abbreviated month and four-digit year.
			Text1.Text = DateTime.Now.ToString("d MMM yyyy") + " - Amazifier PhotoCards";
			
			// Buffer size and stride assume 4 bytes per pixel; the pixels are copied into a new
			// BitmapSource that becomes the scaling source.
			int i_ByteSize = bs.PixelHeight * bs.PixelWidth * 4;
			int i_Stride = bs.PixelWidth * 4;

			int i_Height = bs.PixelHeight;
			int i_Width = bs.PixelWidth;

			double d_Ratio = 0;

			JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();

			if (bs.PixelWidth > 720)
			{
				byte[] buffer = new byte[i_ByteSize];
				bs.CopyPixels(buffer, i_Stride, 0);
				BitmapSource bs1 = BitmapSource.Create(bs.PixelWidth, bs.PixelHeight,
														bs.DpiX, bs.DpiY, bs.Format, bs.Palette, buffer, i_Stride);

				// Scales proportionally to 720 wide, e.g. 1440x960 gives a ratio of 0.5 and
				// 720x480.
				d_Ratio = 720.0/bs.PixelWidth;
				i_Height = (int)(d_Ratio * i_Height);
				i_Width = 720;

				TransformedBitmap tb = new TransformedBitmap();

				tb.BeginInit();
				tb.Source = bs1;

				ScaleTransform st = new ScaleTransform(d_Ratio, d_Ratio);

				tb.Transform = st;

				tb.EndInit();

				jpegEncoder.Frames.Add(BitmapFrame.Create(tb));
			}
			else
			{
				// Images 720 pixels wide or narrower are encoded at their own size.
				jpegEncoder.Frames.Add(BitmapFrame.Create(bs));
			}
			using (MemoryStream ms = new MemoryStream())
			{
				try
				{
					jpegEncoder.Save(ms);
					byte[] bb = ms.ToArray();
					m_ImageData = new byte[bb.Length];
					Buffer.BlockCopy(bb, 0, m_ImageData, 0, bb.Length);
				}
				finally
				{
					ms.Dispose();
				}
			}
		}

		private void tbSubject_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// Clears the placeholder only when it is still the exact text; the matching
			// LostKeyboardFocus handler restores it when the box is left empty.
			if (tbSubject.Text == "Enter the subject of your email")
			{
				tbSubject.Text = "";
			}
		}

		private void tbFrom_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (tbFrom.Text == "Enter your email address here")
			{
				tbFrom.Text = "";
			}
		}

		private void tbTo_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (tbTo.Text == "Enter recipient email addresses here. One per line..")
			{
				tbTo.Text = "";
			}
		}

		private void rtbMsg_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
		}

		private void rtbMsg_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
		}

		private void tbSubject_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// An emptied box gets its placeholder back, which must match the string tested on
			// focus.
			if (tbSubject.Text == "")
			{
				tbSubject.Text = "Enter the subject of your email";
			}
		}

		private void tbTo_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (tbTo.Text == "")
			{
				tbTo.Text = "Enter recipient email addresses here. One per line..";
			}
		}

		private void tbFrom_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if (tbFrom.Text == "")
			{
				tbFrom.Text = "Enter your email address here";
			}
		}
		private bool IsValidEmailAddress(string email)
		{

			int i_Pos = email.IndexOf('@');

			if (i_Pos > 0 && i_Pos == email.LastIndexOf('@') && email.Substring(i_Pos).Contains("."))
			{
				return true;
			}
			
			return false;
		}


		#region IActivityReporter Members

		/// <summary>
		/// Despite the names, these count bytes written to the upload request.
		/// </summary>
		protected int i_TotalDownloadSize = 0;
		protected int i_AmountDownloaded = 0;

		protected DateTime dt_DownloadStartTime = DateTime.MinValue;

		public virtual DateTime DownloadStartTime
		{
			get { return dt_DownloadStartTime; }
			set { dt_DownloadStartTime = value; }
		}

		public virtual int DownloadSize
		{
			get { return i_TotalDownloadSize; }
			set 
			{
				i_TotalDownloadSize = value;
				// TotalActionSize is derived from this value, so its change is raised too.
				OnPropertyChanged("DownloadSize");
				OnPropertyChanged("TotalActionSize");
			}
		}

		public virtual int DownloadAmount
		{
			get { return i_AmountDownloaded; }
			set
			{
				i_AmountDownloaded = value;
				// Every chunk written raises all derived progress properties.
				OnPropertyChanged("DownloadAmount");
				OnPropertyChanged("ActionCompletedSize");
				OnPropertyChanged("PercentComplete");
				OnPropertyChanged("EstTimeToComplete");
				OnPropertyChanged("ProgressRate");
			}
		}

		public virtual string ObjectName { get { return "Email Sender"; } }

		public virtual string ObjectType { get { return "UserControl"; } }

		public virtual string ObjectDomain { get { return ""; } }

		public virtual string SizeUnits { get { return "KB"; } }

		protected string s_ActionVerb = "Sending Email";
		public virtual string ActionVerb { get { return s_ActionVerb; } }

		public virtual string TotalActionSize
		{
			get
			{
				if (i_TotalDownloadSize > 0)
				{
					// The integer division by 1024 happens before the cast, so sizes floor to
					// whole KB: 80008 bytes shows as "78KB".
					return ((double)(i_TotalDownloadSize / 1024)).ToString("N0") + "KB";
				}
				return "0KB";
			}
		}

		public virtual string ActionCompletedSize
		{
			get
			{
				if (i_AmountDownloaded > 0)
				{
					return ((double)(i_AmountDownloaded / 1024)).ToString("N0") + "KB";
				}
				return "0KB";
			}
		}

		public virtual double PercentComplete
		{
			get
			{
				if (i_AmountDownloaded > 0)
				{
					// Returns a fraction from 0 to 1, not a percentage: 40004 of 80008 gives 0.5.
					return (double)i_AmountDownloaded / (double)i_TotalDownloadSize;
				}
				return 0;
			}
		}

		private double d_Rate = 0;

		public virtual string ProgressRate
		{
			get
			{
				if (i_AmountDownloaded > 0)
				{
					TimeSpan ts = DateTime.UtcNow - dt_DownloadStartTime;
					// Whole KB over elapsed seconds; the result is cached in d_Rate for
					// EstTimeToComplete, which gives "Calculating.." until this getter has run
					// once.
					d_Rate = (i_AmountDownloaded / 1024) / ts.TotalSeconds;
					return d_Rate.ToString("N1") + "KBps";
				}
				return "0KBps";
			}
		}

		public virtual string EstTimeToComplete
		{
			get
			{
				if (i_AmountDownloaded > 0 && d_Rate > 0)
				{
					double d_RemainingSize = ((double)(i_TotalDownloadSize - i_AmountDownloaded)) / 1024;
					double d_EstTimeInSec = d_RemainingSize / d_Rate;
					TimeSpan ts = TimeSpan.FromSeconds(d_EstTimeInSec);

					// Shows only the Minutes and Seconds parts, e.g. 95 seconds gives "1min
					// 35sec".
					return ts.Minutes.ToString() + "min " + ts.Seconds.ToString() + "sec";
				}
				return "Calculating..";
			}
		}

		public event System.Action<IActivityReporter> ActionComplete;

		public virtual void SetActionComplete()
		{
			// Raises ActionComplete under a lock on this; after CancelAction clears the
			// subscribers this does nothing.
			lock (this)
			{
				if (ActionComplete != null)
				{
					ActionComplete(this);
				}
			}
		}

		public virtual void CancelAction()
		{
			ActionComplete = null;
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChangedEventArgs args = new PropertyChangedEventArgs(propName);
				try
				{
					// Handler exceptions are swallowed, so a failing listener cannot stop the
					// upload loop that raises these events.
					PropertyChanged(this, args);
				}
				catch
				{
				}
			}
		}

		#endregion
	}
}
