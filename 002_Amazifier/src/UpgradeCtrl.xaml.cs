/*
 * Shows a modal upgrade panel inside the host window and blocks the caller of Show in a nested
 * dispatcher loop. The loop ends when a button, an IsPremium change or a confirmed payment sets
 * the exit flag. Show picks the options or the purchase panel, then ProcessMessagePanelEvents
 * pushes a DispatcherFrame and queues a Background callback that keeps rescheduling itself until
 * it sees the flag. GotoPay checks the form, opens the payment page in the browser and starts a
 * one-second timer that polls the payment-status service. Show returns true only when a handler
 * has set the result to true.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Threading;
using System.Security;
using System.Security.Permissions;
using WelnoTix.Base;
using WelnoTix.UIControls;
using System.Web;
using Microsoft.Win32;						// for Registry

namespace Amazifier
{
	public partial class UpgradeCtrl : UserControl
	{
		IAmazifierHost m_Host;

		/// <summary>
		/// Exit request shared by every button handler, the timer and the config listener.
		/// ExitDispatcherFrameIfButtonClicked polls it, and OnTimerTick stops polling when it is
		/// set.
		/// </summary>
		bool						b_ExitMessagePanelDispatcherFrame = false;
		/// <summary>
		/// Non-null only while a frame is pushed, so it guards against nesting a second dialog
		/// loop.
		/// </summary>
		DispatcherFrame				m_MessagePanelProcessingDispatcherFrame;
		/// <summary>
		/// Null means no choice was recorded. Show turns null into false.
		/// </summary>
		bool?						b_MessagePanelDialogResult = false;

		/// <summary>
		/// Email captured when the payment page is opened. CheckPaymentStatus reports false while
		/// it is empty.
		/// </summary>
		string						s_Email = "";

		DispatcherTimer				m_Timer = null;
		/// <summary>
		/// Start of the payment wait, used to compute elapsed seconds on each tick.
		/// </summary>
		DateTime					dt_Start = DateTime.MinValue;

		// Setup Event Handlers
		public UpgradeCtrl()
		{
			// Required to initialize variables
			InitializeComponent();

			// Lets an IsPremium change made anywhere in the app end an open dialog with a true
			// result.
			WelnoTixConfig
				.Instance
				.PropertyChanged
					+= WelnoTixConfigPropertyChanged;
		}

		/// <summary>
		/// Returns false at once if a dialog loop is already running. Otherwise it blocks here
		/// until the exit flag is set, then hides the control.
		/// </summary>
		public bool Show(bool gotoPurchase)
		{
			if (m_MessagePanelProcessingDispatcherFrame != null)
			{
				// shouldn't be trying to show it in this method
				return false;
			}

			// Resets the shared state so a result or exit request from an earlier showing does not
			// end this one.
			b_MessagePanelDialogResult = null;
			b_ExitMessagePanelDispatcherFrame = false;

			// Show the panel
			Visibility = Visibility.Visible;

			if (gotoPurchase)
			{
				ShowPurchasePanel();
			}
			else
			{
				ShowOptionsPanel();
			}

			// Start looping waiting on either Yes or No to exit
			ProcessMessagePanelEvents();

			// Now just hide the panel
			Visibility = Visibility.Collapsed;

			// any special checks
			return b_MessagePanelDialogResult.HasValue ? b_MessagePanelDialogResult.Value : false;
		}

		/// <summary>
		/// Yes, No and Cancel only request exit and leave the result null, so Show returns false
		/// unless another handler set it.
		/// </summary>
		void btnMsgBoxYes_Click(object sender, RoutedEventArgs e)
		{
			// Exit the nested loop
			b_ExitMessagePanelDispatcherFrame = true;
		}
		void btnMsgBoxNo_Click(object sender, RoutedEventArgs e)
		{
			// Exit the nested loop
			b_ExitMessagePanelDispatcherFrame = true;
		}
		void btnMsgBoxCancel_Click(object sender, RoutedEventArgs e)
		{
			// Exit the nested loop
			b_ExitMessagePanelDispatcherFrame = true;
		}


		[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode =true)]
		public void ProcessMessagePanelEvents()
		{
			// A second pushed frame would leave the field pointing at the inner frame, so nesting
			// is refused outright.
			if (m_MessagePanelProcessingDispatcherFrame != null)
			{
				// Something is VERY wrong - designer error
				throw new ApplicationException("Attempting to create further dispatcher frame while still waiting on frame to exit");
			}

			// Create the dispatcher frame
			m_MessagePanelProcessingDispatcherFrame = new DispatcherFrame();

			// Setup a timer loop to exit the nested Dispatcher when the button is clicked
			Dispatcher
				.CurrentDispatcher
					.BeginInvoke(	// Note we are using BeingInvoke here, not Invoke
								DispatcherPriority.Background,
								new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked),
								null);

			// Start the nested Dispatcher loop to get click or keypress events
			Dispatcher.PushFrame(m_MessagePanelProcessingDispatcherFrame);

			// NULL the object so we can be called again to handle further events
			m_MessagePanelProcessingDispatcherFrame = null;
		}

		#region Message Panel handlers

		/// <summary>
		/// Runs at Background priority, so it executes only after queued input and rendering work.
		/// Each run either ends the frame or queues itself again, which keeps clicks and timer
		/// ticks flowing between checks. Returns null because DispatcherOperationCallback requires
		/// an object result.
		/// </summary>
		public object ExitDispatcherFrameIfButtonClicked(object f)
		{
			if (b_ExitMessagePanelDispatcherFrame == true)
			{
				// Setting to false to end this nest
				m_MessagePanelProcessingDispatcherFrame.Continue = false;
			}
			else
			{
				// Setup a recursive timing loop
				Dispatcher
					.CurrentDispatcher
						.BeginInvoke(	// Note we are using BeingInvoke here, not Invoke
									DispatcherPriority.Background,
									new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked),
									null);
			}

			return null;
		}


		#endregion

		private void OptionPurchase_Click(object sender, RoutedEventArgs e)
		{
			ShowPurchasePanel();
		}

		private void OptionInvite_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("http://www.photomagic.example/invite.htm");
			}
			catch
			{
			}
		}

		private void OptionFree_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				WelnoTixConfig.Instance.IncrementFeatureUsageCount("0.1.0.1");
			}
			catch { }

			// Sets an explicit false before exiting, unlike the plain close buttons, which leave
			// the result null.
			b_MessagePanelDialogResult = false;
			b_ExitMessagePanelDispatcherFrame = true;
		}

		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			b_ExitMessagePanelDispatcherFrame = true;
		}

		private void GotoPay_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				WelnoTixConfig.Instance.IncrementFeatureUsageCount("0.1.0.3");
			}
			catch { }

			// Looks up the host from the enclosing Window on each click. It may be null, so each
			// message below is guarded.
			m_Host = UIUtils.FindParentOfType<Window>(this) as IAmazifierHost;

			if (string.IsNullOrEmpty(Email.Text))
			{
				if (m_Host != null)
				{
					m_Host.ShowMessage("You need to enter your email address", "Please enter your email address - it will be your Premium Username and will be used to contact you when you request support.", "Ok", null, null);
				}

				return;
			}

			if (Email.Text != Email_Confirm.Text)
			{
				if (m_Host != null)
				{
					m_Host.ShowMessage("Confirm email address", "The email addresses do not match. Please enter your email address correctly in both the boxes.", "Ok", null, null);
				}

				return;
			}

			// Only an explicit false blocks here. An indeterminate (null) checkbox passes.
			if (TOSAgreeCheckbox.IsChecked == false)
			{
				if (m_Host != null)
				{
					m_Host.ShowMessage("", "Please review our Terms of Service and check the checkbox to agree and continue.", "Ok", null, null);
				}

				return;
			}

			string		s_GotoPay;

			s_GotoPay = "https://www.photomagic.example/buysubscription.aspx"
							+ "?usr=" + HttpUtility.UrlEncode(Email.Text);

			// Either monthly or yearly
			if (rbbMonthly.IsChecked == true)
			{
				// If neither monthly nor annual is checked, no prd parameter is appended.
				s_GotoPay += "&prd=100";
			}
			else if (rbbAnnual.IsChecked == true)
			{
				s_GotoPay += "&prd=102";
			}

			string s_InstallationSource = WelnoTixConfig.Instance.InstallationSource;

			if (!string.IsNullOrEmpty(s_InstallationSource))
			{
				// The installation source is appended as-is, without encoding.
				s_GotoPay += "&cid=" + s_InstallationSource;
			}

			try
			{
				System.Diagnostics.Process.Start(s_GotoPay);
			}
			catch
			{
			}

			// start timer
			s_Email = Email.Text;
			// The timer is created once and reused on later purchases.
			if (m_Timer == null)
			{
				m_Timer = new DispatcherTimer();
			}

			dt_Start = DateTime.Now;

			m_Timer.Interval = new TimeSpan(0,0,1); // one seconds

			// Removing the handler before adding it keeps exactly one subscription, even after
			// repeated clicks.
			m_Timer.Tick -= OnTimerTick;
			m_Timer.Tick += OnTimerTick;
			m_Timer.Start();

			ShowCheckingStatusPanel();
		}

		// Called by Timer
		private void OnTimerTick(object sender, EventArgs e)
		{
			if (b_ExitMessagePanelDispatcherFrame == true)
			{
				// user pressed Cancel - exit
				m_Timer.Stop();
			}

			// Whole elapsed seconds, truncated. For example, 70.9 s gives 70.
			int d = (int)(DateTime.Now - dt_Start).TotalSeconds;

			if (d > 15*60)	// 15 minutes
			{
				// Done Waiting
				m_Timer.Stop();
			}

			// Polls only after the first minute and then on multiples of ten. d=70 triggers a
			// check, while 71 through 79 do not.
			if ((d > 60) && ((d % 10) == 0))
			{
				// check payment status
				if (CheckPaymentStatus() == true)
				{
					m_Timer.Stop();

					// premium user - show message, thank you, close everything
					PaymentStatusCheckPanel.Visibility = Visibility.Collapsed;

					m_Host.ShowMessage("Thank you for your payment.", "We have received your payment - Thank you! Your Premium status has been activated and you can start using all the Premium content and features right away!", "Ok", null, null);

					// Ends the dialog loop, so Show returns true.
					b_ExitMessagePanelDispatcherFrame = true;

					// set dialog return value
					b_MessagePanelDialogResult = true;
				}
			}
		}

		/// <summary>
		/// Lets the user drag the window by this border. If the parent is not a Window, the failed
		/// cast is swallowed.
		/// </summary>
		private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				((Window)this.Parent).DragMove();
			}
			catch { }
		}

		private void ShowOptionsPanel()
		{
			OptionsPanel.Visibility = Visibility.Visible;
			PurchasePanel.Visibility = Visibility.Collapsed;
			PaymentStatusCheckPanel.Visibility = Visibility.Collapsed;
		}

		private void WelnoTixConfigPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Any change notification for IsPremium ends the dialog with true, whatever the new
			// value is.
			if (e.PropertyName == "IsPremium")
			{
				// premium user - show message, thank you
				b_ExitMessagePanelDispatcherFrame = true;
				b_MessagePanelDialogResult = true;
			}
		}

		private void ShowPurchasePanel()
		{
			try
			{
				WelnoTixConfig.Instance.IncrementFeatureUsageCount("0.1.0.2");
			}
			catch { }

			// Reset controls
			s_Email = "";
			Email.Text = "";
			Email_Confirm.Text = "";
			TOSAgreeCheckbox.IsChecked = false;
			// Each time the purchase panel opens, the form is cleared and the lifetime plan is
			// preselected.
			rbbLifetime.IsChecked = true;

			OptionsPanel.Visibility = Visibility.Collapsed;
			PurchasePanel.Visibility = Visibility.Visible;
			PaymentStatusCheckPanel.Visibility = Visibility.Collapsed;
		}

		private void ShowCheckingStatusPanel()
		{
			OptionsPanel.Visibility = Visibility.Collapsed;
			PurchasePanel.Visibility = Visibility.Collapsed;
			PaymentStatusCheckPanel.Visibility = Visibility.Visible;
		}

		private void rectPrivPolLink_MouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start("http://www.photomagic.example/Legal.aspx");
			}
			catch
			{
			}
		}

		#region Premium User Verification

		/// <summary>
		/// Returns true only when the response carries an ERR_CODE header that parses to zero. In
		/// that case the session ID, days remaining and premium user are stored. A missing header
		/// returns false. Exceptions are logged and also give false.
		/// </summary>
		private bool CheckPaymentStatus()
		{
			try
			{
				HttpWebRequest r = (HttpWebRequest)WebRequest.Create("http://dyn.imagecloud.example/appscripts/CheckPaymentStatus.aspx");
				r.Method = "POST";
				r.ContentLength = 0;

				// Checked before any request is sent, so an empty email never reaches the server.
				if (string.IsNullOrEmpty(s_Email))
				{
					return false;
				}

				r.Headers.Add("USER_ID", s_Email);

				WebResponse	rp = r.GetResponse();
				string errCode = rp.Headers["ERR_CODE"];

				if (!string.IsNullOrEmpty(errCode))
				{
					ErrorCodes ec = (ErrorCodes)(byte)int.Parse(errCode);

					if (ec == 0)
					{
						// successfully completed
						WelnoTixConfig.Instance.PremiumSessionID = rp.Headers["SESSION_ID"];

						int iDaysRem = 0;
						// A missing or non-numeric DAYS_REM header leaves the value at 0.
						int.TryParse(rp.Headers["DAYS_REM"], out iDaysRem);

						WelnoTixConfig.Instance.PremiumDaysRemaining = iDaysRem;
						WelnoTixConfig.Instance.PremiumUser = rp.Headers["PREMIUM_USER"];

						return true;
					}
				}
			}
			catch(Exception e)
			{
				WelnoTixConfig.Instance.LogError(e);
			}

			return false;
		}

		#endregion
	}
}
