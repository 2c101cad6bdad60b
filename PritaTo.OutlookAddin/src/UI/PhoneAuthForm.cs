/*
 * Collects a phone verification code for a protected message. The caller fills the properties
 * before showing the form, and OnLoad turns them into text, a radio choice and an initial enabled
 * state. Send Code runs the service call on a background task and returns the result to the UI
 * thread through RunOnForm into CodeSent, which stores the returned reference in _reference.
 * btnOk_Click finishes only once _reference is set and a non-blank code is typed, and writes
 * PhoneAuth and VerificationMethod back for the caller.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.MessageContracts;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Phone verification of a message recipient. "Send Code" asks the server (Users/VerifyPhoneBegin)
    /// to text or call the phone the message names; the user types the code and the form closes with
    /// OK, PhoneAuth holding the verification reference and the code. A PhoneAuth passed in keeps
    /// its reference, so a wrong code can be typed again without sending a new one.
    /// </summary>
    public class PhoneAuthForm : Form
    {
        private Label lblIntro;
        private Label lblPhone;
        private RadioButton radioText;
        private RadioButton radioVoice;
        private Button btnSendCode;
        private TextBox txtCode;
        private Label lblStatus;

        /// <summary>
        /// The reference from the last successful send, or from a passed-in PhoneAuth. btnOk_Click
        /// refuses to finish while it is empty.
        /// </summary>
        private string _reference;

        public PhoneAuthForm()
        {
            this.Text = Branding.Current.ProductName;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(440, 270);

            this.lblIntro = new Label();
            this.lblIntro.UseMnemonic = false;
            this.lblIntro.Location = new Point(12, 12);
            this.lblIntro.Size = new Size(416, 48);

            this.lblPhone = new Label();
            this.lblPhone.UseMnemonic = false;
            this.lblPhone.Location = new Point(12, 62);
            this.lblPhone.Size = new Size(416, 20);

            this.radioText = new RadioButton();
            this.radioText.AutoSize = true;
            this.radioText.Location = new Point(15, 86);
            this.radioText.Text = "&Text message";

            this.radioVoice = new RadioButton();
            this.radioVoice.AutoSize = true;
            this.radioVoice.Location = new Point(140, 86);
            this.radioVoice.Text = "&Voice call";

            this.btnSendCode = new Button();
            this.btnSendCode.Text = "&Send Code";
            this.btnSendCode.Location = new Point(328, 82);
            this.btnSendCode.Size = new Size(100, 25);
            this.btnSendCode.Click += new EventHandler(this.btnSendCode_Click);

            Label lblCode = new Label();
            lblCode.AutoSize = true;
            lblCode.Location = new Point(12, 127);
            lblCode.Text = "&Code:";

            this.txtCode = new TextBox();
            this.txtCode.Name = "txtCode";
            this.txtCode.Location = new Point(70, 124);
            this.txtCode.Size = new Size(150, 20);
            // Stays disabled until a reference exists, set either by OnLoad or by CodeSent, so no
            // code can be typed before one was requested.
            this.txtCode.Enabled = false;

            this.lblStatus = new Label();
            this.lblStatus.Location = new Point(12, 156);
            this.lblStatus.Size = new Size(416, 64);

            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Location = new Point(272, 232);
            btnOk.Size = new Size(75, 25);
            btnOk.Click += new EventHandler(this.btnOk_Click);

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(353, 232);
            btnCancel.Size = new Size(75, 25);
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { this.lblIntro, this.lblPhone, this.radioText, this.radioVoice, this.btnSendCode, lblCode, this.txtCode, this.lblStatus, btnOk, btnCancel });
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        public User Sender { get; set; }

        public Uri ServiceUrl { get; set; }

        public PhoneNumber PhoneNumber { get; set; }

        /// <summary>
        /// An error from an earlier attempt; if set, OnLoad shows its user message in red.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// On input, a previous verification whose Reference is reused. After OK, a new PhoneAuth
        /// holding that reference and the trimmed code.
        /// </summary>
        public PhoneAuth PhoneAuth { get; set; }

        /// <summary>
        /// On input, VoiceOTP selects the voice option and any other value selects text. After OK,
        /// it holds the method selected at that moment.
        /// </summary>
        public PhoneVerificationMethod VerificationMethod { get; set; }

        public string RecipientEmailAddress { get; set; }

        public string MessageID { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            // Each missing value falls back to generic wording. With Sender and
            // RecipientEmailAddress both null, the text reads "The sender requires you to verify
            // by phone...".
            string sender = this.Sender != null ? this.Sender.DisplayNameAndAddress() : "The sender";
            this.lblIntro.Text = sender + " requires " + (this.RecipientEmailAddress ?? "you") +
                " to verify by phone to view this message. A verification code will be sent to the phone below.";

            // An empty formatted number counts as no number, so the label never ends with a bare
            // "Phone: ".
            string phone = this.PhoneNumber != null ? StringFormatters.FormatPhoneNumber(this.PhoneNumber) : "";
            this.lblPhone.Text = "Phone: " + (phone.Length > 0 ? phone : "the number the sender gave");

            this.radioVoice.Checked = this.VerificationMethod == PhoneVerificationMethod.VoiceOTP;
            // Exactly one option is checked: text is the complement of voice.
            this.radioText.Checked = !this.radioVoice.Checked;

            // A passed-in reference lets the user retry a code without a new send, so the code box
            // is enabled at once and the button offers to resend.
            if (this.PhoneAuth != null && !string.IsNullOrEmpty(this.PhoneAuth.Reference))
            {
                this._reference = this.PhoneAuth.Reference;
                this.txtCode.Enabled = true;
                this.btnSendCode.Text = "Re&send Code";
            }

            if (this.Error != null)
            {
                bool log;
                // Only the user-facing message is shown here; unlike CodeSent, this path does not
                // log the error.
                this.ShowStatus(ErrorHandling.GetUserErrorMessage(this.Error, out log), true);
            }

            base.OnLoad(e);
            // Set after base.OnLoad, so focus lands on the code box when a reference exists and on
            // the send button otherwise.
            this.ActiveControl = this.txtCode.Enabled ? (Control)this.txtCode : this.btnSendCode;
        }

        private PhoneVerificationMethod SelectedMethod
        {
            get { return this.radioVoice.Checked ? PhoneVerificationMethod.VoiceOTP : PhoneVerificationMethod.TextOTP; }
        }

        private void btnSendCode_Click(object sender, EventArgs e)
        {
            VerifyPhoneBeginRequest request = new VerifyPhoneBeginRequest();
            request.MessageID = this.MessageID;
            request.PhoneNumber = this.PhoneNumber;
            request.Method = this.SelectedMethod;
            request.AllowNonRegistered = true;

            // Property values are copied into locals on the UI thread, so the background task
            // never reads form properties across threads.
            Uri serviceUrl = this.ServiceUrl;
            string username = this.RecipientEmailAddress;

            // Disabled so a second request cannot start while one is running; CodeSent re-enables
            // it after both success and failure.
            this.btnSendCode.Enabled = false;
            this.ShowStatus("Sending code...", false);

            // Runs the service call on a thread-pool thread so the dialog stays responsive. The
            // client wrapper is disposed before the result is handed back.
            Task.Factory.StartNew(delegate()
            {
                VerifyPhoneBeginResponse response = null;
                Exception error = null;
                try
                {
                    using (PritaToClientWrapper pt = new PritaToClientWrapper(serviceUrl, username, false))
                    {
                        response = pt.Users.VerifyPhoneBegin(request);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is captured rather than rethrown, because a throw inside the
                    // task would not reach the user; CodeSent reports it instead.
                    error = ex;
                }

                // The result is posted back through BeginInvoke, because controls may only be
                // touched from the thread that created them.
                this.RunOnForm(delegate()
                {
                    this.CodeSent(response, error);
                });
            });
        }

        private void CodeSent(VerifyPhoneBeginResponse response, Exception error)
        {
            this.btnSendCode.Enabled = true;

            if (error != null)
            {
                // A failed send is logged and then shown in red. _reference is left unchanged, so
                // a code from an earlier successful send still works.
                ErrorHandling.Log(error, true);
                bool log;
                this.ShowStatus(ErrorHandling.GetUserErrorMessage(error, out log), true);
                return;
            }

            // A successful resend replaces _reference, so OK pairs the typed code with the newest
            // reference.
            this._reference = response.VerificationReference;
            this.btnSendCode.Text = "Re&send Code";
            this.txtCode.Enabled = true;
            this.txtCode.Focus();

            // Prefers the number the server resolved and falls back to the one passed in. If
            // neither yields text, the message leaves out the " to ..." part.
            PhoneNumber sentTo = response.ResolvedPhoneNumber ?? this.PhoneNumber;
            string phone = sentTo != null ? StringFormatters.FormatPhoneNumber(sentTo) : "";
            this.ShowStatus("A code was sent" + (phone.Length > 0 ? " to " + phone : "") + ". Enter it above and click OK.", false);
        }

        /// <summary>
        /// Posts the callback only while the form still has a live handle.
        /// InvalidOperationException can still arise if the handle goes away between the check and
        /// BeginInvoke, and it is swallowed.
        /// </summary>
        private void RunOnForm(Action action)
        {
            try
            {
                if (!this.IsDisposed && this.IsHandleCreated)
                {
                    this.BeginInvoke(action);
                }
            }
            catch (InvalidOperationException)
            {
                // the form was closed while the code was being sent
            }
        }

        private void ShowStatus(string text, bool error)
        {
            // Errors are drawn in red; any other message reverts to the form's own text colour, so
            // a later success does not stay red.
            this.lblStatus.ForeColor = error ? Color.Red : this.ForeColor;
            this.lblStatus.Text = text;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Checked before the code, so the user is pointed to Send Code first.
            if (string.IsNullOrEmpty(this._reference))
            {
                this.ShowStatus("Click Send Code to receive a verification code first.", true);
                this.btnSendCode.Focus();
                return;
            }

            // Trimming lets a pasted code with surrounding spaces count, while an entry of only
            // spaces counts as empty.
            string code = this.txtCode.Text.Trim();
            if (code.Length == 0)
            {
                this.ShowStatus("Please enter the code you received.", true);
                this.txtCode.Focus();
                return;
            }

            // A fresh PhoneAuth is built rather than the one passed in being modified.
            this.PhoneAuth = new PhoneAuth() { Reference = this._reference, Code = code };
            // Records the radio choice at OK time, which can differ from the method used for the
            // last send if the user switched afterwards.
            this.VerificationMethod = this.SelectedMethod;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
