namespace PritaTo.OutlookAddin.UI
{
    partial class AuthInputControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelHowVerify = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.errSendRecPanel = new System.Windows.Forms.Panel();
            this.errSendRecip = new System.Windows.Forms.Label();
            this.radioRegisteredCredentials = new System.Windows.Forms.RadioButton();
            this.registeredPanel = new System.Windows.Forms.Panel();
            this.regRecLabel = new System.Windows.Forms.Label();
            this.radioSharedSecret = new System.Windows.Forms.RadioButton();
            this.sharedPanel = new System.Windows.Forms.Panel();
            this.lblQuestion = new System.Windows.Forms.Label();
            this.cbQuestion = new System.Windows.Forms.ComboBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lblAnswer = new System.Windows.Forms.Label();
            this.txtAnswer = new System.Windows.Forms.TextBox();
            this.answerHelpTip = new System.Windows.Forms.PictureBox();
            this.errQuestionPanel = new System.Windows.Forms.Panel();
            this.errQuestion = new System.Windows.Forms.Label();
            this.radioPhone = new System.Windows.Forms.RadioButton();
            this.phonePanel = new System.Windows.Forms.Panel();
            this.lblNamePhone = new System.Windows.Forms.Label();
            this.txtPhoneNumber = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.errPhonePanel = new System.Windows.Forms.Panel();
            this.errPhone = new System.Windows.Forms.Label();
            this.radioNone = new System.Windows.Forms.RadioButton();
            this.noVerifyPanel = new System.Windows.Forms.Panel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.lblNoVerificationWarning = new System.Windows.Forms.Label();
            this.separator = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.errSendRecPanel.SuspendLayout();
            this.registeredPanel.SuspendLayout();
            this.sharedPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.answerHelpTip)).BeginInit();
            this.errQuestionPanel.SuspendLayout();
            this.phonePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.errPhonePanel.SuspendLayout();
            this.noVerifyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // labelHowVerify
            // 
            this.labelHowVerify.AutoSize = true;
            this.labelHowVerify.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHowVerify.Location = new System.Drawing.Point(16, 13);
            this.labelHowVerify.Name = "labelHowVerify";
            this.labelHowVerify.Size = new System.Drawing.Size(481, 29);
            this.labelHowVerify.TabIndex = 0;
            this.labelHowVerify.Text = "How will recipient verify his/her identity?";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.errSendRecPanel);
            this.flowLayoutPanel1.Controls.Add(this.radioRegisteredCredentials);
            this.flowLayoutPanel1.Controls.Add(this.registeredPanel);
            this.flowLayoutPanel1.Controls.Add(this.radioSharedSecret);
            this.flowLayoutPanel1.Controls.Add(this.sharedPanel);
            this.flowLayoutPanel1.Controls.Add(this.errQuestionPanel);
            this.flowLayoutPanel1.Controls.Add(this.radioPhone);
            this.flowLayoutPanel1.Controls.Add(this.phonePanel);
            this.flowLayoutPanel1.Controls.Add(this.errPhonePanel);
            this.flowLayoutPanel1.Controls.Add(this.radioNone);
            this.flowLayoutPanel1.Controls.Add(this.noVerifyPanel);
            this.flowLayoutPanel1.Controls.Add(this.separator);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(22, 60);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(1026, 641);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // errSendRecPanel
            // 
            this.errSendRecPanel.Controls.Add(this.errSendRecip);
            this.errSendRecPanel.Location = new System.Drawing.Point(3, 3);
            this.errSendRecPanel.Name = "errSendRecPanel";
            this.errSendRecPanel.Size = new System.Drawing.Size(1020, 43);
            this.errSendRecPanel.TabIndex = 13;
            this.errSendRecPanel.Visible = false;
            // 
            // errSendRecip
            // 
            this.errSendRecip.AutoSize = true;
            this.errSendRecip.Location = new System.Drawing.Point(54, 4);
            this.errSendRecip.Name = "errSendRecip";
            this.errSendRecip.Size = new System.Drawing.Size(253, 25);
            this.errSendRecip.TabIndex = 0;
            this.errSendRecip.Text = "Error sending to recipient";
            // 
            // radioRegisteredCredentials
            // 
            this.radioRegisteredCredentials.AutoSize = true;
            this.radioRegisteredCredentials.Location = new System.Drawing.Point(0, 49);
            this.radioRegisteredCredentials.Margin = new System.Windows.Forms.Padding(0);
            this.radioRegisteredCredentials.Name = "radioRegisteredCredentials";
            this.radioRegisteredCredentials.Padding = new System.Windows.Forms.Padding(12, 0, 6, 0);
            this.radioRegisteredCredentials.Size = new System.Drawing.Size(482, 29);
            this.radioRegisteredCredentials.TabIndex = 5;
            this.radioRegisteredCredentials.TabStop = true;
            this.radioRegisteredCredentials.Text = "User\'s registered credentials (eg. password)";
            this.radioRegisteredCredentials.UseVisualStyleBackColor = true;
            this.radioRegisteredCredentials.CheckedChanged += new System.EventHandler(this.radioRegisteredCredentials_CheckedChanged);
            // 
            // registeredPanel
            // 
            this.registeredPanel.Controls.Add(this.regRecLabel);
            this.registeredPanel.Location = new System.Drawing.Point(3, 81);
            this.registeredPanel.Name = "registeredPanel";
            this.registeredPanel.Size = new System.Drawing.Size(1020, 48);
            this.registeredPanel.TabIndex = 10;
            // 
            // regRecLabel
            // 
            this.regRecLabel.AutoSize = true;
            this.regRecLabel.Location = new System.Drawing.Point(59, 15);
            this.regRecLabel.MaximumSize = new System.Drawing.Size(1000, 0);
            this.regRecLabel.Name = "regRecLabel";
            this.regRecLabel.Size = new System.Drawing.Size(751, 25);
            this.regRecLabel.TabIndex = 0;
            this.regRecLabel.Text = "Recipient  will be required to provide his or her password or other credentials.";
            // 
            // radioSharedSecret
            // 
            this.radioSharedSecret.AutoSize = true;
            this.radioSharedSecret.Location = new System.Drawing.Point(0, 132);
            this.radioSharedSecret.Margin = new System.Windows.Forms.Padding(0);
            this.radioSharedSecret.Name = "radioSharedSecret";
            this.radioSharedSecret.Padding = new System.Windows.Forms.Padding(12, 0, 6, 0);
            this.radioSharedSecret.Size = new System.Drawing.Size(392, 29);
            this.radioSharedSecret.TabIndex = 6;
            this.radioSharedSecret.TabStop = true;
            this.radioSharedSecret.Text = "Shared secret (question && answer)";
            this.radioSharedSecret.UseVisualStyleBackColor = true;
            this.radioSharedSecret.CheckedChanged += new System.EventHandler(this.radioSharedSecret_CheckedChanged);
            // 
            // sharedPanel
            // 
            this.sharedPanel.Controls.Add(this.lblQuestion);
            this.sharedPanel.Controls.Add(this.cbQuestion);
            this.sharedPanel.Controls.Add(this.pictureBox2);
            this.sharedPanel.Controls.Add(this.lblAnswer);
            this.sharedPanel.Controls.Add(this.txtAnswer);
            this.sharedPanel.Controls.Add(this.answerHelpTip);
            this.sharedPanel.Location = new System.Drawing.Point(3, 164);
            this.sharedPanel.Name = "sharedPanel";
            this.sharedPanel.Size = new System.Drawing.Size(1020, 100);
            this.sharedPanel.TabIndex = 9;
            // 
            // lblQuestion
            // 
            this.lblQuestion.Location = new System.Drawing.Point(27, 3);
            this.lblQuestion.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(140, 44);
            this.lblQuestion.TabIndex = 4;
            this.lblQuestion.Text = "Question:";
            this.lblQuestion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbQuestion
            // 
            this.cbQuestion.FormattingEnabled = true;
            this.cbQuestion.Location = new System.Drawing.Point(179, 9);
            this.cbQuestion.Margin = new System.Windows.Forms.Padding(6);
            this.cbQuestion.Name = "cbQuestion";
            this.cbQuestion.Size = new System.Drawing.Size(758, 33);
            this.cbQuestion.TabIndex = 5;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Help;
            this.pictureBox2.Image = global::PritaTo.OutlookAddin.Properties.Resources.Help;
            this.pictureBox2.Location = new System.Drawing.Point(949, 9);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(40, 38);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 6;
            this.pictureBox2.TabStop = false;
            // 
            // lblAnswer
            // 
            this.lblAnswer.Location = new System.Drawing.Point(27, 53);
            this.lblAnswer.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblAnswer.Name = "lblAnswer";
            this.lblAnswer.Size = new System.Drawing.Size(140, 44);
            this.lblAnswer.TabIndex = 7;
            this.lblAnswer.Text = "Answer:";
            this.lblAnswer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtAnswer
            // 
            this.txtAnswer.Location = new System.Drawing.Point(179, 59);
            this.txtAnswer.Margin = new System.Windows.Forms.Padding(6);
            this.txtAnswer.Name = "txtAnswer";
            this.txtAnswer.Size = new System.Drawing.Size(758, 31);
            this.txtAnswer.TabIndex = 9;
            // 
            // answerHelpTip
            // 
            this.answerHelpTip.Cursor = System.Windows.Forms.Cursors.Help;
            this.answerHelpTip.Image = global::PritaTo.OutlookAddin.Properties.Resources.Help;
            this.answerHelpTip.Location = new System.Drawing.Point(949, 59);
            this.answerHelpTip.Margin = new System.Windows.Forms.Padding(6);
            this.answerHelpTip.Name = "answerHelpTip";
            this.answerHelpTip.Size = new System.Drawing.Size(40, 38);
            this.answerHelpTip.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.answerHelpTip.TabIndex = 8;
            this.answerHelpTip.TabStop = false;
            // 
            // errQuestionPanel
            // 
            this.errQuestionPanel.Controls.Add(this.errQuestion);
            this.errQuestionPanel.Location = new System.Drawing.Point(3, 270);
            this.errQuestionPanel.Name = "errQuestionPanel";
            this.errQuestionPanel.Size = new System.Drawing.Size(1020, 49);
            this.errQuestionPanel.TabIndex = 14;
            this.errQuestionPanel.Visible = false;
            // 
            // errQuestion
            // 
            this.errQuestion.AutoSize = true;
            this.errQuestion.Location = new System.Drawing.Point(44, 13);
            this.errQuestion.Name = "errQuestion";
            this.errQuestion.Size = new System.Drawing.Size(252, 25);
            this.errQuestion.TabIndex = 0;
            this.errQuestion.Text = "Error must set a question";
            // 
            // radioPhone
            // 
            this.radioPhone.AutoSize = true;
            this.radioPhone.Location = new System.Drawing.Point(0, 322);
            this.radioPhone.Margin = new System.Windows.Forms.Padding(0);
            this.radioPhone.Name = "radioPhone";
            this.radioPhone.Padding = new System.Windows.Forms.Padding(12, 0, 6, 0);
            this.radioPhone.Size = new System.Drawing.Size(233, 29);
            this.radioPhone.TabIndex = 7;
            this.radioPhone.TabStop = true;
            this.radioPhone.Text = "Phone verification";
            this.radioPhone.UseVisualStyleBackColor = true;
            this.radioPhone.CheckedChanged += new System.EventHandler(this.radioPhone_CheckedChanged);
            // 
            // phonePanel
            // 
            this.phonePanel.Controls.Add(this.lblNamePhone);
            this.phonePanel.Controls.Add(this.txtPhoneNumber);
            this.phonePanel.Controls.Add(this.pictureBox1);
            this.phonePanel.Location = new System.Drawing.Point(3, 354);
            this.phonePanel.Name = "phonePanel";
            this.phonePanel.Size = new System.Drawing.Size(1020, 111);
            this.phonePanel.TabIndex = 11;
            // 
            // lblNamePhone
            // 
            this.lblNamePhone.AutoSize = true;
            this.lblNamePhone.Location = new System.Drawing.Point(21, 12);
            this.lblNamePhone.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblNamePhone.Name = "lblNamePhone";
            this.lblNamePhone.Padding = new System.Windows.Forms.Padding(36, 6, 0, 6);
            this.lblNamePhone.Size = new System.Drawing.Size(239, 37);
            this.lblNamePhone.TabIndex = 3;
            this.lblNamePhone.Text = "{0}\'s phone number:";
            this.lblNamePhone.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblNamePhone.UseMnemonic = false;
            // 
            // txtPhoneNumber
            // 
            this.txtPhoneNumber.Location = new System.Drawing.Point(164, 61);
            this.txtPhoneNumber.Margin = new System.Windows.Forms.Padding(6);
            this.txtPhoneNumber.Name = "txtPhoneNumber";
            this.txtPhoneNumber.Size = new System.Drawing.Size(288, 31);
            this.txtPhoneNumber.TabIndex = 4;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Help;
            this.pictureBox1.Image = global::PritaTo.OutlookAddin.Properties.Resources.Help;
            this.pictureBox1.Location = new System.Drawing.Point(464, 61);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(40, 38);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // errPhonePanel
            // 
            this.errPhonePanel.Controls.Add(this.errPhone);
            this.errPhonePanel.Location = new System.Drawing.Point(3, 471);
            this.errPhonePanel.Name = "errPhonePanel";
            this.errPhonePanel.Size = new System.Drawing.Size(1020, 46);
            this.errPhonePanel.TabIndex = 15;
            this.errPhonePanel.Visible = false;
            // 
            // errPhone
            // 
            this.errPhone.AutoSize = true;
            this.errPhone.Location = new System.Drawing.Point(73, 11);
            this.errPhone.Name = "errPhone";
            this.errPhone.Size = new System.Drawing.Size(252, 25);
            this.errPhone.TabIndex = 1;
            this.errPhone.Text = "Error must set a question";
            // 
            // radioNone
            // 
            this.radioNone.AutoSize = true;
            this.radioNone.Location = new System.Drawing.Point(0, 520);
            this.radioNone.Margin = new System.Windows.Forms.Padding(0);
            this.radioNone.Name = "radioNone";
            this.radioNone.Padding = new System.Windows.Forms.Padding(12, 0, 6, 0);
            this.radioNone.Size = new System.Drawing.Size(198, 29);
            this.radioNone.TabIndex = 8;
            this.radioNone.TabStop = true;
            this.radioNone.Text = "No verification";
            this.radioNone.UseVisualStyleBackColor = true;
            this.radioNone.CheckedChanged += new System.EventHandler(this.radioNone_CheckedChanged);
            // 
            // noVerifyPanel
            // 
            this.noVerifyPanel.Controls.Add(this.pictureBox3);
            this.noVerifyPanel.Controls.Add(this.lblNoVerificationWarning);
            this.noVerifyPanel.Location = new System.Drawing.Point(3, 552);
            this.noVerifyPanel.Name = "noVerifyPanel";
            this.noVerifyPanel.Size = new System.Drawing.Size(1020, 61);
            this.noVerifyPanel.TabIndex = 12;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::PritaTo.OutlookAddin.Properties.Resources.Warning;
            this.pictureBox3.Location = new System.Drawing.Point(44, 16);
            this.pictureBox3.Margin = new System.Windows.Forms.Padding(6);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Padding = new System.Windows.Forms.Padding(36, 0, 0, 0);
            this.pictureBox3.Size = new System.Drawing.Size(52, 16);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox3.TabIndex = 2;
            this.pictureBox3.TabStop = false;
            // 
            // lblNoVerificationWarning
            // 
            this.lblNoVerificationWarning.AutoSize = true;
            this.lblNoVerificationWarning.Location = new System.Drawing.Point(131, 18);
            this.lblNoVerificationWarning.Margin = new System.Windows.Forms.Padding(6, 8, 6, 0);
            this.lblNoVerificationWarning.Name = "lblNoVerificationWarning";
            this.lblNoVerificationWarning.Size = new System.Drawing.Size(714, 25);
            this.lblNoVerificationWarning.TabIndex = 3;
            this.lblNoVerificationWarning.Text = "This message may be accessed by unauthorized users if it is intercepted.";
            // 
            // separator
            // 
            this.separator.AutoSize = true;
            this.separator.Location = new System.Drawing.Point(3, 616);
            this.separator.Name = "separator";
            this.separator.Size = new System.Drawing.Size(1020, 25);
            this.separator.TabIndex = 16;
            this.separator.Text = "____________________________________________________________________________________" +
    "";
            // 
            // AuthInputControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.labelHowVerify);
            this.Name = "AuthInputControl";
            this.Size = new System.Drawing.Size(1051, 704);
            this.Load += new System.EventHandler(this.AuthInputControl_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.errSendRecPanel.ResumeLayout(false);
            this.errSendRecPanel.PerformLayout();
            this.registeredPanel.ResumeLayout(false);
            this.registeredPanel.PerformLayout();
            this.sharedPanel.ResumeLayout(false);
            this.sharedPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.answerHelpTip)).EndInit();
            this.errQuestionPanel.ResumeLayout(false);
            this.errQuestionPanel.PerformLayout();
            this.phonePanel.ResumeLayout(false);
            this.phonePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.errPhonePanel.ResumeLayout(false);
            this.errPhonePanel.PerformLayout();
            this.noVerifyPanel.ResumeLayout(false);
            this.noVerifyPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label labelHowVerify;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.RadioButton radioRegisteredCredentials;
        private System.Windows.Forms.RadioButton radioSharedSecret;
        private System.Windows.Forms.RadioButton radioPhone;
        private System.Windows.Forms.RadioButton radioNone;
        private System.Windows.Forms.Panel registeredPanel;
        private System.Windows.Forms.Panel sharedPanel;
        private System.Windows.Forms.Panel phonePanel;
        private System.Windows.Forms.Panel noVerifyPanel;
        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.ComboBox cbQuestion;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label lblAnswer;
        private System.Windows.Forms.TextBox txtAnswer;
        private System.Windows.Forms.PictureBox answerHelpTip;
        private System.Windows.Forms.Label lblNamePhone;
        private System.Windows.Forms.TextBox txtPhoneNumber;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label lblNoVerificationWarning;
        private System.Windows.Forms.Panel errSendRecPanel;
        private System.Windows.Forms.Label errSendRecip;
        private System.Windows.Forms.Panel errQuestionPanel;
        private System.Windows.Forms.Label errQuestion;
        private System.Windows.Forms.Panel errPhonePanel;
        private System.Windows.Forms.Label errPhone;
        private System.Windows.Forms.Label regRecLabel;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label separator;
    }
}
