/*
 * Builds a fixed-size dialog in code that shows an attachment's name and formatted size and asks
 * whether to open or save it. Open and Save both go through Finish, which stores the choice in
 * ActionRequested, sets the result to OK and closes the form. Cancel ends the dialog through its
 * button's DialogResult alone, without touching ActionRequested. The caller reads ActionRequested
 * and OpenAfterSave only after an OK result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin.UI
{
    /// <summary>
    /// Asks whether an attachment is to be opened or saved. Closes with OK and the chosen action,
    /// or with Cancel.
    /// </summary>
    public class OpenAttachmentForm : Form
    {
        /// <summary>
        /// The choice made with the Open or Save button; Cancel has no member here and shows only
        /// in DialogResult.
        /// </summary>
        public enum RequestedAction
        {
            Open,
            Save
        }

        private CheckBox chkOpenAfterSave;

        /// <summary>
        /// name is shown as given; size is passed to StringFormatters.DisplayFileSize for its
        /// display text.
        /// </summary>
        public OpenAttachmentForm(string name, long size)
        {
            this.Text = Branding.Current.ProductName;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(420, 170);

            Label lblQuestion = new Label();
            lblQuestion.AutoSize = true;
            lblQuestion.Location = new Point(12, 12);
            lblQuestion.Text = "Do you want to open or save this file?";

            Label lblName = new Label();
            lblName.AutoEllipsis = true;
            // With mnemonics off, an ampersand in the file name is drawn literally instead of
            // underlining the next letter.
            lblName.UseMnemonic = false;
            lblName.Location = new Point(12, 40);
            lblName.Size = new Size(396, 18);
            lblName.Font = new Font(this.Font, FontStyle.Bold);
            lblName.Text = name;

            Label lblSize = new Label();
            lblSize.AutoSize = true;
            lblSize.Location = new Point(12, 62);
            lblSize.Text = "Size: " + StringFormatters.DisplayFileSize(size);

            this.chkOpenAfterSave = new CheckBox();
            this.chkOpenAfterSave.AutoSize = true;
            this.chkOpenAfterSave.Location = new Point(12, 92);
            this.chkOpenAfterSave.Text = "Open the file after saving it";

            Button btnOpen = new Button();
            btnOpen.Text = "&Open";
            btnOpen.Location = new Point(171, 130);
            btnOpen.Size = new Size(75, 25);
            btnOpen.Click += delegate(object sender, EventArgs e) { this.Finish(RequestedAction.Open); };

            Button btnSave = new Button();
            btnSave.Text = "&Save";
            btnSave.Location = new Point(252, 130);
            btnSave.Size = new Size(75, 25);
            btnSave.Click += delegate(object sender, EventArgs e) { this.Finish(RequestedAction.Save); };

            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(333, 130);
            btnCancel.Size = new Size(75, 25);
            btnCancel.DialogResult = DialogResult.Cancel;

            this.Controls.AddRange(new Control[] { lblQuestion, lblName, lblSize, this.chkOpenAfterSave, btnOpen, btnSave, btnCancel });
            // Enter presses Open and Escape presses Cancel, so a bare Enter opens the file rather
            // than saving it.
            this.AcceptButton = btnOpen;
            this.CancelButton = btnCancel;
        }

        /// <summary>
        /// Keeps its default, Open, unless Finish sets it, so after Cancel it still reads Open and
        /// must be ignored.
        /// </summary>
        public RequestedAction ActionRequested { get; private set; }

        /// <summary>
        /// Whether a saved file is to be opened afterwards; only meaningful with Save.
        /// </summary>
        public bool OpenAfterSave
        {
            get { return this.chkOpenAfterSave.Checked; }
        }

        private void Finish(RequestedAction action)
        {
            this.ActionRequested = action;
            // On a modal form, setting DialogResult already ends ShowDialog; Close also ends a
            // form shown modelessly.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
