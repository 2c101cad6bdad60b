/*
 * Runs a sign-in dialog that collects an e-mail address and password, decides for each username
 * whether to use single sign-on or a password login, and closes with DialogResult.OK on success.
 * Editing the address clears a checked flag, and entering the password box or pressing Sign in
 * starts a background username check through a cloned login manager. Background tasks share one
 * CancellationTokenSource that Abort cancels and replaces, so a task started before a cancel,
 * close or new check drops its result. On load a background worker checks whether the current
 * session's password has expired and offers a page to change it. When an Outlook sending account
 * is set, a checkbox offers to map it to the entered username, and the mapping is saved after a
 * successful password login.
 */
using PritaTo.Client.Common.AutoUpdate;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.MessageContracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
	public class LoginForm : BaseForm
	{
		/// <summary>
		/// Marker inside the designer caption of chkMapOutlookAccount, swapped for the Outlook
		/// sending account when the checkbox is shown.
		/// </summary>
		private const string MAP_OUTLOOK_ACCOUNT_TEXT_FORMAT_PLACEHOLDER = "$(OutlookSendUsingAccount)";

		private string _pickupId = null;
		private bool _mustBeUsername;
		private string _outlookSendingAccount;
		/// <summary>
		/// Captured in the constructor before any substitution, so each update starts from the
		/// template and not from an earlier substituted caption.
		/// </summary>
		private string _mapOutlookAccountTextFormat;
		/// <summary>
		/// Cleared whenever the address changes and set when CheckUsernameAsync finishes, even if
		/// the check throws; btnSignIn_Click goes straight to password login only when it is true.
		/// </summary>
		private bool _usernameChecked;

		private LoginManager _loginManager = null;

		/// <summary>
		/// Each task captures the token current when it starts, and Abort swaps in a new source, so
		/// a cancel affects only tasks already running.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		public LoginForm(LoginManager loginManager)
		{ 
			_loginManager = loginManager;

			InitializeComponent();

			_mapOutlookAccountTextFormat = chkMapOutlookAccount.Text;

			ShowIcon = true;
			// A taskbar button is shown only when the login manager reports no owner.
			if (!loginManager.HasOwner())
			{
				ShowInTaskbar = true;
			}
			else
			{
				ShowInTaskbar = false;
			}
		}

		public string Username
		{
			get
			{

				return cbEmailAddress.Text;
			}
			set
			{
				cbEmailAddress.Text = value;
			}
		}

		public string PickupID
		{
			get
			{
				return _pickupId;
			}
			set
			{
				_pickupId = value;
			}
		}

		public bool StartWithEmptyUsername { get; set; }

		/// <summary>
		/// While true, UpdateControls keeps the address box disabled even when the form is not
		/// busy.
		/// </summary>
		public bool MustBeUsername
		{
			get
			{
				return _mustBeUsername;
			}
			set
			{
				_mustBeUsername = value;
			}
		}

		public bool UseExplicitLogin { get; set; }

		/// <summary>
		/// Read only in LoginForm_Shown, to focus the address box even when it already holds text.
		/// </summary>
		private bool _focusUsernameWhenShown;

		public void FocusUsernameWhenShown()
		{
			_focusUsernameWhenShown = true;
		}

		private void LoginForm_Load(object sender, EventArgs e)
		{
			RefreshEmailAddressList();

			// The last used username fills the box only if nothing was set before load and
			// StartWithEmptyUsername is false.
			if (string.IsNullOrEmpty(cbEmailAddress.Text) && !StartWithEmptyUsername)
			{
				cbEmailAddress.Text = Account.LastUsedUsername;
			}

			UpdateMapOutlookAccountCheckbox();

			spinnerCheckUsername.Text = "";
			spinnerCheckUsername.Visible = false;

			spinnerSignIn.Visible = false;

			// With the designer values the combo box ends at 99+303=402 and the spinner at
			// 406+50=456 with margin 1, so the right margin becomes 456-402+1=55.
			cbEmailAddress.Margin = new Padding(0, 0, spinnerCheckUsername.Right - cbEmailAddress.Right + spinnerCheckUsername.Margin.Right, 0);

			// Title and heading are designer format strings with {0}, filled with the short
			// product name.
			Text = string.Format(Text, Branding.Current.ProductNameShort);

			lblHeading.Text = string.Format(lblHeading.Text, Branding.Current.ProductNameShort);

			checkForExpiredPasswordWorker.RunWorkerAsync();
		}

		private void linkForgotPassword_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			WebSiteIntegration.ShowResetPassword(this, Username, new Uri(PritaToSettings.CurrentUser.WebServiceUrl));
		}

		private void btnSignIn_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(Username))
			{
				MessageBox.Show(this, "Please enter your e-mail address.");
				cbEmailAddress.Focus();
				return;
			}

			// The first press runs the username check with doSignInAfter true, so password sign-in
			// follows if single sign-on is not chosen.
			if (!_usernameChecked)
			{
				CheckUsernameAsync(true);
				return;
			}

			DoPasswordSignIn();
		}

		private void DoPasswordSignIn()
		{
			Account.LastUsedUsername = cbEmailAddress.Text;

			// Values are read from the controls here on the UI thread, before the task starts.
			LoginInfo li = new LoginInfo()
			{
				Username = Username,
				Password = txtPassword.Text,
				ServerUrl = new Uri(PritaToSettings.CurrentUser.WebServiceUrl)
			};

			var cancellationToken = _cancellationTokenSource.Token;

			Task.Factory.StartNew(() =>
			{
				try
				{
					// UpdateControls uses Invoke, so the task waits until the busy state is shown.
					this.UpdateControls(true);

					using (PritaToClient pc = new PritaToClientWrapper(li.ServerUrl, li.Username, true))
					{
						pc.UsePassword(li.Password);
						pc.IsPrivateComputer = true;

						var result = pc.Users.LoginUser(new LoginUserRequest { ReturnExpiredAuthenticationMethods = true });

						// A cancel during the login call stops before any expiry prompt, mapping
						// or close; the finally block still resets the controls.
						if (cancellationToken.IsCancellationRequested)
						{
							return;
						}

						// A null list of expired methods means nothing expired.
						var expiredPassword = (result.ExpiredAuthenticationMethods != null && result.ExpiredAuthenticationMethods.Contains(AuthenticationMethod.Password));

						if (expiredPassword)
						{
							PromptForChangeExpiredPassword();
							return;
						}
						else
						{
							if (InstallationDetails.Current.Scope == InstallScope.AllUsers)
							{
								var autoUpdateContext = new AutoUpdateContext(InstallationDetails.Current);

								// The organization ID is recorded for this server URL only when
								// user, organization and ID are all non-null.
								if (result.User != null && result.User.Organization != null && result.User.Organization.ID != null)
								{
									autoUpdateContext.SetLastOrganizationIdForAllUsersAutoUpdate(li.ServerUrl, result.User.Organization.ID);
								}
							}
						}
					}

					this.BeginInvoke(new Action(() =>
					{
						// The mapping is saved only if the checkbox was shown and ticked, and only
						// after the login succeeded.
						if (chkMapOutlookAccount.Visible && chkMapOutlookAccount.Checked)
						{
							AccountMapper accountMapper = new AccountMapper();
							accountMapper.SaveUsernameForOutlookAccount(_outlookSendingAccount, cbEmailAddress.Text);
						}

						this.DialogResult = DialogResult.OK;
						this.Close();
					}));
				}
				catch (Exception ex)
				{
					// An aborted communication object produces no message; any other error is
					// shown and the password is selected for retyping.
					if (!(ex is CommunicationObjectAbortedException))
					{
						this.BeginInvoke(new Action(() =>
						{
							ErrorHandling.Handle(this, ex);

							txtPassword.Focus();
							txtPassword.SelectAll();
						}));
					}
				}
				finally
				{
					this.UpdateControls(false);
				}
			});
		}

		/// <summary>
		/// Marshals with Invoke, so any thread may call it.
		/// </summary>
		private void UpdateControls(bool busy)
		{
			this.Invoke(new Action(() =>
			{
				Cursor = busy ? Cursors.AppStarting : Cursors.Default;

				if (busy)
				{
					spinnerSignIn.Text = "Signing in...";
					spinnerSignIn.Visible = true;
				}
				else
				{
					spinnerSignIn.HideOnNextFrame();
				}

				btnSignIn.Enabled = !busy;
				cbEmailAddress.Enabled = !_mustBeUsername && !busy;
				txtPassword.Enabled = !busy;
			}));
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Abort();
			Close();
		}

		/// <summary>
		/// Cancel first, then replace, so tasks holding the old token see the cancel and later
		/// tasks start uncancelled.
		/// </summary>
		private void Abort()
		{
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource = new CancellationTokenSource();
		}

		private void LoginForm_Shown(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(cbEmailAddress.Text) || _focusUsernameWhenShown)
			{
				cbEmailAddress.Focus();
			}
			else
			{
				txtPassword.Focus();
			}
		}

		private void LoginForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			Abort();
		}

		private void linkSignUp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			WebSiteIntegration.ShowSignUp(this, Username, new Uri(PritaToSettings.CurrentUser.WebServiceUrl));
		}

		/// <summary>
		/// Should be set before Load, which calls UpdateMapOutlookAccountCheckbox to decide whether
		/// the checkbox shows.
		/// </summary>
		public String OutlookSendingAccount
		{
			get
			{
				return _outlookSendingAccount;
			}
			set
			{
				_outlookSendingAccount = value;
			}
		}

		private void checkForExpiredPasswordWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			var expiredPassword = ShouldChangeExpiredPassword();

			if (expiredPassword)
			{
				PromptForChangeExpiredPassword();
			}
		}

		/// <summary>
		/// Logs in with a new client and reports an expired password only when Password is listed
		/// among the expired methods.
		/// </summary>
		private bool ShouldChangeExpiredPassword()
		{
			using (var pc = new PritaToClientWrapper(false))
			{
				try
				{
					var result = pc.Users.LoginUser(new LoginUserRequest { ReturnExpiredAuthenticationMethods = true });

					return (result.ExpiredAuthenticationMethods != null && result.ExpiredAuthenticationMethods.Contains(AuthenticationMethod.Password));
				}
				catch (FaultException<NotAuthorizedFault>)
				{
					//  We know that not authorized faults can happen if your password has expired
					return false;
				}
			}
		}

		/// <summary>
		/// Called from background threads; it fetches the change-password page address through
		/// TransferSession, then shows a Yes/No box on the UI thread through Invoke and opens that
		/// address with Process.Start on Yes.
		/// </summary>
		private void PromptForChangeExpiredPassword()
		{
			Uri changeExpiredPasswordURL;

			using (var pc = new PritaToClientWrapper(false))
			{
				var result = pc.Users.TransferSession(new TransferSessionRequest() {  Action = WebAction.ChangeExpiredPassword });

				changeExpiredPasswordURL = result.WebUrl;

				Action showMessageAction = new Action(() =>
				{
					if (MessageBox.Show(this, "Your PritaTo password has expired and you must set a new password to continue.  Would you like to set a new password now?", 
						Branding.Current.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						Process.Start(changeExpiredPasswordURL.OriginalString);
					}
				});

				this.Invoke(showMessageAction);
			}
		}

		private void cbEmailAddress_TextUpdate(object sender, EventArgs e)
		{
			// Any edit forces a fresh username check before the next password sign-in.
			_usernameChecked = false;
			UpdateMapOutlookAccountCheckbox();
		}

		private void cbEmailAddress_SelectedIndexChanged(object sender, EventArgs e)
		{
			_usernameChecked = false;
			UpdateMapOutlookAccountCheckbox();
		}

		private void UpdateMapOutlookAccountCheckbox()
		{
			SuspendLayout();

			// Hidden when no Outlook account is set, and also when that account already maps to
			// the typed address, compared case-insensitively.
			if (string.IsNullOrEmpty(_outlookSendingAccount))
			{
				chkMapOutlookAccount.Visible = false;
			}
			else
			{
				AccountMapper accountMapper = new AccountMapper();
				if (!String.Equals(accountMapper.GetUsernameForOutlookAccount(_outlookSendingAccount), cbEmailAddress.Text, StringComparison.InvariantCultureIgnoreCase))
				{
					chkMapOutlookAccount.Visible = true;
					chkMapOutlookAccount.Text = _mapOutlookAccountTextFormat.Replace(MAP_OUTLOOK_ACCOUNT_TEXT_FORMAT_PLACEHOLDER, OutlookSendingAccount);
				}
				else
				{
					chkMapOutlookAccount.Visible = false;
				}
			}

			ResumeLayout();
			Update();
		}

		private void clearRememberedUsersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Clears the typed address, every Outlook mapping and the recent username list, then
			// reloads the now empty list.
			cbEmailAddress.Text = "";

			AccountMapper accountMapper = new AccountMapper();
			accountMapper.ClearMappings();

			Account.ClearRecentlyUsedUsernames();

			RefreshEmailAddressList();
		}

		private void RefreshEmailAddressList()
		{ 
			// The typed text is kept and written back after the items are reloaded.
			string usernameText = cbEmailAddress.Text;

			cbEmailAddress.Items.Clear();
			cbEmailAddress.Items.AddRange(Account.RecentlyUsedUsernames.ToArray());
			cbEmailAddress.Text = usernameText;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
		}

		private void txtPassword_Enter(object sender, EventArgs e)
		{
			CheckUsernameAsync(false);
		}

		private void CheckUsernameAsync(bool doSignInAfter)
		{
			// Aborting first cancels any earlier check or sign-in before this one takes a token.
			Abort();

			// The cloned manager uses this form as parent and is forced into explicit login.
			LoginManager loginManager = _loginManager.CloneWithParentWindow(this);
			loginManager.UseExplicitLogin = true;
			String username = Username;
			
			var cancellationToken = _cancellationTokenSource.Token;

			Task.Factory.StartNew(() =>
			{
				try
				{
					var useSingleSignOn = false;

					try
					{
						CheckUsernameSpinnerVisible = true;

						useSingleSignOn = loginManager.ShouldUseSingleSignOn(username) && !loginManager.HasDeclinedSingleSignOn(username);
					}
					finally
					{
						// Set in finally, so a failed check still counts as done and the next Sign
						// in goes to password login.
						_usernameChecked = true;

						CheckUsernameSpinnerVisible = false;
					}

					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}

					if (useSingleSignOn)
					{
						// Single sign-on runs on the UI thread after checking cancellation again;
						// on success the form closes with OK, otherwise it stays open.
						if (!IsDisposed)
						{
							BeginInvoke(new Action(() =>
							{
								if (cancellationToken.IsCancellationRequested)
								{
									return;
								}

								cbEmailAddress.Focus();

								if (loginManager.DoSingleSignOn(username, PickupID, this))
								{
									DialogResult = DialogResult.OK;
									Close();
								}
							}));
						}
					}
					else
					{
						// A check started from the password box only records its result; password
						// sign-in follows only when Sign in started it.
						if (doSignInAfter && !IsDisposed)
						{
							BeginInvoke(new Action(() =>
							{
								if (cancellationToken.IsCancellationRequested)
								{
									return;
								}

								DoPasswordSignIn();
							}));
						}
					}
				}
				catch (Exception ex)
				{
					// Errors from the check are only logged; the user sees no message.
					ErrorHandling.Log(ex);
				}
			}, cancellationToken);
		}

		bool CheckUsernameSpinnerVisible
		{
			get
			{
				return spinnerCheckUsername.Visible;
			}
			// Marshals to the UI thread when set from the check task.
			set
			{
				if (InvokeRequired)
				{
					BeginInvoke(new Action(() =>
					{
						spinnerCheckUsername.Visible = value;
					}));
				}
				else
				{
					spinnerCheckUsername.Visible = value;
				}
			}
		}

		/// <summary>
		/// Snapshot of the sign-in inputs taken on the UI thread for use inside the task.
		/// </summary>
		private struct LoginInfo
		{
			public Uri ServerUrl;
			public string Username;
			public string Password;
		}

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls; Enter triggers Sign in and Escape Cancel, the title and heading
		/// carry a {0} slot, and the checkbox caption carries the Outlook account marker.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
			this.lblHeading = new System.Windows.Forms.Label();
			this.cbEmailAddress = new System.Windows.Forms.ComboBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.linkForgotPassword = new System.Windows.Forms.LinkLabel();
			this.btnSignIn = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.spinnerSignIn = new AnimatedImage();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.linkSignUp = new System.Windows.Forms.LinkLabel();
			this.checkForExpiredPasswordWorker = new System.ComponentModel.BackgroundWorker();
			this.chkMapOutlookAccount = new System.Windows.Forms.CheckBox();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.clearRememberedUsersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.spinnerCheckUsername = new AnimatedImage();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblHeading
			// 
			this.lblHeading.AutoSize = true;
			this.lblHeading.BackColor = System.Drawing.SystemColors.Window;
			this.lblHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblHeading.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblHeading.Location = new System.Drawing.Point(65, 7);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(201, 20);
			this.lblHeading.TabIndex = 8;
			this.lblHeading.Text = "Sign into your {0} account";
			// 
			// cbEmailAddress
			// 
			this.cbEmailAddress.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cbEmailAddress.FormattingEnabled = true;
			this.cbEmailAddress.Location = new System.Drawing.Point(99, 66);
			this.cbEmailAddress.Margin = new System.Windows.Forms.Padding(5);
			this.cbEmailAddress.Name = "cbEmailAddress";
			this.cbEmailAddress.Size = new System.Drawing.Size(303, 28);
			this.cbEmailAddress.Sorted = true;
			this.cbEmailAddress.TabIndex = 1;
			this.cbEmailAddress.SelectedIndexChanged += new System.EventHandler(this.cbEmailAddress_SelectedIndexChanged);
			this.cbEmailAddress.TextUpdate += new System.EventHandler(this.cbEmailAddress_TextUpdate);
			// 
			// txtPassword
			// 
			this.txtPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtPassword.Location = new System.Drawing.Point(99, 99);
			this.txtPassword.Margin = new System.Windows.Forms.Padding(5);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(137, 26);
			this.txtPassword.TabIndex = 3;
			this.txtPassword.UseSystemPasswordChar = true;
			this.txtPassword.Enter += new System.EventHandler(this.txtPassword_Enter);
			// 
			// linkForgotPassword
			// 
			this.linkForgotPassword.AutoSize = true;
			this.linkForgotPassword.Location = new System.Drawing.Point(244, 102);
			this.linkForgotPassword.Name = "linkForgotPassword";
			this.linkForgotPassword.Size = new System.Drawing.Size(131, 15);
			this.linkForgotPassword.TabIndex = 6;
			this.linkForgotPassword.TabStop = true;
			this.linkForgotPassword.Text = "Forgot your password?";
			this.linkForgotPassword.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkForgotPassword_LinkClicked);
			// 
			// btnSignIn
			// 
			this.btnSignIn.Location = new System.Drawing.Point(99, 130);
			this.btnSignIn.Name = "btnSignIn";
			this.btnSignIn.Size = new System.Drawing.Size(75, 26);
			this.btnSignIn.TabIndex = 4;
			this.btnSignIn.Text = "Sign in";
			this.btnSignIn.UseVisualStyleBackColor = true;
			this.btnSignIn.Click += new System.EventHandler(this.btnSignIn_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(180, 130);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 26);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// spinnerSignIn
			// 
			this.spinnerSignIn.BackColor = System.Drawing.SystemColors.Control;
			this.spinnerSignIn.Image = Resources.LoadingAnimationSmall;
			this.spinnerSignIn.Location = new System.Drawing.Point(261, 136);
			this.spinnerSignIn.Name = "spinnerSignIn";
			this.spinnerSignIn.Size = new System.Drawing.Size(92, 20);
			this.spinnerSignIn.TabIndex = 10;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 71);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(93, 15);
			this.label1.TabIndex = 0;
			this.label1.Text = "E-mail Address:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(35, 104);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 15);
			this.label2.TabIndex = 2;
			this.label2.Text = "Password:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.BackColor = System.Drawing.SystemColors.Window;
			this.label3.Location = new System.Drawing.Point(65, 29);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(135, 15);
			this.label3.TabIndex = 9;
			this.label3.Text = "Don't have an account?";
			// 
			// linkSignUp
			// 
			this.linkSignUp.AutoSize = true;
			this.linkSignUp.BackColor = System.Drawing.SystemColors.Window;
			this.linkSignUp.Location = new System.Drawing.Point(189, 29);
			this.linkSignUp.Name = "linkSignUp";
			this.linkSignUp.Size = new System.Drawing.Size(116, 15);
			this.linkSignUp.TabIndex = 7;
			this.linkSignUp.TabStop = true;
			this.linkSignUp.Text = "Create an account »";
			this.linkSignUp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSignUp_LinkClicked);
			// 
			// checkForExpiredPasswordWorker
			// 
			this.checkForExpiredPasswordWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.checkForExpiredPasswordWorker_DoWork);
			// 
			// chkMapOutlookAccount
			// 
			this.chkMapOutlookAccount.AutoSize = true;
			this.chkMapOutlookAccount.Location = new System.Drawing.Point(99, 162);
			this.chkMapOutlookAccount.Name = "chkMapOutlookAccount";
			this.chkMapOutlookAccount.Size = new System.Drawing.Size(487, 19);
			this.chkMapOutlookAccount.TabIndex = 7;
			this.chkMapOutlookAccount.Text = "Always use this account when sending from $(OutlookSendUsingAccount) in Outlook";
			this.chkMapOutlookAccount.UseVisualStyleBackColor = true;
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.clearRememberedUsersToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(265, 28);
			// 
			// clearRememberedUsersToolStripMenuItem
			// 
			this.clearRememberedUsersToolStripMenuItem.Name = "clearRememberedUsersToolStripMenuItem";
			this.clearRememberedUsersToolStripMenuItem.Size = new System.Drawing.Size(264, 24);
			this.clearRememberedUsersToolStripMenuItem.Text = "&Clear remembered accounts";
			this.clearRememberedUsersToolStripMenuItem.Click += new System.EventHandler(this.clearRememberedUsersToolStripMenuItem_Click);
			// 
			// spinnerCheckUsername
			// 
			this.spinnerCheckUsername.BackColor = System.Drawing.SystemColors.Control;
			this.spinnerCheckUsername.Image = Resources.LoadingAnimationSmall;
			this.spinnerCheckUsername.Location = new System.Drawing.Point(406, 70);
			this.spinnerCheckUsername.Margin = new System.Windows.Forms.Padding(1);
			this.spinnerCheckUsername.Name = "spinnerCheckUsername";
			this.spinnerCheckUsername.Size = new System.Drawing.Size(50, 20);
			this.spinnerCheckUsername.TabIndex = 10;
			// 
			// LoginForm
			// 
			this.AcceptButton = this.btnSignIn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(678, 264);
			this.ContextMenuStrip = this.contextMenuStrip;
			this.Controls.Add(this.chkMapOutlookAccount);
			this.Controls.Add(this.linkSignUp);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnSignIn);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.spinnerCheckUsername);
			this.Controls.Add(this.spinnerSignIn);
			this.Controls.Add(this.linkForgotPassword);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.cbEmailAddress);
			this.Controls.Add(this.lblHeading);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginForm";
			this.Padding = new System.Windows.Forms.Padding(0, 0, 12, 12);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sign in - {0}";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LoginForm_FormClosing);
			this.Load += new System.EventHandler(this.LoginForm_Load);
			this.Shown += new System.EventHandler(this.LoginForm_Shown);
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.ComboBox cbEmailAddress;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.LinkLabel linkForgotPassword;
		private System.Windows.Forms.Button btnSignIn;
		private System.Windows.Forms.Button btnCancel;
		private AnimatedImage spinnerSignIn;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.LinkLabel linkSignUp;
		private System.ComponentModel.BackgroundWorker checkForExpiredPasswordWorker;
		private System.Windows.Forms.CheckBox chkMapOutlookAccount;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem clearRememberedUsersToolStripMenuItem;
		private AnimatedImage spinnerCheckUsername;
    }
}
