/*
 * A modal dialog that shows the recipient the sender's question and collects a typed answer. The
 * caller sets Sender, RecipientEmailAddress, Question and, on a retry, Error before showing it.
 * OnLoad turns those into label text, so values set after the form has loaded do not reach the
 * screen. OK closes with DialogResult.OK only once the answer box is non-empty, while Cancel or
 * Escape close with Cancel, and the caller then reads Answer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Asks the recipient the sender's question. Closes with OK and the typed Answer, or Cancel.
    /// Error, when set, is the failure of the previous attempt and is shown above the answer.
    /// </summary>
    public class SharedSecretForm : Form
    {
        private Label lblIntro;
        private Label lblQuestion;
        /// <summary>
        /// One label serves two messages: the failure passed in through Error, and the prompt
        /// btnOk_Click shows for an empty answer, which replaces it.
        /// </summary>
        private Label lblError;
        private TextBox txtAnswer;

        public SharedSecretForm()
        {
            this.Text = Branding.Current.ProductName;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(440, 230);

            this.lblIntro = new Label();
            // With mnemonics off, an '&' in the sender's name shows as typed instead of being
            // taken as an access key and hidden.
            this.lblIntro.UseMnemonic = false;
            this.lblIntro.Location = new Point(12, 12);
            this.lblIntro.Size = new Size(416, 48);

            this.lblQuestion = new Label();
            // The question text comes from the sender, so an '&' in it must also show literally.
            this.lblQuestion.UseMnemonic = false;
            this.lblQuestion.Location = new Point(12, 66);
            this.lblQuestion.Size = new Size(416, 34);
            this.lblQuestion.Font = new Font(this.Font, FontStyle.Bold);

            Label lblAnswer = new Label();
            lblAnswer.AutoSize = true;
            lblAnswer.Location = new Point(12, 109);
            // Alt+A moves focus past the label to the next control in tab order, which the
            // AddRange order below makes txtAnswer.
            lblAnswer.Text = "&Answer:";

            this.txtAnswer = new TextBox();
            this.txtAnswer.Name = "txtAnswer";
            this.txtAnswer.Location = new Point(70, 106);
            this.txtAnswer.Size = new Size(358, 20);

            this.lblError = new Label();
            this.lblError.ForeColor = Color.Red;
            this.lblError.Location = new Point(12, 134);
            this.lblError.Size = new Size(416, 48);
            this.lblError.Visible = false;

            Button btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Location = new Point(272, 192);
            btnOk.Size = new Size(75, 25);
            btnOk.Click += new EventHandler(this.btnOk_Click);

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(353, 192);
            btnCancel.Size = new Size(75, 25);
            // Clicking Cancel closes the modal form with Cancel without a handler, and
            // CancelButton below does the same for Escape. OK has no DialogResult, so its handler
            // can refuse an empty answer.
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { this.lblIntro, this.lblQuestion, lblAnswer, this.txtAnswer, this.lblError, btnOk, btnCancel });
            // Enter also runs btnOk_Click, so the empty-answer check applies to it too.
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        public User Sender { get; set; }

        public Uri ServiceUrl { get; set; }

        public string Question { get; set; }

        public Exception Error { get; set; }

        public string RecipientEmailAddress { get; set; }

        public string Answer
        {
            // The text is read live from the box, untrimmed.
            get { return this.txtAnswer.Text; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // With Sender and RecipientEmailAddress both null, the intro reads "The sender
            // requires you to answer the following question to view this message."
            string sender = this.Sender != null ? this.Sender.DisplayNameAndAddress() : "The sender";
            this.lblIntro.Text = sender + " requires " + (this.RecipientEmailAddress ?? "you") +
                " to answer the following question to view this message.";
            this.lblQuestion.Text = this.Question;

            if (this.Error != null)
            {
                bool log;
                // Only the user-facing message is used here, and the log flag is discarded.
                this.lblError.Text = ErrorHandling.GetUserErrorMessage(this.Error, out log);
                this.lblError.Visible = true;
            }

            base.OnLoad(e);
            // The caret starts in the answer box, so the user can type straight away.
            this.ActiveControl = this.txtAnswer;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Only an empty box is refused, so an answer of spaces goes through as typed.
            if (this.txtAnswer.Text.Length == 0)
            {
                this.lblError.Text = "Please enter the answer.";
                this.lblError.Visible = true;
                this.txtAnswer.Focus();
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
