/*
 * Builds a resizable form on which the user sets each recipient's verification before a protected
 * message is sent, and links the user to a controller through events. The SendMessageHelper passed
 * in supplies the policy, contacts and recipients. ShowResolvedPolicy builds one
 * BasicAuthInputControl per recipient, keeping _authControls and _authRecipients aligned by index.
 * btnSend_Click checks the controls, writes the recipients back to the helper and raises
 * SendMessage; the controller then drives ShowProgress, ShowValidationFault and EnableControls. A
 * cancel from the button or from closing raises Cancel, whose listener may hold the form open
 * while the work stops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows.Forms;

using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;

namespace PritaTo.OutlookAddin.UI
{
    /// <summary>
    /// Shown when the server refuses a protected message as it stands. Lists each recipient with
    /// the ways he or she may verify (BasicAuthInputControl); Send puts the chosen recipients into
    /// the helper and raises SendMessage, a further validation fault marks the fields it names, and
    /// Cancel or closing raises Cancel. The controller closes the form when the send ends.
    /// </summary>
    public class SendForm : Form
    {
        /// <summary>
        /// _sendMessageHelper is the helper passed in. _resolvedSendMessageHelper stays null until
        /// the first accepted Send and then refers to that same object.
        /// </summary>
        private readonly SendMessageHelper _sendMessageHelper;
        private SendMessageHelper _resolvedSendMessageHelper;

        /// <summary>
        /// _authControls[i] and _authRecipients[i] describe the same recipient; btnSend_Click
        /// relies on this pairing to copy the display name and notification flags back.
        /// </summary>
        private readonly List<BasicAuthInputControl> _authControls = new List<BasicAuthInputControl>();
        private readonly List<Recipient> _authRecipients = new List<Recipient>();
        /// <summary>
        /// Becomes true once the recipient controls are built, which happens at most once; Send
        /// stays disabled while it is false.
        /// </summary>
        private bool _recipientsShown;
        /// <summary>
        /// The owner passed to Show, kept so OnFormClosed can bring it to the foreground.
        /// </summary>
        private IWin32Window _parent;

        private Label lblPolicy;
        private Label lblError;
        private FlowLayoutPanel pnlRecipients;
        private Label lblStatus;
        private ProgressBar progressBar;
        private Button btnSend;
        private Button btnCancel;

        /// <summary>
        /// A listener sets Cancel on the args to keep the form open while a running send stops.
        /// </summary>
        public event CancelEventHandler Cancel;
        public event EventHandler SendMessage;

        public SendForm(SendMessageHelper sendMessageHelper)
        {
            this._sendMessageHelper = sendMessageHelper;

            this.Text = "Send Protected Message - " + Branding.Current.ProductName;
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(540, 460);
            this.MinimumSize = new Size(400, 300);

            Panel pnlTop = new Panel();
            pnlTop.Size = new Size(540, 78);
            pnlTop.Dock = DockStyle.Top;

            this.lblPolicy = new Label();
            this.lblPolicy.UseMnemonic = false;
            this.lblPolicy.AutoEllipsis = true;
            this.lblPolicy.Location = new Point(12, 10);
            this.lblPolicy.Size = new Size(516, 18);
            this.lblPolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblPolicy.Font = new Font(this.Font, FontStyle.Bold);

            Label lblIntro = new Label();
            lblIntro.Location = new Point(12, 30);
            lblIntro.Size = new Size(516, 18);
            lblIntro.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblIntro.Text = "Choose how each recipient will verify his or her identity, then click Send.";

            this.lblError = new Label();
            this.lblError.UseMnemonic = false;
            this.lblError.ForeColor = Color.Red;
            this.lblError.Location = new Point(12, 50);
            this.lblError.Size = new Size(516, 26);
            this.lblError.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            pnlTop.Controls.AddRange(new Control[] { this.lblPolicy, lblIntro, this.lblError });

            this.pnlRecipients = new FlowLayoutPanel();
            this.pnlRecipients.Dock = DockStyle.Fill;
            this.pnlRecipients.FlowDirection = FlowDirection.TopDown;
            this.pnlRecipients.WrapContents = false;
            this.pnlRecipients.AutoScroll = true;
            this.pnlRecipients.BackColor = SystemColors.Window;
            this.pnlRecipients.BorderStyle = BorderStyle.FixedSingle;
            // Starts disabled, like Send, until EnableControls(true) runs after the policy has
            // resolved.
            this.pnlRecipients.Enabled = false;

            Panel pnlBottom = new Panel();
            pnlBottom.Size = new Size(540, 64);
            pnlBottom.Dock = DockStyle.Bottom;

            this.lblStatus = new Label();
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.Location = new Point(12, 8);
            this.lblStatus.Size = new Size(516, 18);
            this.lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.progressBar = new ProgressBar();
            this.progressBar.Location = new Point(12, 32);
            this.progressBar.Size = new Size(340, 18);
            this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Progress is scaled to 0..1000, so long totals still fit the int range of
            // ProgressBar.Value.
            this.progressBar.Maximum = 1000;
            this.progressBar.Visible = false;

            this.btnSend = new Button();
            this.btnSend.Text = "&Send";
            this.btnSend.Location = new Point(372, 29);
            this.btnSend.Size = new Size(75, 25);
            this.btnSend.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSend.Enabled = false;
            this.btnSend.Click += new EventHandler(this.btnSend_Click);

            this.btnCancel = new Button();
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Location = new Point(453, 29);
            this.btnCancel.Size = new Size(75, 25);
            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            pnlBottom.Controls.AddRange(new Control[] { this.lblStatus, this.progressBar, this.btnSend, this.btnCancel });

            // The fill panel is added first, so the docked top and bottom panels are laid out
            // before it.
            this.Controls.Add(this.pnlRecipients);
            this.Controls.Add(pnlTop);
            this.Controls.Add(pnlBottom);
            // Enter presses Send and Escape presses Cancel, both through the same click handlers
            // as the buttons.
            this.AcceptButton = this.btnSend;
            this.CancelButton = this.btnCancel;
        }

        /// <summary>
        /// The helper with the recipients as the user last set them; read by the worker that sends.
        /// </summary>
        public SendMessageHelper ResolvedSendMessageHelper
        {
            get { return this._resolvedSendMessageHelper; }
        }

        public bool ForceActivateParentOnClose { get; set; }

        /// <summary>
        /// new hides Form.Show(owner) so the owner is remembered; a call made through a plain Form
        /// reference reaches the base method and skips this.
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            this._parent = owner;
            base.Show(owner);
        }

        /// <summary>
        /// Shows the policy and the recipients once the helper has resolved; before that it does
        /// nothing, and EnableControls(true) does it after the resolve.
        /// </summary>
        public void ShowResolvedPolicy()
        {
            MessagePolicy policy;
            try
            {
                // The getter throwing InvalidOperationException is taken to mean the policy has
                // not resolved yet.
                policy = this._sendMessageHelper.MessagePolicy;
            }
            catch (InvalidOperationException)
            {
                return;
            }

            string name = policy.Name;
            // The policy name falls back to its label's default value. If both are empty, the
            // label is cleared rather than showing a bare prefix.
            if (string.IsNullOrEmpty(name) && policy.LabelDefault != null)
            {
                name = policy.LabelDefault.Value;
            }
            this.lblPolicy.Text = string.IsNullOrEmpty(name) ? "" : "Message policy: " + name;

            // Recipients are built only once; later calls refresh just the policy label, so
            // choices already made in the controls are kept.
            if (!this._recipientsShown)
            {
                this.ShowRecipients(policy);
            }
        }

        public void EnableControls(bool enabled)
        {
            if (enabled)
            {
                // Enabling first tries to build the list, so the Send state below can depend on
                // _recipientsShown, and then clears the progress display.
                this.ShowResolvedPolicy();
                this.ShowProgress(false, "", 0, 0);
            }

            this.pnlRecipients.Enabled = enabled;
            // Even when enabled is true, Send stays off until recipient controls exist.
            this.btnSend.Enabled = enabled && this._recipientsShown;

            if (enabled)
            {
                // Focus goes to the first recipient control, if any, so the user can start typing
                // at once.
                BasicAuthInputControl first = this._authControls.FirstOrDefault();
                if (first != null)
                {
                    first.Focus();
                }
            }
        }

        public void ShowProgress(bool working, string caption, long progress, long total)
        {
            this.lblStatus.Text = caption;
            this.progressBar.Visible = working;
            if (working)
            {
                if (total > 0)
                {
                    this.progressBar.Style = ProgressBarStyle.Continuous;
                    // Example: progress 3,000,000 of total 12,000,000 gives 3,000,000 * 1000 /
                    // 12,000,000 = 250, a quarter bar. The result is clamped to 0..1000 in case
                    // progress exceeds total.
                    this.progressBar.Value = (int)Math.Max(0, Math.Min(1000, progress * 1000 / total));
                }
                else
                {
                    // A total of 0 or less means the size is unknown, so a marquee shows activity
                    // without a value.
                    this.progressBar.Style = ProgressBarStyle.Marquee;
                }
            }
            else if (this._resolvedSendMessageHelper != null && this.btnCancel.Enabled)
            {
                // A send that failed leaves the form open; the user may change and send again.
                this.pnlRecipients.Enabled = true;
                // The condition limits this to after a Send and while no cancel is pending,
                // because RaiseCancel disables btnCancel.
                this.btnSend.Enabled = this._recipientsShown;
            }
        }

        /// <summary>
        /// Marks the fields the fault names. A parameter naming a recipient's address goes to that
        /// recipient (e.g. "Recipients/bob@example.com/PhoneNumber"); any other goes above the list.
        /// May be called from any thread.
        /// </summary>
        public void ShowValidationFault(FaultException<ValidationFault> fault)
        {
            // Fault handling may run on a worker thread. The call is re-posted to the UI thread,
            // and this invocation returns at once.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<FaultException<ValidationFault>>(this.ShowValidationFault), fault);
                return;
            }

            // The form may have closed between the posting and the run.
            if (this.IsDisposed)
            {
                return;
            }

            // Old marks are cleared so that only this fault's errors remain.
            this.ClearErrors();

            // A fault without details becomes one general error carrying the exception's message.
            List<ValidationError> errors = fault.Detail != null && fault.Detail.Errors != null ? fault.Detail.Errors : new List<ValidationError>();
            if (errors.Count == 0)
            {
                this.AddGeneralError(fault.Message);
            }

            BasicAuthInputControl firstMarked = null;
            foreach (ValidationError error in errors)
            {
                string parameter = error.Parameter ?? "";
                // Matching is by substring, ignoring case, so the first control in list order
                // whose address occurs anywhere in the parameter is used.
                BasicAuthInputControl control = this._authControls.FirstOrDefault(c => !string.IsNullOrEmpty(c.EmailAddress)
                    && parameter.IndexOf(c.EmailAddress, StringComparison.OrdinalIgnoreCase) >= 0);

                if (control == null)
                {
                    this.AddGeneralError(error.Message);
                    continue;
                }

                // Points just past the matched address. If the address is 15 characters long and
                // starts at index 11, at is 26 and the remainder goes to GetFieldKey.
                int at = parameter.IndexOf(control.EmailAddress, StringComparison.OrdinalIgnoreCase) + control.EmailAddress.Length;
                control.ShowError(GetFieldKey(parameter.Substring(at)), error.Message);
                if (firstMarked == null)
                {
                    firstMarked = control;
                }
            }

            // Re-enables the list and Send so the user can correct the marked fields and send
            // again.
            this.EnableControls(true);
            if (firstMarked != null)
            {
                // Scrolls and focuses only the first marked recipient, even when several were
                // marked.
                this.pnlRecipients.ScrollControlIntoView(firstMarked);
                firstMarked.Focus();
            }
        }

        /// <summary>
        /// Turns the rest of a parameter after the address into the key BasicAuthInputControl
        /// knows: "]/SharedSecret/Password" becomes "Answer", "/PhoneNumber/Number" stays
        /// "PhoneNumber/Number".
        /// </summary>
        private static string GetFieldKey(string rest)
        {
            // Splitting on these separators and dropping empty entries makes
            // ".SharedSecret.Password" and "/SharedSecret/Password" give the same parts,
            // SharedSecret and Password.
            string[] parts = rest.Split(new char[] { '/', '.', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] == "Password")
                {
                    // Password is renamed Answer, the key BasicAuthInputControl uses for that
                    // field.
                    parts[i] = "Answer";
                }

                if (parts[i] == "Question" || parts[i] == "Answer" || parts[i] == "PhoneNumber")
                {
                    // Everything from the first known field onward is kept and any leading segment
                    // is dropped, so the parts SharedSecret and Answer yield "Answer".
                    return string.Join("/", parts, i, parts.Length - i);
                }
            }
            // With no known field, all parts are returned joined by "/", so "/Foo.Bar" gives
            // "Foo/Bar".
            return string.Join("/", parts);
        }

        private void ShowRecipients(MessagePolicy policy)
        {
            List<Contact> contacts = this._sendMessageHelper.Contacts;
            // A null recipient list produces an empty panel, yet the recipients still count as
            // shown.
            List<Recipient> recipients = this._sendMessageHelper.Recipients ?? new List<Recipient>();

            // Layout is suspended so that the panel relays out once after all controls are added,
            // not once per control.
            this.pnlRecipients.SuspendLayout();
            foreach (Recipient recipient in recipients)
            {
                Contact contact = BuildContact(policy, contacts, recipient);
                BasicAuthInputControl control = new BasicAuthInputControl(policy, contact, recipient.RecipientType);
                // A zero margin stacks the controls edge to edge in the top-down flow.
                control.Margin = new Padding(0);
                this._authControls.Add(control);
                this._authRecipients.Add(recipient);
                this.pnlRecipients.Controls.Add(control);
            }
            this.pnlRecipients.ResumeLayout(true);

            this._recipientsShown = true;
        }

        /// <summary>
        /// The recipient's contact as the server knows it, or one made from the policy: its options,
        /// every method when it is adjustable without options, else its default. A shared secret
        /// needs the policy's question list.
        /// </summary>
        private static Contact BuildContact(MessagePolicy policy, List<Contact> contacts, Recipient recipient)
        {
            // Contacts are matched to the recipient by e-mail address ignoring case, and the first
            // match is used.
            Contact known = contacts == null ? null : contacts.FirstOrDefault(c => c.User != null
                && string.Equals(c.User.EmailAddress, recipient.EmailAddress, StringComparison.OrdinalIgnoreCase));

            List<RecipientAuthMethod> methods;
            // Source of the offered methods, in order: the known contact's list, then the policy's
            // options, then all methods if the policy is adjustable, else the single default.
            if (known != null && known.AvailableAuthMethods != null)
            {
                methods = new List<RecipientAuthMethod>(known.AvailableAuthMethods);
            }
            else if (policy.RecipientAuthMethod != null && policy.RecipientAuthMethod.Options != null)
            {
                methods = new List<RecipientAuthMethod>(policy.RecipientAuthMethod.Options);
            }
            else if (policy.RecipientAuthMethod != null && policy.RecipientAuthMethod.Adjustable == true)
            {
                methods = new List<RecipientAuthMethod>() { RecipientAuthMethod.RegisteredCredential, RecipientAuthMethod.SharedSecret, RecipientAuthMethod.Phone, RecipientAuthMethod.None };
            }
            else
            {
                methods = new List<RecipientAuthMethod>();
                // With no policy setting at all, RegisteredCredential is the only method.
                methods.Add(policy.RecipientAuthMethod != null ? policy.RecipientAuthMethod.DefaultValue : RecipientAuthMethod.RegisteredCredential);
            }

            // SharedSecret is dropped whenever the policy has no question options, even from a
            // known contact's own list.
            if (policy.Question == null || policy.Question.Options == null)
            {
                methods.Remove(RecipientAuthMethod.SharedSecret);
            }
            // If that removal empties the list, for example a policy whose only method was
            // SharedSecret, RegisteredCredential is added so the control always has a method.
            if (methods.Count == 0)
            {
                methods.Add(RecipientAuthMethod.RegisteredCredential);
            }

            // The default is the first non-null of the recipient's required method, the contact's
            // default and the policy's default. If that value is not in methods, methods[0] is
            // used instead; with methods Phone and None and a required SharedSecret, the result is
            // Phone.
            RecipientAuthMethod? defaultMethod = recipient.RequiredAuthMethod;
            if (defaultMethod == null && known != null)
            {
                defaultMethod = known.DefaultAuthMethod;
            }
            if (defaultMethod == null && policy.RecipientAuthMethod != null)
            {
                defaultMethod = policy.RecipientAuthMethod.DefaultValue;
            }
            if (defaultMethod == null || !methods.Contains(defaultMethod.Value))
            {
                defaultMethod = methods[0];
            }

            // A new Contact with its own method list is returned, so the helper's contact keeps
            // its original list.
            Contact contact = new Contact();
            contact.User = known != null && known.User != null ? known.User : new User() { EmailAddress = recipient.EmailAddress, DisplayName = recipient.DisplayName };
            contact.AvailableAuthMethods = methods;
            contact.DefaultAuthMethod = defaultMethod;
            // Values already on the recipient take precedence over the contact's stored defaults.
            contact.DefaultSharedSecret = recipient.SharedSecret ?? (known != null ? known.DefaultSharedSecret : null);
            contact.DefaultPhoneNumber = recipient.PhoneNumber ?? (known != null ? known.DefaultPhoneNumber : null);
            return contact;
        }

        private void ClearErrors()
        {
            this.lblError.Text = "";
            foreach (BasicAuthInputControl control in this._authControls)
            {
                control.ClearErrors();
            }
        }

        private void AddGeneralError(string message)
        {
            // Messages accumulate, one per line.
            this.lblError.Text = string.IsNullOrEmpty(this.lblError.Text) ? message : this.lblError.Text + "\n" + message;
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            this.ClearErrors();

            List<Recipient> recipients = new List<Recipient>();
            BasicAuthInputControl incomplete = null;
            for (int i = 0; i < this._authControls.Count; i++)
            {
                BasicAuthInputControl control = this._authControls[i];
                Recipient original = this._authRecipients[i];
                // ResolvedRecipient reflects the user's choices; the display name and notification
                // flags come from the original recipient at the same index.
                Recipient recipient = control.ResolvedRecipient;
                recipient.DisplayName = original.DisplayName;
                recipient.NotifyOnReceipt = original.NotifyOnReceipt;
                recipient.NotifyOnNonReceipt = original.NotifyOnNonReceipt;

                // Only a clear-text shared secret with an empty answer is flagged; other hash
                // types are not checked here.
                if (recipient.RequiredAuthMethod == RecipientAuthMethod.SharedSecret
                    && recipient.SharedSecret.HashType == PasswordHashType.ClearText
                    && string.IsNullOrEmpty(recipient.SharedSecret.Password))
                {
                    control.ShowError("Answer", "Please enter the answer to the question.");
                    // Every incomplete control is marked, but only the first one is scrolled into
                    // view.
                    incomplete = incomplete ?? control;
                }
                else if (recipient.RequiredAuthMethod == RecipientAuthMethod.Phone
                    && string.IsNullOrWhiteSpace(recipient.PhoneNumber.Number))
                {
                    control.ShowError("PhoneNumber", "Please enter a phone number.");
                    incomplete = incomplete ?? control;
                }

                // Recipients are collected even when incomplete; the list is discarded if any of
                // them is.
                recipients.Add(recipient);
            }

            if (incomplete != null)
            {
                this.pnlRecipients.ScrollControlIntoView(incomplete);
                return;
            }

            // The helper's recipients are replaced only when all of them pass. The same helper
            // then becomes ResolvedSendMessageHelper, which also lets ShowProgress(false)
            // re-enable the form after a failed send.
            this._sendMessageHelper.Recipients = recipients;
            this._resolvedSendMessageHelper = this._sendMessageHelper;

            // Controls are disabled before SendMessage is raised, so the user cannot change
            // recipients or press Send twice while the listener works.
            this.EnableControls(false);
            this.ShowProgress(true, "Sending...", 0, 0);

            if (this.SendMessage != null)
            {
                this.SendMessage(this, EventArgs.Empty);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes only if no listener held the form open and the form is still showing, since a
            // listener may already have closed it.
            if (this.RaiseCancel() && !this.IsDisposed && this.Visible)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// Returns false when the listener asks the form to stay open until the upload stops.
        /// </summary>
        private bool RaiseCancel()
        {
            CancelEventArgs args = new CancelEventArgs();
            if (this.Cancel != null)
            {
                this.Cancel(this, args);
            }

            // A held cancel disables Cancel. That also makes OnFormClosing refuse further user
            // closes and stops ShowProgress(false) from re-enabling the form.
            if (args.Cancel && !this.IsDisposed)
            {
                this.btnCancel.Enabled = false;
                this.EnableControls(false);
                this.ShowProgress(true, "Cancelling...", 0, 0);
            }
            return !args.Cancel;
        }

        /// <summary>
        /// The controller sets DialogResult before it closes the form; a close without one comes
        /// from the user and counts as Cancel.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only user closes without a DialogResult are handled here. While a cancel is pending,
            // shown by a disabled Cancel button, the close is refused without raising Cancel
            // again.
            if (this.DialogResult == DialogResult.None && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = !this.btnCancel.Enabled || !this.RaiseCancel();
            }

            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (this.ForceActivateParentOnClose && this._parent != null)
            {
                // Brings the owner window back to the foreground after this form closes, when the
                // controller asked for that.
                SetForegroundWindow(this._parent.Handle);
            }
        }

        /// <summary>
        /// Win32 SetForegroundWindow from user32, with its BOOL result marshalled as a .NET bool.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
