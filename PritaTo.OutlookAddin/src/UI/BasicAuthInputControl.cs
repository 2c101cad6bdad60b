/*
 * Builds a WinForms panel where the sender chooses how one recipient must prove identity before
 * opening a protected message, and turns that choice into a Recipient. The constructor stores the
 * policy, contact and recipient type, then SetContact fills the labels, shows a radio button per
 * auth method the contact offers, checks the contact's default and loads the shared-secret
 * questions. Checking a radio calls PerformLayout, and the OnLayout override calls
 * UpdatePanelVisibility so only the matching detail panel shows. Callers read ResolvedRecipient
 * after input, and can call ClearErrors and then ShowError per validation key to mark fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.OutlookAddin.UI
{
    public partial class BasicAuthInputControl : UserControl
    {
        /// <summary>
        /// Supplies the question options, default question, customizable flag and answer complexity
        /// rules; read only inside SetContact.
        /// </summary>
        private MessagePolicy _policy;
        /// <summary>
        /// SetContact and ResolvedRecipient read _contact.User without a null check, so a contact
        /// with a User is required there, unlike in EmailAddress.
        /// </summary>
        private Contact _contact;
        private RecipientType _recipientType;

        /// <summary>
        /// Sentinel entry appended to the question list when the policy allows custom questions;
        /// choosing it swaps in CustomQuestionText for editing.
        /// </summary>
        private const string CustomQuestionValue = "Custom...";
        private const string CustomQuestionText = "What is ...?";

        /// <summary>
        /// Placeholder shown in the answer box when the contact's saved secret is a stored answer;
        /// ResolvedRecipient compares the box text to it exactly, so any edit turns the answer into
        /// clear text.
        /// </summary>
        const string STORED_ANSWER = "***** use previous answer *****";
        
        /// <summary>
        /// InitializeComponent must run first because SetContact writes to the controls it creates.
        /// </summary>
        public BasicAuthInputControl(MessagePolicy policy, Contact contact, RecipientType recipientType)
        {
            this.InitializeComponent();

            _policy = policy;
            _contact = contact;
            _recipientType = recipientType;
            this.SetContact();
        }

        public string EmailAddress
        {
            // Yields null instead of throwing when either the contact or its User is missing.
            get { return this._contact == null || this._contact.User == null ? null : this._contact.User.EmailAddress; }
        }

        private void SetContact()
        {
            using (new SuspendDrawing(this))
            {
                this.lblRecipient.Text = StringFormatters.DisplayNameAndAddress(this._contact.User);

                this.lblNamePhone.Text = (!string.IsNullOrEmpty(_contact.User.DisplayName) ? _contact.User.DisplayName : _contact.User.EmailAddress) + "'s phone number:";

                this.radioRegisteredCredentials.Visible = this._contact.AvailableAuthMethods.Contains(RecipientAuthMethod.RegisteredCredential);
                // Checked is set for every radio from DefaultAuthMethod; since all four share
                // flowLayoutPanelMain, checking one clears the others, and if the default matches
                // none, none stays checked.
                this.radioRegisteredCredentials.Checked = this._contact.DefaultAuthMethod == RecipientAuthMethod.RegisteredCredential;

                if (PritaTo.Client.Common.PritaToSettings.CurrentUser.AdvancedLogging)
                {
                    PritaTo.Client.Common.ErrorHandling.Log(this._contact.AvailableAuthMethods.Count() + " AuthMethods - Show auth methods=" + 
                    this._contact.AvailableAuthMethods.Contains(RecipientAuthMethod.SharedSecret).ToString() + " and Default="+ this._contact.DefaultAuthMethod.ToString(), false);
                }
                

                this.radioSharedSecret.Visible = this._contact.AvailableAuthMethods.Contains(RecipientAuthMethod.SharedSecret);
                this.radioSharedSecret.Checked = this._contact.DefaultAuthMethod == RecipientAuthMethod.SharedSecret;

                if (this.radioSharedSecret.Visible)
                {

                    if (PritaTo.Client.Common.PritaToSettings.CurrentUser.AdvancedLogging)
                    {
                        PritaTo.Client.Common.ErrorHandling.Log("Shared Secret is visible.", false);
                
                        this.radioSharedSecret.Show();
                    }

                    // The question list starts with the policy options, adds the contact's
                    // previous question if absent so it can be preselected, and ends with the
                    // custom sentinel when allowed.
                    List<string> questions = new List<string>();
                    questions.AddRange(_policy.Question.Options);
                    string selectedQuestion = _policy.Question.DefaultValue;

                    if (_contact.DefaultSharedSecret != null)
                    {
                        if (!string.IsNullOrEmpty(_contact.DefaultSharedSecret.Question))
                        {
                            selectedQuestion = _contact.DefaultSharedSecret.Question;
                            if (!questions.Contains(selectedQuestion))
                                questions.Add(selectedQuestion);
                        }

                        // A stored answer is not shown; the placeholder stands in so the send path
                        // can ask the server to reuse it.
                        if (_contact.DefaultSharedSecret.HashType == PasswordHashType.StoredAnswer)
                        {
                            txtAnswer.Text = STORED_ANSWER;
                        }
                    }

                    if (_policy.Question.Customizable.GetValueOrDefault())
                    {
                        questions.Add(CustomQuestionValue);
                    }

                    // The answer help icon appears only when the policy has a default complexity
                    // rule; its tooltip is two fixed lines followed by the rules from
                    // DeterminePasswordComplexityTips.
                    if(_policy.SharedSecretAnswerComplexity != null && _policy.SharedSecretAnswerComplexity.DefaultValue != null)
                    {
                        this.answerHelpTip.Visible = true;
                        var tooltip = "The recipient will be required to provide this answer when he or she opens the protected message.\r\n";
                        tooltip += "The answer is not case-sensitive, but must meet the following conditions:\r\n\r\n";
                        tooltip += this.DeterminePasswordComplexityTips(_policy.SharedSecretAnswerComplexity.DefaultValue);
                        toolTip.SetToolTip(this.answerHelpTip, tooltip);
                    }
                    else
                    {
                        this.answerHelpTip.Visible = false;
                    }

                    // DataSource is assigned before SelectedItem so the question to select is
                    // already in the list.
                    this.cbQuestion.DataSource = questions;
                    this.cbQuestion.SelectedItem = selectedQuestion;
                    // A null Customizable counts as not customizable, which locks the box to
                    // DropDownList and blocks typed text.
                    this.cbQuestion.DropDownStyle = _policy.Question.Customizable == null || !_policy.Question.Customizable.Value ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;

                    // Sits inside the shared-secret branch, so the phone box is prefilled only
                    // when the shared-secret option is shown.
                    if (_contact.DefaultPhoneNumber != null)
                    {
                        this.txtPhoneNumber.Text = StringFormatters.FormatPhoneNumber(_contact.DefaultPhoneNumber);
                    }
                }

                if (PritaTo.Client.Common.PritaToSettings.CurrentUser.AdvancedLogging)
                {
                    PritaTo.Client.Common.ErrorHandling.Log("Shared Secret radio is visible:" + this.radioSharedSecret.Visible.ToString() +  " \n FlowLayoutPanelMain is visible:" + this.flowLayoutPanelMain.Visible.ToString() + "\n Processing visiblity",false);
                
                this.flowLayoutPanelMain.Show();
                this.radioSharedSecret.Show();
                }

                this.radioPhone.Visible = this._contact.AvailableAuthMethods.Contains(RecipientAuthMethod.Phone);
                this.radioPhone.Checked = this._contact.DefaultAuthMethod == RecipientAuthMethod.Phone;

                this.radioNone.Visible = this._contact.AvailableAuthMethods.Contains(RecipientAuthMethod.None);
                this.radioNone.Checked = this._contact.DefaultAuthMethod == RecipientAuthMethod.None;

                // Brings the detail panels in line with whichever radio the steps above left
                // checked.
                this.UpdatePanelVisibility();
            }
        }
        /// <summary>
        /// Builds a fresh Recipient on each read by testing the radios in display order; if none is
        /// checked it falls back to RegisteredCredential, and AddToCache is set in every case.
        /// </summary>
        public Recipient ResolvedRecipient
        {
            get
            {
                Recipient recipient = new Recipient();
                recipient.EmailAddress = this._contact.User.EmailAddress;
                recipient.RecipientType = _recipientType;

                if (this.radioRegisteredCredentials.Checked)
                {
                    recipient.RequiredAuthMethod = RecipientAuthMethod.RegisteredCredential;
                }
                else if (this.radioSharedSecret.Checked)
                {
                    recipient.RequiredAuthMethod = RecipientAuthMethod.SharedSecret;
                    recipient.SharedSecret = new PasswordAuth();
                    // Reads Text rather than SelectedItem so a question typed in a customizable
                    // box is captured.
                    recipient.SharedSecret.Question = this.cbQuestion.Text;

                    if(string.Equals(STORED_ANSWER, this.txtAnswer.Text))
                    {
                        recipient.SharedSecret.Password = null;
                        recipient.SharedSecret.HashType = PasswordHashType.StoredAnswer;
                    }
                    else
                    {
                        recipient.SharedSecret.Password = this.txtAnswer.Text;
                        recipient.SharedSecret.HashType = PasswordHashType.ClearText;
                    }
                }
                else if (this.radioPhone.Checked)
                {
                    recipient.RequiredAuthMethod = RecipientAuthMethod.Phone;
                    recipient.PhoneNumber = new PhoneNumber();
                    // The number is sent as typed, without the formatting applied when it was
                    // prefilled.
                    recipient.PhoneNumber.Number = this.txtPhoneNumber.Text;
                }
                else if (this.radioNone.Checked)
                {
                    recipient.RequiredAuthMethod = RecipientAuthMethod.None;
                }
                else
                {
                    recipient.RequiredAuthMethod = RecipientAuthMethod.RegisteredCredential;
                }
                
                recipient.AddToCache = true;

                return recipient;
            }
        }

        /// <summary>
        /// ShowErrorInternal appends to lblError, so call this before each new round of errors; it
        /// also restores the three field labels to the control's own ForeColor.
        /// </summary>
        public void ClearErrors()
        {
            this.lblError.Text = "";
            this.lblError.Visible = false;
            this.lblQuestion.ForeColor = this.ForeColor;
            this.lblAnswer.ForeColor = this.ForeColor;
            this.lblNamePhone.ForeColor = this.ForeColor;
        }
        /// <summary>
        /// Only the part of the key before the first '/' picks the field: e.g. "Answer/Length"
        /// colors lblAnswer and focuses txtAnswer. Unknown keys only add the message. With several
        /// errors, the last call decides focus. Always returns true.
        /// </summary>
        public bool ShowError(string key, string error)
        {
            switch (key.Split('/')[0])
            {
                case "Question":
                    this.ShowErrorInternal(this.lblQuestion, error);
                    this.cbQuestion.Focus();
                    break;

                case "Answer":
                    this.ShowErrorInternal(this.lblAnswer, error);
                    this.txtAnswer.Focus();
                    break;
                    
                case "PhoneNumber":
                    this.ShowErrorInternal(this.lblNamePhone, error);
                    this.txtPhoneNumber.Focus();
                    break;

                default:
                    this.ShowErrorInternal(null, error);
                    break;

            }
            return true;
        }

        /// <summary>
        /// Colors the given field label with lblError's red; a null label adds only the message. A
        /// newline separates it from earlier messages, e.g. two calls give "first\nsecond".
        /// </summary>
        private void ShowErrorInternal(Label label, string error)
        {
            if(label != null)
                label.ForeColor = this.lblError.ForeColor;

            this.lblError.Visible = true;

            if( !string.IsNullOrEmpty(this.lblError.Text))
                this.lblError.Text += "\n";

            this.lblError.Text += error;
        }

        /// <summary>
        /// Hides Control.Focus. Returns true only when focus goes to the text box of a checked
        /// shared-secret or phone option; otherwise it focuses the first visible radio in display
        /// order and returns false.
        /// </summary>
        public new bool Focus()
        {
            if (this.radioSharedSecret.Checked)
            {
                this.txtAnswer.Focus();
                return true; // no other radio buttons focusable currently
            }
            if (this.radioPhone.Checked)
            {
                this.txtPhoneNumber.Focus();
                return true; // no other radio buttons focusable currently
            }
            if (this.radioRegisteredCredentials.Visible)
            {
                this.radioRegisteredCredentials.Focus();
            }
            else
            {
                if (this.radioSharedSecret.Visible)
                {
                    this.radioSharedSecret.Focus();
                }
                else
                {
                    if (this.radioPhone.Visible)
                    {
                        this.radioPhone.Focus();
                    }
                    else
                    {
                        if (this.radioNone.Visible)
                        {
                            this.radioNone.Focus();
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Panel visibility is set before base layout runs so hidden panels take no room when the
        /// flow panel sizes itself.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            this.UpdatePanelVisibility();
            base.OnLayout(e);
        }

        /// <summary>
        /// The radio being unchecked also raises CheckedChanged; acting only on the newly checked
        /// one runs one layout pass per switch.
        /// </summary>
        private void radioSharedSecret_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioSharedSecret.Checked)
                this.PerformLayout();
        }

        private void radioPhone_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioPhone.Checked)
                this.PerformLayout();
        }

        private void radioRegisteredCredentials_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioRegisteredCredentials.Checked)
                this.PerformLayout();
        }

        private void radioNone_CheckedChanged(object sender, EventArgs e)
        {
            if (this.radioNone.Checked)
                this.PerformLayout();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // GetNextControl(this, true) gives the next control in tab order; when it is another
            // of these controls, a separator is drawn on the bottom pixel row, e.g. y = 219 for a
            // height of 220.
            if (this.GetNextControl(this, true) is BasicAuthInputControl)
            {
                var r = this.ClientRectangle;
                var y = r.Height - 1;
                e.Graphics.DrawLine(SystemPens.ButtonShadow, 0, y, this.ClientRectangle.Width, y);
            }
        }

        private void UpdatePanelVisibility()
        {
            this.tblSharedSecret.Visible = this.radioSharedSecret.Checked;
            this.tblPhone.Visible = this.radioPhone.Checked;
            this.tblNoVerification.Visible = this.radioNone.Checked;
        }

        private void cbQuestion_SelectedValueChanged(object sender, EventArgs e)
        {
            if (string.Equals((string) cbQuestion.SelectedValue, CustomQuestionValue))
            {
                // BeginInvoke delays the text swap until the combo box has finished handling the
                // selection change.
                this.BeginInvoke(new EventHandler(this.SetCustomQuestionText), this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Replaces the selected text with "What is ...?" and selects the ellipsis: IndexOf gives
        /// 8, length 3, so the user types straight over "...".
        /// </summary>
        private void SetCustomQuestionText(object sender, EventArgs e)
        {
            this.cbQuestion.SelectedText = CustomQuestionText;
            this.cbQuestion.SelectionStart = CustomQuestionText.IndexOf("...");
            this.cbQuestion.SelectionLength = "...".Length;
        }

        /// <summary>
        /// Shared by all three help icons, yet it shows pictureBox1's tooltip text, anchored at
        /// this control, whichever icon is clicked.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            this.toolTip.Show(this.toolTip.GetToolTip(this.pictureBox1), this);
        }

        /// <summary>
        /// Adds one line per non-zero minimum, singular for a count of 1, joined with CRLF; e.g.
        /// MinimumLength 8 and MinimumNumbers 1 give "-Be at least 8 characters long\r\n-Have at
        /// least 1 number". When every minimum is zero the result is empty.
        /// </summary>
        private string DeterminePasswordComplexityTips(PasswordPolicy policy)
        {
            var tips = new List<string>();

            if(policy.MinimumLength != 0)
                tips.Add(String.Format("-Be at least {0} characters long", policy.MinimumLength));

            if(policy.MinimumLetters != 0)
                tips.Add(String.Format("-Have at least {0} {1}", policy.MinimumLetters, policy.MinimumLetters == 1 ? "letter" : "letters"));

            if (policy.MinimumNumbers != 0)
                tips.Add(String.Format("-Have at least {0} {1}", policy.MinimumNumbers, policy.MinimumNumbers == 1 ? "number" : "numbers"));

            if (policy.MinimumNonAlphanumeric != 0)
                tips.Add(String.Format("-Have at least {0} {1}", policy.MinimumNonAlphanumeric, policy.MinimumNonAlphanumeric == 1 ? "symbol" : "symbols"));

            return String.Join("\r\n", tips);
        }
    }
}
