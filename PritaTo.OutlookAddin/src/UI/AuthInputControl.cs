/*
 * Builds the per-recipient panel where the sender chooses how one recipient proves identity:
 * registered credentials, a shared question and answer, phone, or no verification. The constructor
 * stores the policy, contact and recipient type, then SetContact fills the labels, makes visible
 * only the radio buttons for methods in the contact's AvailableAuthMethods, checks the contact's
 * default method and fills the question list and phone box. Each radio's CheckedChanged handler
 * runs RefreshAll, which shows a detail panel only under a radio that is both visible and checked,
 * and then ClearErrors. Callers read ResolvedRecipient to turn the current selections into a
 * Recipient, and pass error keys to ShowError, where the part before the first '/' picks which
 * error panel to show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
namespace PritaTo.OutlookAddin.UI
{
    public partial class AuthInputControl : UserControl
    {
        /// <summary>
        /// The message policy, which is known based on what sender is configured for.
        /// </summary>
        MessagePolicy _policy;


        /// <summary>
        /// Contact info for this authentication.  This comes from SendWindow.
        /// </summary>
        Contact _contact;

        /// <summary>
        /// The type of recipient (To, CC, or BCC) that this authentication info belongs to.
        /// </summary>
        RecipientType _recipientType;

        /// <summary>
        /// Appended as the last drop-down entry only when the policy marks the question as
        /// customizable.
        /// </summary>
        const string CustomQuestionValue = "Custom...";
        const string CustomQuestionText = "What is ...?";
        /// <summary>
        /// Placeholder put in the answer box when the contact's saved secret uses StoredAnswer
        /// hashing. ResolvedRecipient compares the box text to it exactly: if the text is left
        /// untouched, the recipient gets a null password with StoredAnswer; any edit, even one
        /// character, sends the typed text as ClearText.
        /// </summary>
        const string STORED_ANSWER = "***** use previous answer *****";


        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="policy">Message policy, guaranteed to be set.</param>
        /// <param name="contact">Contact info for this authentication. </param>
        /// <param name="recipientType">The type of recipient (To, CC, or BCC) that this authentication info belongs to.</param>
        /// <param name="isLastControl">Indicates that this is the last control in the panel.
        /// Used to establish the separator spacing.
        /// </param>
        public AuthInputControl(MessagePolicy policy, Contact contact,
            RecipientType recipientType, bool isLastControl = false)
        {
            // Must run first, because SetContact and the Init helpers write to the
            // designer-created controls.
            InitializeComponent();

            // Save stuff for later
            _policy = policy;
            _contact = contact;
            _recipientType = recipientType;

            // Stored before SetContact runs, because SetContact reads it to decide whether to hide
            // the separator.
            _isLastControl = isLastControl;

            // SetContact reads _contact.User, _contact.AvailableAuthMethods and _policy.Question
            // without null checks, so these must be set when the control is built.
            SetContact();
        }

        #endregion

        #region Public Operations

        /// <summary>
        ///  Return the email address for this authentication control.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                // A missing contact or user yields null here instead of throwing, unlike
                // ResolvedRecipient, which reads _contact.User.EmailAddress directly.
                if (_contact == null || _contact.User == null)
                {
                    return null;
                }
                return _contact.User.EmailAddress;
            }
        }

        #endregion

        #region Implementation Details

        /// <summary>
        ///  Set up authentication method values with the 
        ///  available and default values for the specificied 
        /// contact
        /// </summary>
        private void SetContact()
        {
            labelHowVerify.Text = "How will " + StringFormatters.DisplayNameAndAddress(_contact.User) + " verify his/her identity?";

            lblNamePhone.Text = String.Format("{0}'s phone number:",
              string.IsNullOrEmpty(_contact.User.DisplayName) ? _contact.User.EmailAddress : _contact.User.DisplayName);

            regRecLabel.Text = String.Format("{0} will be required to provide his or her password or other credentials.",
              string.IsNullOrEmpty(_contact.User.DisplayName) ? _contact.User.EmailAddress : _contact.User.DisplayName);

            // Set up the registered credentials radio button.
            radioRegisteredCredentials.Visible = _contact.AvailableAuthMethods.Contains(RecipientAuthMethod.RegisteredCredential);
            // Setting Checked to true raises CheckedChanged, which runs RefreshAll and
            // ClearErrors, and unchecks the other radios in the same flow panel. Because
            // DefaultAuthMethod matches at most one of these comparisons, at most one radio ends
            // up checked.
            radioRegisteredCredentials.Checked = _contact.DefaultAuthMethod == RecipientAuthMethod.RegisteredCredential;

            // Set up the shared secret radio button.
            InitalizeSharedSecret();

            // Set up the phone radio button.
            InitializePhone();

            // This explicit refresh covers the case where Checked stayed false, so no
            // CheckedChanged fired and the designer-visible panel would otherwise stay shown.
            RefreshRegisteredCredentials();

            // Set up shared secret radio button.
            radioSharedSecret.Visible = _contact.AvailableAuthMethods.Contains(RecipientAuthMethod.SharedSecret);
            radioSharedSecret.Checked = _contact.DefaultAuthMethod == RecipientAuthMethod.SharedSecret;

            RefreshSharedSecret();

            // Set up phone radio button.
            radioPhone.Visible = _contact.AvailableAuthMethods.Contains(RecipientAuthMethod.Phone);
            radioPhone.Checked = _contact.DefaultAuthMethod == RecipientAuthMethod.Phone;

            RefreshPhone();

            // Set up no verification radio button.
            radioNone.Visible = _contact.AvailableAuthMethods.Contains(RecipientAuthMethod.None);
            radioNone.Checked = _contact.DefaultAuthMethod == RecipientAuthMethod.None;
            
            if(_isLastControl)
            {
                separator.Visible = false;
            }
        }



        /// <summary>
        /// Initialize shared secret authentication method.
        /// </summary>
        private void InitalizeSharedSecret()
        {
            List<string> ddlItems = new List<string>();
            // The options are copied into a new list, so adding the contact's question or the
            // custom entry does not touch the policy's own Options.
            ddlItems.AddRange(_policy.Question.Options);

            // defaults
            string defQuestion = _policy.Question.DefaultValue;
            if (_contact.DefaultSharedSecret != null)
            {
                if (!string.IsNullOrEmpty(_contact.DefaultSharedSecret.Question))
                {
                    // The contact's saved question overrides the policy default. It is appended if
                    // it is missing from the options, so that setting SelectedItem later can find
                    // it.
                    defQuestion = _contact.DefaultSharedSecret.Question;

                    if (!ddlItems.Contains(defQuestion))
                    {
                        ddlItems.Add(defQuestion);
                    }
                }

                // default to special UI text
                if (_contact.DefaultSharedSecret.HashType == PasswordHashType.StoredAnswer)
                {
                    txtAnswer.Text = STORED_ANSWER;
                }
            }

            // allow custom 
            if (_policy.Question.Customizable.GetValueOrDefault())
            {
                ddlItems.Add(CustomQuestionValue);
            }

            // Fill in various stuff
            if (_policy.SharedSecretAnswerComplexity != null &&
                _policy.SharedSecretAnswerComplexity.DefaultValue != null)
            {
                // Both tooltips are attached only in this branch. Without an answer-complexity
                // default, the answer help icon is hidden and the question help icon stays visible
                // with no tip.
                answerHelpTip.Visible = true;
                string complexTips = "The recipient will be required to provide this answer when he or she opens the protected message.\r\n" +
                    "The answer is not case-sensitive, but must meet the following conditions:\r\n\r\n" +
                    DeterminePasswordComplexityTips(_policy.SharedSecretAnswerComplexity.DefaultValue);
                toolTip.SetToolTip(answerHelpTip, complexTips);

                string regquestionTip = "When the recipient tries to view this message, he or she will be\r\n" +
                    "required to verify who they are by correctly answering this question\r\n" +
                    "with the answer you choose.";
                toolTip.SetToolTip(pictureBox2, regquestionTip);
            }
            else
            {
                answerHelpTip.Visible = false;
            }

            // DataSource is assigned before SelectedItem because selecting an item needs the list
            // to be bound first.
            cbQuestion.DataSource = ddlItems;
            cbQuestion.SelectedItem = defQuestion;

            // if the user customized the question, we can't require them 
            // to keep it, so we need a custom textbox to edit
            cbQuestion.DropDownStyle = (_policy.Question.Customizable != null &&
                _policy.Question.Customizable == true) ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// Initialize phone authentication method.
        /// </summary>
        private void InitializePhone()
        {
            if (_contact.DefaultPhoneNumber != null)
            {
                // The stored number is shown formatted, but ResolvedRecipient later sends whatever
                // text the box holds at that time.
                txtPhoneNumber.Text = StringFormatters.FormatPhoneNumber(_contact.DefaultPhoneNumber);
            }

            string phoneTip =
                "When the recipient tries to view this message, he or she will be required to verify who \r\n" +
                "they are by accepting a phone call or text message at this phone number.\r\n" +
                "Example formats:\r\n" +
                "  555-555-0123\r\n  555-555-0123 x1234\r\n  (555)555-0123\r\n  15555550123";
            toolTip.SetToolTip(pictureBox1, phoneTip);
        }

        /// <summary>
        /// Show/hide registered credentials stuff
        /// </summary>
        public void RefreshRegisteredCredentials()
        {
            // Requiring Visible as well keeps the panel hidden for a method the contact cannot
            // use, even if its radio was checked as the default.
            if (radioRegisteredCredentials.Visible && radioRegisteredCredentials.Checked)
            {
                registeredPanel.Show();
            }
            else
            {
                registeredPanel.Hide();
            }
        }

        /// <summary>
        /// Show/hide shared secret stuff.
        /// </summary>
        public void RefreshSharedSecret()
        {
            if (radioSharedSecret.Visible && radioSharedSecret.Checked)
            {
                sharedPanel.Show();
            }
            else
            {
                sharedPanel.Hide();
            }
        }

        /// <summary>
        /// Show/hide phone stuff.
        /// </summary>
        public void RefreshPhone()
        {
            if (radioPhone.Visible && radioPhone.Checked)
            {
                phonePanel.Show();
            }
            else
            {
                phonePanel.Hide();
            }
        }

        /// <summary>
        /// Show/hide no verification stuff.
        /// </summary>
        public void RefreshNone()
        {
            if (radioNone.Visible && radioNone.Checked)
            {
                noVerifyPanel.Show();
            }
            else
            {
                noVerifyPanel.Hide();
            }
        }

        /// <summary>
        /// Return the recipient with the resolved authentication method
        /// and any specified credentials.
        /// </summary>
        public Recipient ResolvedRecipient
        {
            get
            {
                // A new Recipient is built on every read, and every result has AddToCache set to
                // true.
                Recipient rec = new Recipient();
                rec.EmailAddress = _contact.User.EmailAddress;
                rec.RecipientType = _recipientType;

                // Save the authentication method
                if (radioRegisteredCredentials.Checked)
                {
                    rec.RequiredAuthMethod = RecipientAuthMethod.RegisteredCredential;
                }
                else if (radioSharedSecret.Checked)
                {
                    rec.RequiredAuthMethod = RecipientAuthMethod.SharedSecret;
                    rec.SharedSecret = new PasswordAuth();
                    // In DropDown mode this is the typed text; otherwise it is the selected list
                    // entry.
                    rec.SharedSecret.Question = cbQuestion.Text;

                    if (STORED_ANSWER.Equals(txtAnswer.Text))
                    {
                        rec.SharedSecret.Password = null;
                        rec.SharedSecret.HashType = PasswordHashType.StoredAnswer;
                    }
                    else
                    {
                        rec.SharedSecret.Password = txtAnswer.Text;
                        rec.SharedSecret.HashType = PasswordHashType.ClearText;
                    }
                }
                else if (radioPhone.Checked)
                {
                    rec.RequiredAuthMethod = RecipientAuthMethod.Phone;
                    rec.PhoneNumber = new PhoneNumber();
                    rec.PhoneNumber.Number = txtPhoneNumber.Text;
                }
                else if (radioNone.Checked)
                {
                    rec.RequiredAuthMethod = RecipientAuthMethod.None;
                }
                else
                {
                    // Reached when no radio is checked, for example when the contact's default
                    // matched none of the four methods.
                    rec.RequiredAuthMethod = RecipientAuthMethod.RegisteredCredential;
                }

                // Cache the auth profile.
                rec.AddToCache = true;

                return rec;
            }
        }
        #endregion

        private void AuthInputControl_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Read only by SetContact, where true hides the separator line under this control.
        /// </summary>
        private bool _isLastControl = false;

        /// <summary>
        /// Clear invalid field markings and error messages
        /// </summary>
        public void ClearErrors()
        {
            // The panel is both hidden and marked not visible, and its text is blanked, so a later
            // ShowError starts from an empty state for each of the three error areas.
            errSendRecPanel.Hide();
            errSendRecPanel.Visible = false;
            errSendRecip.Text = "";

            errQuestionPanel.Hide();
            errQuestionPanel.Visible = false;
            errQuestion.Text = "";

            errPhonePanel.Hide();
            errPhonePanel.Visible = false;
            errPhone.Text = "";
        }

        /// <summary>
        /// Show error message by specified key and error
        /// </summary>
        public bool ShowError(string key, string error)
        {
            // Only the segment before the first '/' is used; "PhoneNumber/Number" selects the
            // phone case, and a key with no '/' is used whole. Answer errors reuse the question
            // error panel but focus the answer box. Any unmatched key shows the general error
            // panel and focuses the phone box. The method returns true in every case.
            string sectionName = key.Split('/')[0];
            switch (sectionName)
            {
                case ("Question"):
                    errQuestion.Text = error;
                    errQuestion.ForeColor = Color.Red;
                    errQuestionPanel.Show();
                    cbQuestion.Focus();
                    break;
                case ("Answer"):
                    errQuestion.Text = error;
                    errQuestion.ForeColor = Color.Red;
                    errQuestionPanel.Show();
                    txtAnswer.Focus();
                    break;
                case ("PhoneNumber"):
                    errPhone.Text = error;
                    errPhone.ForeColor = Color.Red;
                    errPhonePanel.Show();
                    txtPhoneNumber.Focus();
                    break;
                default:
                    errSendRecip.Text = error;
                    errSendRecip.ForeColor = Color.Red;
                    errSendRecPanel.Show();
                    txtPhoneNumber.Focus();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Show/hide all stuff.
        /// </summary>
        public void RefreshAll()
        {
            // Each panel is decided independently from its own radio, so after any change exactly
            // the panels of checked, visible radios are shown.
            RefreshRegisteredCredentials();
            RefreshSharedSecret();
            RefreshPhone();
            RefreshNone();
        }

        private void radioRegisteredCredentials_CheckedChanged(object sender, EventArgs e)
        {
            // Switching between radios raises CheckedChanged on both the unchecked and the newly
            // checked radio, so RefreshAll and ClearErrors run twice per switch. Because both are
            // idempotent, the result is the same.
            RefreshAll();
            ClearErrors();
        }

        private void radioSharedSecret_CheckedChanged(object sender, EventArgs e)
        {
            RefreshAll();
            ClearErrors();
        }

        private void radioPhone_CheckedChanged(object sender, EventArgs e)
        {
            RefreshAll();
            ClearErrors();
        }

        private void radioNone_CheckedChanged(object sender, EventArgs e)
        {
            RefreshAll();
            ClearErrors();
        }

        /// <summary>
        /// Determine the list of password complexity tips
        /// </summary>
        private string DeterminePasswordComplexityTips(PasswordPolicy policy)
        {
            // Limits of zero produce no line. With MinimumLength 8, MinimumLetters 1 and the other
            // limits at 0, the result is "-Be at least 8 characters long\r\n-Have at least 1
            // letter"; if every limit is zero, an empty string is returned.
            List<string> tips = new List<string>();

            if (policy.MinimumLength != 0)
            {
                tips.Add(String.Format("-Be at least {0} characters long", policy.MinimumLength));
            }
            if (policy.MinimumLetters != 0)
            {
                tips.Add(String.Format("-Have at least {0} {1}", policy.MinimumLetters,
                    policy.MinimumLetters == 1 ? "letter" : "letters"));
            }
            if (policy.MinimumNumbers != 0)
            {
                tips.Add(String.Format("-Have at least {0} {1}", policy.MinimumNumbers,
                    policy.MinimumNumbers == 1 ? "number" : "numbers"));
            }
            if (policy.MinimumNonAlphanumeric != 0)
            {
                tips.Add(String.Format("-Have at least {0} {1}", policy.MinimumNonAlphanumeric,
                    policy.MinimumNonAlphanumeric == 1 ? "symbol" : "symbols"));
            }

            return String.Join("\r\n", tips);
        }

    }
}
