/*
 * Shows a secure message inside Outlook, either as a tracked child window or an ordinary user
 * control. On load it starts a background pickup through ViewMessageManager while a loading pane
 * is shown, and at the same time it prepares WebView2. The IViewMessageUI members are how message
 * parts (header, recipient, body, attachments, permissions, status) reach the panes. A required
 * authentication, an error or an expired trial switches to an action pane whose buttons run stored
 * handlers. The body HTML is rendered once and cached. Inline CID images are saved to temp files
 * and served to the page from a virtual host through WebResourceRequested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.OutlookAddin.UI;
using PritaTo.Client.Common.Enums;
using System.ComponentModel;
using PritaTo.OutlookAddin.Properties;
using System.IO;
using PritaTo.Client.Common.UI;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.MessageContracts;
using System.ServiceModel;
using PritaTo.Client.Common.Faults;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;
using Message = PritaTo.Client.Common.DataContracts.Message;

namespace PritaTo.OutlookAddin
{
	public partial class ViewMessageControl : UserControl, IViewMessageUI
	{
		/// <summary>
		/// Parameterless callback bound to the action button or the alternate link;
		/// ShowRequiredAction stores one of each and the click handlers invoke them.
		/// </summary>
		private delegate void RequiredActionHandler();

		/// <summary>
		/// Pairs an attachment with the element id given to its img tag in the rendered body, so
		/// the loader thread can find that element by id and point its src at the served file.
		/// </summary>
		private class InlineAttachment
		{
			/// <summary>
			/// Built as "ptinline_" plus the list count at the moment of matching, so the third
			/// match gets "ptinline_2".
			/// </summary>
			public string ID { get; set; }
			public Attachment Attachment { get; set; }
		}

		/// <summary>
		/// Prepended to every document passed to NavigateToHtml, so the canvas is white with black
		/// text unless the body's own styles override it.
		/// </summary>
		const string DefaultCanvasStyle = "<style>html,body{background:#ffffff;color:#000000;}</style>";

		/// <summary>
		/// Raised by the notification link and the notification menu item; whether any handler is
		/// attached also decides if that menu item is shown.
		/// </summary>
		public event EventHandler ShowNotification;

		/// <summary>
		/// Raised at the end of every ShowPane call, after the new pane is recorded.
		/// </summary>
		public event EventHandler StateChanged;

		private IViewMessageCallbacks _callbacks;
		private CustomChildWindow _customChildWindow;
		private RequiredActionHandler _requiredActionHandler;
		private RequiredActionHandler _altActionHandler;
		/// <summary>
		/// Set by NewService, aborted in OnHandleDestroyed if a load is still running, and cleared
		/// when each load completes.
		/// </summary>
		private PritaToClientWrapper _pt;
		private Recipient _recipient;
		private MessagePermissions _permissions;
		private Message _message;
		private ViewMessagePane _currentPane;
		/// <summary>
		/// Shared-secret answer from the dialog, sent as a clear-text password on the next pickup
		/// and cleared in the worker's finally block whatever the outcome.
		/// </summary>
		private string _answer;
		/// <summary>
		/// Phone verification from the dialog; cleared only after a pickup returns without
		/// throwing, so after a failure it is still there to prefill the dialog.
		/// </summary>
		private PhoneAuth _phoneAuth;
		private PhoneVerificationMethod _phoneVerificationMethod;
		/// <summary>
		/// Filled by the first RenderBodyHtml call; later calls return it unchanged whatever
		/// arguments they get.
		/// </summary>
		private string _renderedHtml;
		private List<InlineAttachment> _inlineAttachments;
		private bool _bodyLoaded;
		/// <summary>
		/// True only while the context menu is being shown from a right-click inside the page;
		/// contextMenu_Opening reads it to decide on Copy.
		/// </summary>
		private bool _rightClickingInWebBrowserControl;
		private LicenseFault _licenseFault;
		private bool _webView2Initialized;
		/// <summary>
		/// Body HTML that arrived before WebView2 finished initializing; OnLoad navigates to it
		/// once the view is ready.
		/// </summary>
		private string _pendingHtml;
		private TempFileManager _tempFiles = new TempFileManager();
		/// <summary>
		/// Host name used in inline image URLs; requests to it are intercepted and answered from
		/// _inlineFiles instead of going to the network.
		/// </summary>
		private string _virtualHostName = "ptinline.local";
		private CoreWebView2Environment _webViewEnvironment;
		/// <summary>
		/// Maps a temp file name, which is the path segment of a virtual-host URL, to its full
		/// path. The loader thread writes it and the WebView2 request handler reads it, so every
		/// access locks on the dictionary. Keys compare without regard to case.
		/// </summary>
		private readonly Dictionary<string, string> _inlineFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Starts with only the loading panel visible, which matches _currentPane being Loading;
		/// the header, info bar and attachments stay hidden until ShowPane or ShowAttachments
		/// reveal them.
		/// </summary>
		public ViewMessageControl(IViewMessageCallbacks callbacks)
		{
			_callbacks = callbacks;
			_inlineAttachments = new List<InlineAttachment>();

			InitializeComponent();

			this.header.Visible = false;
			this.infoBar.Visible = false;
			this.attachments.Visible = false;

			this.pnlActionRequired.Visible = false;
			this.pnlWebBrowser.Visible = false;
			this.pnlLoading.Visible = true;

			_currentPane = ViewMessagePane.Loading;
			this.header.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		}

		/// <summary>
		/// Builds the control and then embeds it as a child of the given window before returning.
		/// </summary>
		public static ViewMessageControl CreateTracked(IntPtr hTrackedWnd, IntPtr hParent, bool border, IViewMessageCallbacks callbacks)
		{
			var control = new ViewMessageControl(callbacks);
			control.CreateTrackedInternal(hTrackedWnd, hParent, border);
			return control;
		}

		/// <summary>
		/// The setter passes the layout to the three child controls, then sets the body border
		/// padding from the theme and recolors; the getter reads the value back from the header.
		/// </summary>
		public bool ReadingPaneLayout
		{
			get
			{
				return this.header.ReadingPaneLayout;
			}
			set
			{
				this.header.ReadingPaneLayout = value;
				this.infoBar.ReadingPaneLayout = value;
				this.attachments.ReadingPaneLayout = value;

				// When the theme draws no border around the body, the web panel's padding is zero;
				// otherwise a 1-pixel padding lets its separator-colored background show as a
				// frame.
				if (!Theme.Current.GetFlag(ThemeFlag.BodyHasBorder, this.ThemeWindow))
					this.pnlWebBrowser.Padding = new Padding(0);
				else
					this.pnlWebBrowser.Padding = new Padding(1, 1, 1, 1);

				this.UpdateColors();
			}
		}

		public ViewMessagePane CurrentPane
		{
			get { return _currentPane; }
		}

		/// <summary>
		/// Runs as async void: BeginLoad starts the pickup before WebView2 is ready, so a body that
		/// arrives first is parked in _pendingHtml and navigated at the end. Any failure is only
		/// logged and _webView2Initialized stays false, so later bodies keep being cached and every
		/// script call is skipped.
		/// </summary>
		protected override async void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			this.UpdateColors();
			BeginLoad();

			try
			{
				var env = await WebView2Helper.GetEnvironmentAsync();
				await this.webBrowser.EnsureCoreWebView2Async(env);
				_webViewEnvironment = this.webBrowser.CoreWebView2.Environment;
				_webView2Initialized = true;

				// Turns off the built-in page context menu; the injected script posts right-clicks
				// back so the control's own menu is shown instead.
				this.webBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
				this.webBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false;
				this.webBrowser.CoreWebView2.Settings.IsStatusBarEnabled = false;

				this.webBrowser.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
				this.webBrowser.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
				this.webBrowser.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;

				// Limits WebResourceRequested to URLs on the virtual host, so ordinary requests
				// never reach the handler.
				this.webBrowser.CoreWebView2.AddWebResourceRequestedFilter(
					"https://" + _virtualHostName + "/*", CoreWebView2WebResourceContext.All);
				this.webBrowser.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

				if (_pendingHtml != null)
				{
					this.webBrowser.CoreWebView2.NavigateToString(_pendingHtml);
					_pendingHtml = null;
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.Log(ex);
			}
		}

		private void UpdateColors()
		{
			// Picks the reading-pane or inspector palette; the loading and action panels copy the
			// control's background so they blend in, while the web panel takes the separator color
			// that shows through its padding.
			var window = this.ReadingPaneLayout ? ThemeWindow.ReadingPane : ThemeWindow.Inspector;

			this.attachments.ForeColor = Theme.Current.GetColor(ThemeElement.Text, window);
			this.BackColor = Theme.Current.GetColor(ThemeElement.Background, window);
			this.pnlActionRequired.BackColor = this.BackColor;
			this.pnlLoading.BackColor = this.BackColor;
			this.pnlLoading.ForeColor = Theme.Current.GetColor(ThemeElement.Text, window);
			this.pnlWebBrowser.BackColor = Theme.Current.GetColor(ThemeElement.Separator, window);
		}

		/// <summary>
		/// Called from the worker thread; it re-posts itself with BeginInvoke, so the label changes
		/// asynchronously on the UI thread.
		/// </summary>
		private void SetLoadingStatus(string message)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new Action<string>(SetLoadingStatus), message);
				return;
			}

			this.lblLoadingMessage.Text = message;
		}

		/// <summary>
		/// Also serves as the Retry handler. A synchronous failure is logged only when it is
		/// flagged for display, but its message is always shown on the error pane.
		/// </summary>
		private void BeginLoad()
		{
			try
			{
				BeginViewMessage();
			}
			catch (Exception ex)
			{
				Boolean displayToUser;
				String message = ErrorHandling.GetUserErrorMessage(ex, out displayToUser);
				if (displayToUser)
					ErrorHandling.Log(ex);

				ShowRequiredAction("Error", message,
					"Retry", BeginLoad, "View Message In PritaTo", ShowMessageInBrowser, true);
			}
		}

		/// <summary>
		/// Returns at once while a load is running, so repeated Retry clicks never start a second
		/// pickup. Admin menu items and attachments are hidden first because ShowPermissions and
		/// ShowAttachments set them again for the new response.
		/// </summary>
		private void BeginViewMessage()
		{
			if (this.loadWorker.IsBusy)
				return;

			this.miProofOfDelivery.Visible = false;
			this.miRevoke.Visible = false;
			this.sepAdmin.Visible = false;
			this.attachments.Visible = false;

			EnvelopeMetadata envMetadata = null;
			try
			{
				// A metadata failure is logged and treated as no metadata, which falls back to the
				// plain Loading pane.
				envMetadata = _callbacks.GetEnvelopeMetadata();
			}
			catch (Exception ex)
			{
				ErrorHandling.Log(ex);
			}

			// Each header field is overwritten only when the metadata supplies a non-empty value,
			// so text shown earlier is kept otherwise.
			if (envMetadata != null)
			{
				if (!String.IsNullOrEmpty(envMetadata.Subject))
					this.header.Subject = envMetadata.Subject;

				if (!String.IsNullOrEmpty(envMetadata.SenderName))
					this.header.Sender = new User { DisplayName = envMetadata.SenderName, EmailAddress = envMetadata.SenderEmail };

				if (envMetadata.SentOn != null)
					this.header.SetSentAndExpiration(envMetadata.SentOn.Value, null);

				ShowPane(ViewMessagePane.LoadingWithHeader);
			}
			else
			{
				ShowPane(ViewMessagePane.Loading);
			}

			// DoWork runs on a pool thread; completion comes back through
			// loadWorker_RunWorkerCompleted.
			this.loadWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Sets each panel's visibility from the requested pane, moves the active panel into the
		/// bottom table row, updates the info bar, then records the pane and raises StateChanged.
		/// </summary>
		private void ShowPane(ViewMessagePane pane)
		{
			// Redraw stays suspended until all visibility and row changes are done, so partial
			// layouts are never painted.
			using (new SuspendDrawing(this))
			{
				//hide all panes
				this.pnlWebBrowser.Visible = (pane == ViewMessagePane.Open);
				this.header.Visible = (pane == ViewMessagePane.Open || pane == ViewMessagePane.LoadingWithHeader);
				this.pnlActionRequired.Visible = (pane == ViewMessagePane.ActionRequired);
				this.pnlLoading.Visible = (pane == ViewMessagePane.Loading || pane == ViewMessagePane.LoadingWithHeader);

				switch (pane)
				{
					case ViewMessagePane.Loading:
						// The active panel goes into the last row, index RowCount - 1, which is 5
						// with six rows; that is the row the designer gives the web panel.
						this.tableLayoutPanel.SetRow(this.pnlLoading, this.tableLayoutPanel.RowCount - 1);
						this.infoBar.Visible = false;
						break;
					case ViewMessagePane.LoadingWithHeader:
						this.tableLayoutPanel.SetRow(this.pnlLoading, this.tableLayoutPanel.RowCount - 1);
						this.infoBar.Visible = false;
						this.attachments.Visible = false;
						break;
					case ViewMessagePane.ActionRequired:
						this.tableLayoutPanel.SetRow(this.pnlActionRequired, this.tableLayoutPanel.RowCount - 1);
						this.infoBar.Visible = false;
						break;
					case ViewMessagePane.Open:
						this.tableLayoutPanel.SetRow(this.pnlWebBrowser, this.tableLayoutPanel.RowCount - 1);

						// Open reads the status from the Message property, so ShowMessage must
						// have stored a message first. Expired, revoked and past-retention
						// statuses set the bar's text; valid and any other status hide the bar.
						switch (this.Message.Status)
						{
							case MessageStatus.Valid:
								this.infoBar.Visible = false;
								break;
							case MessageStatus.Expired:
								this.infoBar.Text = "This message has expired and the content is no longer available.";
								break;
							case MessageStatus.Revoked:
								this.infoBar.Text = "This message has been revoked and the content is no longer available.";
								break;
							case MessageStatus.TimeQuotaExceeded:
								this.infoBar.Text = "This message is no longer available because it is past the retention period.";
								break;
							default:
								this.infoBar.Visible = false;
								break;
						}

						break;
					default:
						// Only the four defined panes are accepted here.
						throw new ArgumentException("Invalid pane.", "pane");
				}
			}

			// Recorded after the panels change, so StateChanged handlers and IsDecrypted see the
			// new pane.
			_currentPane = pane;

			if (this.StateChanged != null)
				this.StateChanged(this, EventArgs.Empty);
		}

		private void ShowTrialExpiredWindow()
		{
			InvalidLicenseHandler.HandleLicenseFault(this, _licenseFault);
		}

		/// <summary>
		/// Switches to the action pane first, then fills the labels and button text and stores both
		/// handlers for btnAction_Click and btnShowMessage_Click.
		/// </summary>
		private void ShowRequiredAction(String header, String message, String buttonText, RequiredActionHandler actionHandler,
			String altButtonText, RequiredActionHandler altActionHandler, Boolean error)
		{
			this.ShowPane(ViewMessagePane.ActionRequired);

			lblActionHeader.Text = header;
			lblActionMessage.Text = message;
			btnAction.Text = buttonText;
			_requiredActionHandler = actionHandler;
			_altActionHandler = altActionHandler;
		}

		/// <summary>
		/// Opens the sign-in flow for the recipient's address and pickup ID; on success the pickup
		/// restarts, and otherwise the action pane stays as it was.
		/// </summary>
		private void ShowSignIn()
		{
			var loginManager = new LoginManager(ApplicationWrapper.Current.ActiveWin32Window,
				ApplicationWrapper.Current.SynchronizeInvoke, false);
			loginManager.SignInStatusChanged += loginManager_SignInStatusChanged;
			bool result = loginManager.DoSignIn(_recipient.EmailAddress, true, _callbacks.GetPickupID());
			if (result)
				this.BeginViewMessage();
		}

		private void loginManager_SignInStatusChanged(object sender, EventArgs e)
		{
			ApplicationWrapper.Current.SignInStatusChanged();
		}

		private void ShowPhoneAuth()
		{
			ShowPhoneAuth(null);
		}

		/// <summary>
		/// Modal dialog prefilled with the earlier phone auth, the verification method and any
		/// error. OK stores the new values and restarts the pickup; cancel leaves the current pane.
		/// </summary>
		private void ShowPhoneAuth(Exception error)
		{
			var authForm = new PhoneAuthForm();
			authForm.Sender = _message.From;
			authForm.ServiceUrl = Account.Current.ServerUrl;
			authForm.PhoneNumber = _recipient.PhoneNumber;
			authForm.Error = error;
			authForm.PhoneAuth = _phoneAuth;
			authForm.VerificationMethod = _phoneVerificationMethod;
			authForm.RecipientEmailAddress = _recipient.EmailAddress;
			authForm.MessageID = _message.ID;
			if (authForm.ShowDialog(this) == DialogResult.OK)
			{
				_phoneAuth = authForm.PhoneAuth;
				_phoneVerificationMethod = authForm.VerificationMethod;
				BeginViewMessage();
			}
		}

		private void ShowSharedSecretAuth()
		{
			ShowSharedSecretAuth(null);
		}

		/// <summary>
		/// Identity-provider recipients cannot be verified here, so the message opens in the web
		/// app instead.
		/// </summary>
		private void ShowIdentityProviderAuth()
		{
			ShowMessageInBrowser();
		}

		/// <summary>
		/// Like the phone dialog: OK stores the answer for the next pickup and reloads, and cancel
		/// changes nothing.
		/// </summary>
		private void ShowSharedSecretAuth(Exception error)
		{
			var authForm = new SharedSecretForm();
			authForm.Sender = _message.From;
			authForm.ServiceUrl = Account.Current.ServerUrl;
			authForm.Question = _recipient.SharedSecret.Question;
			authForm.Error = error;
			authForm.RecipientEmailAddress = _recipient.EmailAddress;
			if (authForm.ShowDialog(this) == DialogResult.OK)
			{
				_answer = authForm.Answer;
				BeginViewMessage();
			}
		}

		/// <summary>
		/// Creates the handle while hidden, re-parents the window under the tracked window,
		/// attaches the tracker, then shows it with drawing suspended.
		/// </summary>
		private void CreateTrackedInternal(IntPtr hTrackedWnd, IntPtr hParent, bool border)
		{
			this.Visible = false;
			this.CreateControl(); //Calls OnHandleCreated

			//make us a child window of the parent
			Win32.SetParent(this.Handle, hTrackedWnd);

			_customChildWindow = new CustomChildWindow(hTrackedWnd, this);

			//create our content
			using (new SuspendDrawing(this))
			{
				this.Visible = true;
				// Loads the control where showing a parentless control does not create it (Mono).
				this.CreateControl();
			}
		}

		/// <summary>
		/// If a load is still running, the worker is cancelled and the client aborted so the
		/// pending call ends. The manager, the child-window tracker and the temp files are then
		/// released; the first two are nulled so a later call skips them.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (this.loadWorker.IsBusy && _pt != null)
			{
				this.loadWorker.CancelAsync();
				_pt.Abort();
			}

			if (_customChildWindow != null)
			{
				_customChildWindow.Dispose();
				_customChildWindow = null;
			}

			if (_manager != null)
			{
				_manager.Dispose();
				_manager = null;
			}

			if (_tempFiles != null)
			{
				_tempFiles.Dispose();
			}

			base.OnHandleDestroyed(e);
		}

		private void btnAction_Click(object sender, EventArgs e)
		{
			if (_requiredActionHandler != null)
				_requiredActionHandler();
		}

		private void btnShowMessage_Click(object sender, EventArgs e)
		{
			if (_altActionHandler != null)
				_altActionHandler();
		}

		private void btnShowNotification_Click(object sender, EventArgs e)
		{
			if (ShowNotification != null)
				ShowNotification(this, EventArgs.Empty);
		}

		/// <summary>
		/// Centers the label and spinner horizontally: with a 757-pixel panel and a 330-pixel
		/// label, the label's left edge is 378 - 165 = 213.
		/// </summary>
		private void pnlLoading_SizeChanged(object sender, EventArgs e)
		{
			this.lblLoadingMessage.Left = (this.pnlLoading.Width / 2) - (this.lblLoadingMessage.Width / 2);
			this.progLoading.Left = (this.pnlLoading.Width / 2) - (this.progLoading.Width / 2);
		}

		ViewMessageManager _manager;
		GetMessageResponse _pickupResponse;

		/// <summary>
		/// Runs on the worker thread. AuthInfo is built only when a dialog supplied an answer or a
		/// phone verification, and both can be sent together. Exceptions are not caught here; they
		/// reach RunWorkerCompleted through e.Error.
		/// </summary>
		private void loadWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				_manager = new ViewMessageManager(this);
				AuthInfo authInfo = null;
				if (_answer != null || _phoneAuth != null)
				{
					authInfo = new AuthInfo();
					if (_answer != null)
					{
						authInfo.Password = new PasswordAuth();
						authInfo.Password.HashType = PasswordHashType.ClearText;
						authInfo.Password.Password = _answer;
					}
					if (_phoneAuth != null)
						authInfo.PhoneVerification = _phoneAuth;
				}

				SetLoadingStatus("Retrieving message...");
				// The response is kept in a field so the completion handler can process it on the
				// UI thread.
				_pickupResponse = _manager.PickupMessage(_callbacks.GetPickupID(),null, authInfo, false);

				//if the message is EA with sso, then swap back out the response for one without the headers, since the session is now different.
				if (_pickupResponse.Recipient != null
					&& _pickupResponse.Recipient.RequiredAuthMethod == RecipientAuthMethod.RegisteredCredential)
				{
					var loginManager = new LoginManager(this, ApplicationWrapper.Current.SynchronizeInvoke, false);
					loginManager.SignInStatusChanged += loginManager_SignInStatusChanged;
					var email = _pickupResponse.Recipient.EmailAddress;
					if (loginManager.ShouldUseSingleSignOn(email))
					{
						if (loginManager.DoImplicitSingleSignOn(_callbacks.GetPickupID()))
						{
							//should have a session now
							_pickupResponse = _manager.PickupMessage(_callbacks.GetPickupID(),null, null, false);
						}
					}
				}

				// Only status text changes here; the response itself is processed later in
				// RunWorkerCompleted.
				SetLoadingStatus("Decrypting message...");

				_phoneAuth = null;
			}
			finally
			{
				_answer = null;
			}
		}

		/// <summary>
		/// IsDisposed is checked both before and after marshalling, because the control can be
		/// disposed while the BeginInvoke waits in the queue.
		/// </summary>
		private void loadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (this.IsDisposed)
				return;

			if (this.InvokeRequired)
			{
				this.BeginInvoke(
					new RunWorkerCompletedEventHandler(this.loadWorker_RunWorkerCompleted), new object[] { sender, e });
				return;
			}

			if (this.IsDisposed)
				return;

			try
			{
				if (e.Error != null)
				{
					ErrorHandling.Log(e.Error);

					// A license fault whose reason is an expired trial gets its own pane, and the
					// fault is kept for ShowTrialExpiredWindow; other license faults take the
					// general error path.
					var licenseError = e.Error as FaultException<LicenseFault>;
					if (licenseError != null
						&& licenseError.Detail.ReasonCode == InvalidLicenseReason.TrialExpired)
					{
						//PritaTo-17257: special case for expired trials
						_licenseFault = licenseError.Detail;
						ShowRequiredAction("Your trial has ended.", "Please click below for more information.",
							"More Information", ShowTrialExpiredWindow, "View Message In PritaTo", ShowDashboard, false);
						return;
					}

					bool displayToUser;
					string message = ErrorHandling.GetUserErrorMessage(e.Error, out displayToUser);

					// The error pane is shown first. If an earlier response recorded a required
					// auth method, the matching dialog then opens on top with the error, so a
					// wrong shared-secret answer reopens the question dialog showing the failure.
					ShowRequiredAction("Error", message,
						"Retry", BeginLoad, "View Message In PritaTo", ShowMessageInBrowser, true);

					if (_recipient != null && _recipient.RequiredAuthMethod.HasValue)
					{
						switch (_recipient.RequiredAuthMethod.Value)
						{
							case RecipientAuthMethod.Phone:
								this.ShowPhoneAuth(e.Error);
								break;
							case RecipientAuthMethod.SharedSecret:
								this.ShowSharedSecretAuth(e.Error);
								break;
							case RecipientAuthMethod.IdentityProvider:
								ShowIdentityProviderAuth();
								break;
						}
					}
				}
				else if (e.Cancelled)
				{
					ShowRequiredAction("Canceled", "You canceled the loading of this message.  Click Retry below to re-load.",
						"Retry", BeginLoad, "View Message In PritaTo", ShowMessageInBrowser, false);
				}
				else
				{
					// The response is processed on the UI thread with drawing suspended. The body
					// opens only when no authentication is required; otherwise the pane set while
					// processing stays, such as a sign-in prompt.
					using (new SuspendDrawing(this))
					{
						//decrypt stuff here
						_manager.ProcessResponse( _pickupResponse);

						//if there was no error and no auth needed to view the message, swap in the new session 
						//and show results (otherwise show the appropriate action that is needed)
						if (_pickupResponse.Recipient == null 
							|| !_pickupResponse.Recipient.RequiredAuthMethod.HasValue
							|| _pickupResponse.Recipient.RequiredAuthMethod.Value == RecipientAuthMethod.None)
						{
							_pt.UpdateSession( _pickupResponse.NewSession);
							this.ShowPane(ViewMessagePane.Open);
						}
					}
				}
			}
			finally
			{
				// Cleared after every outcome, so OnHandleDestroyed only aborts a client that
				// belongs to a running load.
				if (_pt != null)
				{
					_pt = null;
				}
			}
		}

		#region IViewMessageUI Members

		/// <summary>
		/// Stores the message that ShowPane and the attachment helpers read later; the header's
		/// bottom border is shown only when the theme draws no border around the body.
		/// </summary>
		public void ShowMessage(Message message)
		{
			this.header.SetSentAndExpiration(message.Sent.Value, message.Expiration);
			if (!Theme.Current.GetFlag(ThemeFlag.BodyHasBorder, this.ThemeWindow))
				this.header.ShowBottomBorder = true;
			else
				this.header.ShowBottomBorder = false;
			_message = message;
		}

		/// <summary>
		/// Only expired, revoked and past-retention statuses write an explanation into the body and
		/// open the pane; a null or other status leaves the panes alone.
		/// </summary>
		public void ShowMessageStatus(Message message)
		{
			if (message.Status != null)
				switch (message.Status.Value)
				{
					case MessageStatus.Expired:
						var htmlExpired = "<b style=\"color: red;\">This message has expired and the content is no longer available.";
						NavigateToHtml(htmlExpired);
						this.ShowPane(ViewMessagePane.Open);
						break;
					case MessageStatus.Revoked:
						var htmlRevoke = "<b style=\"color: red;\">This message has been revoked and the content is no longer available.";
						NavigateToHtml(htmlRevoke);
						this.ShowPane(ViewMessagePane.Open);
						break;
					case MessageStatus.TimeQuotaExceeded:
						var htmlTimeQuoteExceeded = "<b style=\"color: red;\">This message is no longer available because it is older than your retention period.";
						NavigateToHtml(htmlTimeQuoteExceeded);
						this.ShowPane(ViewMessagePane.Open);
						break;
				}
		}

		public void ShowSender(User sender, IEnumerable<AuthenticationMethod> authMethods)
		{
			this.header.Sender = sender;
			this.header.SenderAuthMethod = authMethods;
		}

		/// <summary>
		/// The recipient is stored only when an auth method other than None is required;
		/// RunWorkerCompleted reads _recipient to pick the dialog to reopen after an error.
		/// Inaccessible leaves the current pane unchanged.
		/// </summary>
		public void ShowRecipient(Recipient recipient, Organization org)
		{
			if (recipient.RequiredAuthMethod != null 
				&& recipient.RequiredAuthMethod != RecipientAuthMethod.None)
			{
				_recipient = recipient;

				switch (recipient.RequiredAuthMethod.Value)
				{
					case RecipientAuthMethod.Phone:
						this.ShowRequiredAction("Verify your identity to view your secure message.", "To view this message, The sender has requested that you verify your "
							+ "identity by using your phone.  Click the button below.", "View message", this.ShowPhoneAuth, "View Message In PritaTo", ShowMessageInBrowser, false);
						break;
					case RecipientAuthMethod.RegisteredCredential:
						this.ShowRequiredAction("Please sign in", "This is an encrypted message.  To view it, please sign into your "
							+ Branding.Current.ProductNameShort + " account as " + recipient.EmailAddress + " by clicking the button below.", "Sign in...",
							this.ShowSignIn, "View Message In PritaTo", ShowMessageInBrowser, false);
						break;
					case RecipientAuthMethod.SharedSecret:
						this.ShowRequiredAction("Verify your identity to view your secure message.", "To view this message, the sender has requested that you answer a "
							+ "secret question.  Click View Message to continue.", "View message", this.ShowSharedSecretAuth, "View Message In PritaTo", ShowMessageInBrowser, false);
						break;
					case RecipientAuthMethod.IdentityProvider:
						this.ShowRequiredAction("Verify your identity to view your secure message.", "This message cannot be viewed in Outlook. Please click View Message to open the message in the Web App."
							, "View message", this.ShowIdentityProviderAuth, "View Message In PritaTo", ShowMessageInBrowser, false);
						break;
					case RecipientAuthMethod.Inaccessible:
						break;
				}
			}
		}

		public void ShowSubject(string subject)
		{
			this.header.Subject = subject;
		}

		public void ShowRecipients(IEnumerable<Recipient> recipients)
		{
			this.header.Recipients = recipients;
		}

		public void ShowMessageDateTime(DateTime dateTime)
		{

		}

		/// <summary>
		/// The inline list is cleared before rendering because ResolveInlineImageUrl appends to it
		/// while the HTML is scrubbed. When the cached HTML is reused the scrub does not run again,
		/// so no entries are added.
		/// </summary>
		public void ShowMessageBody(string body, bool isHtml, IEnumerable<Attachment> attachments)
		{
			this._inlineAttachments.Clear();
			var html = this.RenderBodyHtml(body, isHtml, attachments);
			NavigateToHtml(html);

			//defer loading until it is shown
			if (_inlineAttachments.Count > 0)
			{
				// Loading is queued on the UI thread behind the current work and then moved to a
				// thread-pool task, so the body appears before any image file is written.
				this.BeginInvoke(new Action(() =>
					{
						Task.Factory.StartNew(LoadInlineAttachmentsThread);
					}));
			}
		}

		/// <summary>
		/// Attachments already matched as inline images are dropped by reference, so an image shown
		/// in the body does not also appear in the list.
		/// </summary>
		public void ShowAttachments(IEnumerable<Attachment> attachments)
		{
			//exclude images that are shown inline (based on CID)
			var nonInlineAttachments = attachments.Where(a => _inlineAttachments.Any(a2 => a == a2.Attachment) == false);

			if (nonInlineAttachments.Count() > 0)
			{
				this.attachments.SetAttachments(nonInlineAttachments, this._manager, new PritaToClientWrapper());
				this.attachments.Visible = true;
				// Both branches show the header's bottom border; only the attachment list's bottom
				// border depends on the theme's body border.
				if (!Theme.Current.GetFlag(ThemeFlag.BodyHasBorder, this.ThemeWindow))
				{
					this.header.ShowBottomBorder = true;
					this.attachments.ShowBottomBorder = true;
				}
				else
				{
					this.header.ShowBottomBorder = true;
					this.attachments.ShowBottomBorder = false;
				}
			}
		}

		public void PromptForSharedSecret(string question)
		{

		}

		public void PromptForPhoneVerification(PhoneNumber phoneNumber, string messageId)
		{

		}

		public void PromptForSSOLogin()
		{

		}

		public void PromptForLogin()
		{

		}

		public void ShowError(string error)
		{
			this.ShowRequiredAction("Error", error, "Retry", this.BeginLoad, "View Message In PritaTo", ShowMessageInBrowser, true);
		}

		/// <summary>
		/// The admin separator is shown whenever at least one of the two admin items below it is
		/// visible.
		/// </summary>
		public void ShowPermissions(Message message, MessagePermissions permissions)
		{
			_permissions = permissions;
			this.miProofOfDelivery.Visible = permissions.MessageLog;
			this.miRevoke.Visible = permissions.RevokeMessage || permissions.RevokeRecipient;
			this.sepAdmin.Visible = permissions.MessageLog || permissions.RevokeMessage || permissions.RevokeRecipient;
		}

		/// <summary>
		/// Each call replaces the stored client; that stored client is what the control aborts or
		/// updates.
		/// </summary>
		public PritaToClient NewService()
		{
			_pt = new PritaToClientWrapper();
			return _pt;
		}
		#endregion


		/// <summary>
		/// Stretches the message label from its left edge to the panel's right edge so long text
		/// wraps inside the panel.
		/// </summary>
		private void pnlActionRequired_SizeChanged(object sender, EventArgs e)
		{
			this.lblActionMessage.Width = this.pnlActionRequired.Width - this.lblActionMessage.Left;
		}

		/// <summary>
		/// Opens the control's context menu at the mouse position; the Copy item stays hidden
		/// because the page-click flag is false here.
		/// </summary>
		private void infoBar_Click(object sender, EventArgs e)
		{
			var p = Cursor.Position;
			this.contextMenu.Show(p);
		}

		#region Inline Images
		/// <summary>
		/// Runs on a thread-pool task. Each inline attachment is saved to a temp file with the
		/// attachment's extension, registered for cleanup, mapped by file name, and then a script
		/// on the UI thread points its img at the virtual URL. A failure is logged and the loop
		/// moves on to the next image.
		/// </summary>
		void LoadInlineAttachmentsThread()
		{
			foreach (var inline in _inlineAttachments)
			{
				try
				{
					var ext = System.IO.Path.GetExtension(inline.Attachment.Name ?? "");
					string tempPath = ApplicationWrapper.Current.GetTempFileName(ext);
					_tempFiles.AddFile(tempPath);
					this.SaveAttachment(tempPath, inline.Attachment.Index, null, false);
					var fileName = System.IO.Path.GetFileName(tempPath);
					lock (_inlineFiles)
					{
						_inlineFiles[fileName] = tempPath;
					}
					string inlineURI = "https://" + _virtualHostName + "/" + Uri.EscapeDataString(fileName);

					// Serializing the id and the URL as JSON makes both valid JavaScript string
					// literals even if they contain quotes.
					string js = $"var img = document.getElementById({JsonConvert.SerializeObject(inline.ID)});"
						+ $"  if (img) {{ img.src = {JsonConvert.SerializeObject(inlineURI)}; }}";

					this.BeginInvoke(new Action(() =>
					{
						try
						{
							if (_webView2Initialized)
								this.webBrowser.CoreWebView2.ExecuteScriptAsync(js);
						}
						catch (Exception ex)
						{
							PritaTo.Client.Common.ErrorHandling.LogOnce(ex);
						}
					}));
				}
				catch (Exception ex)
				{
					ErrorHandling.Log(ex);
				}
			}
		}
		#endregion

		/// <summary>
		/// True only while the message body pane is shown.
		/// </summary>
		public bool IsDecrypted
		{
			get
			{
				return _currentPane == ViewMessagePane.Open;
			}
		}

		private void miProofOfDelivery_Click(object sender, EventArgs e)
		{
			this.ShowProofOfDelivery();
		}

		private void miRevoke_Click(object sender, EventArgs e)
		{
			this.ShowRevoke();
		}

		/// <summary>
		/// Falls back to MessagePermissions.None until ShowPermissions has run.
		/// </summary>
		public Client.Common.DataContracts.MessagePermissions Permissions
		{
			get
			{
				if (_permissions != null)
					return _permissions;
				return PritaTo.Client.Common.DataContracts.MessagePermissions.None;
			}
		}

		public Client.Common.DataContracts.Message Message
		{
			get
			{
				return _message;
			}
		}

		/// <summary>
		/// This method will save an attachment to the given path.  Progress will be displayed via
		/// the specified progress dialog (if not null).
		/// </summary>
		/// <param name="path"></param>
		/// <param name="progressDlg"></param>
		public void SaveAttachment(string path, int index, PleaseWaitForm progressDlg, bool reportActvity = true)
		{
			// Single throws unless exactly one attachment of the loaded message has this index;
			// the loaded message and manager are required.
			var helper = new SaveAttachmentHelper(this._message.Attachments.Single(a => a.Index == index), _manager, new PritaToClientWrapper());
			helper.ShouldReportActivity = reportActvity;
			helper.SaveToDisk(path ,progressDlg);
		}

		public void ShowProofOfDelivery()
		{
			WebSiteIntegration.ShowMessageLog(this, _callbacks.GetPickupID());
		}

		public void ShowRevoke()
		{
			WebSiteIntegration.ShowRevoke(this, _callbacks.GetPickupID());
		}

		public void ShowPrint()
		{
			WebSiteIntegration.ShowPrint(this, _callbacks.GetPickupID());
		}

		public void ShowDashboard()
		{
			WebSiteIntegration.ShowDashboard(this);
		}

		/// <summary>
		/// Without a pickup ID the web inbox opens instead of a specific message.
		/// </summary>
		public void ShowMessageInBrowser()
		{
			if (String.IsNullOrWhiteSpace(_callbacks.GetPickupID()))
			{
				WebSiteIntegration.ShowInbox(this);
			}
			else
			{
				WebSiteIntegration.ShowMessage(this, _callbacks.GetPickupID());
			}
		}

		private void miViewNotification_Click(object sender, EventArgs e)
		{
			if (ShowNotification != null)
				ShowNotification(this, EventArgs.Empty);
		}

		/// <summary>
		/// Copy and its separator show only when the menu was opened from a right-click inside a
		/// loaded page with WebView2 ready; opened from the header, info bar or background they are
		/// hidden.
		/// </summary>
		private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.miViewNotification.Visible = (this.ShowNotification != null);

			bool allowCopy = false;
			if (_bodyLoaded && _rightClickingInWebBrowserControl && _webView2Initialized)
			{
				allowCopy = true;
			}

			if (allowCopy)
			{
				this.miCopy.Visible = true;
				this.sepCopy.Visible = true;
			}
			else
			{
				this.miCopy.Visible = false;
				this.sepCopy.Visible = false;
			}
		}

		/// <summary>
		/// about:blank, data: URIs and the virtual host load inside the view. Any other navigation
		/// is cancelled, and only absolute http or https addresses are passed to the shell to open
		/// outside; other schemes are dropped.
		/// </summary>
		private void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			if (e.Uri == "about:blank" || e.Uri.StartsWith("data:"))
				return;

			if (e.Uri.StartsWith("https://" + _virtualHostName))
				return;

			e.Cancel = true;

			Uri uri;
			if (!string.IsNullOrEmpty(e.Uri) && System.Uri.TryCreate(e.Uri, UriKind.Absolute, out uri))
			{
				var scheme = uri.Scheme.ToLowerInvariant();
				if (scheme == "http" || scheme == "https")
					System.Diagnostics.Process.Start(e.Uri);
			}
		}

		/// <summary>
		/// Serves virtual-host requests from _inlineFiles; a URL on another host is returned from
		/// without setting a response.
		/// </summary>
		private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
		{
			try
			{
				Uri uri;
				if (!System.Uri.TryCreate(e.Request.Uri, UriKind.Absolute, out uri)
					|| !string.Equals(uri.Host, _virtualHostName, StringComparison.OrdinalIgnoreCase))
					return;

				var env = _webViewEnvironment ?? this.webBrowser.CoreWebView2.Environment;
				var name = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));
				string path = null;
				lock (_inlineFiles)
				{
					_inlineFiles.TryGetValue(name, out path);
				}

				if (path == null || !File.Exists(path))
				{
					// Unknown names and files already deleted get a 404, so the image stays blank.
					e.Response = env.CreateWebResourceResponse(null, 404, "Not Found", "");
					return;
				}

				// The whole file is read into memory so the file is not held open by the response
				// stream.
				var stream = new MemoryStream(File.ReadAllBytes(path));
				e.Response = env.CreateWebResourceResponse(stream, 200, "OK", "");
			}
			catch (Exception ex)
			{
				ErrorHandling.LogOnce(ex);
			}
		}

		/// <summary>
		/// Marks the body as loaded, then injects a script: clicks on https links are posted to the
		/// host instead of navigating, and right-clicks are posted with their screen coordinates.
		/// Other links still navigate and are handled by NavigationStarting.
		/// </summary>
		private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
		{
			_bodyLoaded = true;

			if (!_webView2Initialized)
				return;

			string js = @"
				document.addEventListener('click', function(e) {
					var el = e.target;
					while (el && el.tagName !== 'A') { el = el.parentElement; }
					if (el && el.href) {
						var scheme = el.href.split(':')[0].toLowerCase();
						if (scheme === 'https') {
							e.preventDefault();
							window.chrome.webview.postMessage(JSON.stringify({ type: 'link', url: el.href }));
						}
					}
				});
				document.addEventListener('contextmenu', function(e) {
					e.preventDefault();
					window.chrome.webview.postMessage(JSON.stringify({ type: 'contextmenu', x: e.screenX, y: e.screenY }));
				});
			";
			try
			{
				this.webBrowser.CoreWebView2.ExecuteScriptAsync(js);
			}
			catch (Exception ex)
			{
				ErrorHandling.LogOnce(ex);
			}
		}

		/// <summary>
		/// Reads the posted JSON into an anonymous shape; fields that are missing keep the defaults
		/// given in the template.
		/// </summary>
		private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
		{
			try
			{
				var message = JsonConvert.DeserializeAnonymousType(
					e.TryGetWebMessageAsString(),
					new { type = "", url = "", x = 0, y = 0 });

				if (message.type == "link")
				{
					Uri uri;
					if (!string.IsNullOrEmpty(message.url) && System.Uri.TryCreate(message.url, UriKind.Absolute, out uri))
					{
						if (uri.Scheme.ToLowerInvariant() == "https")
							System.Diagnostics.Process.Start(message.url);
					}
				}
				else if (message.type == "contextmenu")
				{
					// The flag is raised only around Show, which fires the Opening handler, so
					// Copy is offered for a right-click inside the page.
					_rightClickingInWebBrowserControl = true;
					var p = new System.Drawing.Point(message.x, message.y);
					this.contextMenu.Show(p);
					_rightClickingInWebBrowserControl = false;
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.LogOnce(ex);
			}
		}

		/// <summary>
		/// Without WebView2 the cached render is returned.
		/// </summary>
		public string GetRenderedHtml()
		{
			if (!_webView2Initialized)
				return _renderedHtml ?? string.Empty;

			try
			{
				var task = this.webBrowser.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML");
				// This blocks the caller for up to 5 seconds. On timeout or error, the HTML
				// rendered before navigation is returned instead of the live DOM.
				// The message loop is pumped while waiting, because the script result is
				// delivered through it when this runs on the UI thread.
				var deadline = DateTime.UtcNow.AddMilliseconds(5000);
				while (!task.IsCompleted && DateTime.UtcNow < deadline)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(1);
				}
				if (task.IsCompleted)
				{
					// The script result arrives as a JSON string literal; deserializing gives the
					// raw markup, which is then scrubbed.
					var outerHtml = JsonConvert.DeserializeObject<string>(task.Result);
					return HtmlAgility.ScrubHTML(outerHtml, false);
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.LogOnce(ex);
			}

			return _renderedHtml ?? string.Empty;
		}

		/// <summary>
		/// Adds the canvas style, then navigates at once or stores the HTML until OnLoad finishes
		/// initializing the view; only the latest pending HTML is kept.
		/// </summary>
		private void NavigateToHtml(string html)
		{
			html = DefaultCanvasStyle + html;
			if (_webView2Initialized)
			{
				this.webBrowser.CoreWebView2.NavigateToString(html);
			}
			else
			{
				_pendingHtml = html; // cache until WebView2 initializes
			}
		}

		/// <summary>
		/// HTML bodies are scrubbed with ResolveInlineImageUrl as the image callback and the
		/// attachments passed as its argument; plain text is converted using a fixed Arial 10pt
		/// stylesheet.
		/// </summary>
		protected string RenderBodyHtml(string body, bool isHtml, IEnumerable<Attachment> attachments)
		{
			if (_renderedHtml == null)
			{
				string html;
				if (isHtml)
					html = HtmlAgility.ScrubHTML(body, false, this.ResolveInlineImageUrl, attachments);
				else
				{
					//default CSS to be the same as Outlook's
					var css = "body { font-family: Arial, sans-serif; color: black; background: white; font-size: 10pt; }";
					html = HtmlAgility.ConvertToHtml(body, css);
				}

				_renderedHtml = html;
			}

			return _renderedHtml;
		}

		/// <summary>
		/// Lower-cases the src and removes "cid:", then compares it with each attachment's CID
		/// ignoring case. Every match is appended, so "CID:Logo@x" matches CID "Logo@X" and, with
		/// two earlier entries, gets id "ptinline_2". The empty return leaves the image blank until
		/// the loader sets its src.
		/// </summary>
		private string ResolveInlineImageUrl(object arg, String src, out String id)
		{
			//attachments must be resolved already
			var attachments = (IEnumerable<Attachment>)arg;
			id = null;

			var cid = src.ToLower().Replace("cid:", "");

			foreach (var attachment in attachments)
			{
				if (attachment.CID != null)
				{
					if (String.Equals(cid, attachment.CID, StringComparison.InvariantCultureIgnoreCase))
					{
						var inline = new InlineAttachment();
						inline.ID = "ptinline_" + _inlineAttachments.Count;
						inline.Attachment = attachment;
						_inlineAttachments.Add(inline);
						id = inline.ID;
					}
				}
			}

			return String.Empty;
		}
		#region Context Menu / Copy

		/// <summary>
		/// Copies the page's current selection; it does nothing until the body is loaded and
		/// WebView2 is ready.
		/// </summary>
		private async void miCopy_Click(object sender, EventArgs e)
		{
			if (!_bodyLoaded || !_webView2Initialized) return;
			try
			{
				await this.webBrowser.CoreWebView2.ExecuteScriptAsync("document.execCommand('copy')");
			}
			catch (Exception ex)
			{
				ErrorHandling.LogOnce(ex);
			}
		}

		#endregion

		/// <summary>
		/// Returns the required theme window value based upon the current setting of ReadingPaneLayout.
		/// </summary>
		private ThemeWindow ThemeWindow
		{
			get
			{
				if (!this.ReadingPaneLayout)
					return ThemeWindow.Inspector;
				else
					return ThemeWindow.ReadingPane;
			}
		}
	}
}
