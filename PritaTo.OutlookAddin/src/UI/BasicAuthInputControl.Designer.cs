namespace PritaTo.OutlookAddin.UI
{
    partial class BasicAuthInputControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasicAuthInputControl));
            this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelHow = new System.Windows.Forms.FlowLayoutPanel();
            this.lblHowWill = new System.Windows.Forms.Label();
            this.lblRecipient = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.radioRegisteredCredentials = new System.Windows.Forms.RadioButton();
            this.radioSharedSecret = new System.Windows.Forms.RadioButton();
            this.tblSharedSecret = new System.Windows.Forms.TableLayoutPanel();
            this.lblQuestion = new System.Windows.Forms.Label();
            this.cbQuestion = new System.Windows.Forms.ComboBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lblAnswer = new System.Windows.Forms.Label();
            this.txtAnswer = new System.Windows.Forms.TextBox();
            this.answerHelpTip = new System.Windows.Forms.PictureBox();
            this.radioPhone = new System.Windows.Forms.RadioButton();
            this.tblPhone = new System.Windows.Forms.TableLayoutPanel();
            this.lblNamePhone = new System.Windows.Forms.Label();
            this.txtPhoneNumber = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.radioNone = new System.Windows.Forms.RadioButton();
            this.tblNoVerification = new System.Windows.Forms.TableLayoutPanel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.lblNoVerificationWarning = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanelMain.SuspendLayout();
            this.flowLayoutPanelHow.SuspendLayout();
            this.tblSharedSecret.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.answerHelpTip)).BeginInit();
            this.tblPhone.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tblNoVerification.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanelMain
            // 
            this.flowLayoutPanelMain.AutoSize = true;
            this.flowLayoutPanelMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanelMain.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanelMain.Controls.Add(this.flowLayoutPanelHow);
            this.flowLayoutPanelHow.Visible = true;
            this.flowLayoutPanelHow.Show();
            this.flowLayoutPanelMain.Controls.Add(this.lblError);
            this.flowLayoutPanelMain.Controls.Add(this.radioRegisteredCredentials);
            this.flowLayoutPanelMain.Controls.Add(this.radioSharedSecret);
            this.flowLayoutPanelMain.Controls.Add(this.tblSharedSecret);
            this.flowLayoutPanelMain.Controls.Add(this.radioPhone);
            this.flowLayoutPanelMain.Controls.Add(this.tblPhone);
            this.flowLayoutPanelMain.Controls.Add(this.radioNone);
            this.flowLayoutPanelMain.Controls.Add(this.tblNoVerification);
            this.flowLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelMain.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            this.flowLayoutPanelMain.Size = new System.Drawing.Size(495, 220);
            this.flowLayoutPanelMain.TabIndex = 1;
            // 
            // flowLayoutPanelHow
            // 
            this.flowLayoutPanelHow.AutoSize = true;
            this.flowLayoutPanelHow.Controls.Add(this.lblHowWill);
            this.flowLayoutPanelHow.Controls.Add(this.lblRecipient);
            this.flowLayoutPanelHow.Controls.Add(this.label6);
            this.label6.Visible = true;
            this.label6.Show();
            this.flowLayoutPanelHow.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanelHow.Name = "flowLayoutPanelHow";
            this.flowLayoutPanelHow.Size = new System.Drawing.Size(220, 13);
            this.flowLayoutPanelHow.TabIndex = 5;
            // 
            // lblHowWill
            // 
            this.lblHowWill.AutoSize = true;
            this.lblHowWill.Location = new System.Drawing.Point(0, 0);
            this.lblHowWill.Margin = new System.Windows.Forms.Padding(0);
            this.lblHowWill.Name = "lblHowWill";
            this.lblHowWill.Size = new System.Drawing.Size(46, 13);
            this.lblHowWill.TabIndex = 0;
            this.lblHowWill.Text = "How will";
            // 
            // lblRecipient
            // 
            this.lblRecipient.AutoSize = true;
            this.lblRecipient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRecipient.Location = new System.Drawing.Point(46, 0);
            this.lblRecipient.Margin = new System.Windows.Forms.Padding(0);
            this.lblRecipient.Name = "lblRecipient";
            this.lblRecipient.Size = new System.Drawing.Size(64, 13);
            this.lblRecipient.TabIndex = 1;
            this.lblRecipient.Text = "[recipient]";
            this.lblRecipient.UseMnemonic = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Location = new System.Drawing.Point(110, 0);
            this.label6.Margin = new System.Windows.Forms.Padding(0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(110, 13);
            this.label6.TabIndex = 2;
            this.label6.Text = "verify his/her identity?";
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(3, 19);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(41, 13);
            this.lblError.TabIndex = 6;
            this.lblError.Text = "[error]";
            this.lblError.UseMnemonic = false;
            this.lblError.Visible = false;
            // 
            // radioRegisteredCredentials
            // 
            this.radioRegisteredCredentials.AutoSize = true;
            this.radioRegisteredCredentials.Location = new System.Drawing.Point(0, 32);
            this.radioRegisteredCredentials.Margin = new System.Windows.Forms.Padding(0);
            this.radioRegisteredCredentials.Name = "radioRegisteredCredentials";
            this.radioRegisteredCredentials.Padding = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.radioRegisteredCredentials.Size = new System.Drawing.Size(238, 17);
            this.radioRegisteredCredentials.TabIndex = 1;
            this.radioRegisteredCredentials.TabStop = true;
            this.radioRegisteredCredentials.Text = "User's registered credentials (eg. password)";
            this.radioRegisteredCredentials.UseVisualStyleBackColor = true;
            this.radioRegisteredCredentials.CheckedChanged += new System.EventHandler(this.radioRegisteredCredentials_CheckedChanged);
            // 
            // radioSharedSecret
            // 
            this.radioSharedSecret.AutoSize = true;
            this.radioSharedSecret.Location = new System.Drawing.Point(0, 49);
            this.radioSharedSecret.Margin = new System.Windows.Forms.Padding(0);
            this.radioSharedSecret.Name = "radioSharedSecret";
            this.radioSharedSecret.Padding = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.radioSharedSecret.Size = new System.Drawing.Size(195, 17);
            this.radioSharedSecret.TabIndex = 2;
            this.radioSharedSecret.TabStop = true;
            this.radioSharedSecret.Text = "Shared secret (question && answer)";
            this.radioSharedSecret.UseVisualStyleBackColor = true;
            this.radioSharedSecret.CheckedChanged += new System.EventHandler(this.radioSharedSecret_CheckedChanged);
            // 
            // tblSharedSecret
            // 
            this.tblSharedSecret.AutoSize = true;
            this.tblSharedSecret.ColumnCount = 3;
            this.tblSharedSecret.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblSharedSecret.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblSharedSecret.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblSharedSecret.Controls.Add(this.lblQuestion, 0, 0);
            this.tblSharedSecret.Controls.Add(this.cbQuestion, 1, 0);
            this.tblSharedSecret.Controls.Add(this.pictureBox2, 2, 0);
            this.tblSharedSecret.Controls.Add(this.lblAnswer, 0, 1);
            this.tblSharedSecret.Controls.Add(this.txtAnswer, 1, 1);
            this.tblSharedSecret.Controls.Add(this.answerHelpTip, 2, 1);
            this.tblSharedSecret.Location = new System.Drawing.Point(3, 69);
            this.tblSharedSecret.Name = "tblSharedSecret";
            this.tblSharedSecret.RowCount = 2;
            this.tblSharedSecret.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblSharedSecret.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblSharedSecret.Size = new System.Drawing.Size(489, 54);
            this.tblSharedSecret.TabIndex = 2;
            this.tblSharedSecret.Visible = false;
            // 
            // lblQuestion
            // 
            this.lblQuestion.Location = new System.Drawing.Point(3, 0);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(70, 23);
            this.lblQuestion.TabIndex = 0;
            this.lblQuestion.Text = "Question:";
            this.lblQuestion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbQuestion
            // 
            this.cbQuestion.FormattingEnabled = true;
            this.cbQuestion.Location = new System.Drawing.Point(79, 3);
            this.cbQuestion.Name = "cbQuestion";
            this.cbQuestion.Size = new System.Drawing.Size(381, 21);
            this.cbQuestion.TabIndex = 1;
            this.cbQuestion.SelectedValueChanged += new System.EventHandler(this.cbQuestion_SelectedValueChanged);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Cursor = System.Windows.Forms.Cursors.Help;
            this.pictureBox2.Image = global::PritaTo.OutlookAddin.Properties.Resources.Help;
            this.pictureBox2.Location = new System.Drawing.Point(466, 3);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(20, 20);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 2;
            this.pictureBox2.TabStop = false;
            this.toolTip.SetToolTip(this.pictureBox2, "When the recipient tries to view this message, he or she \r\nwill be required to verify who they are by correctly \r\nanswering this question with the answer you choose.");
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // lblAnswer
            // 
            this.lblAnswer.Location = new System.Drawing.Point(3, 27);
            this.lblAnswer.Name = "lblAnswer";
            this.lblAnswer.Size = new System.Drawing.Size(70, 23);
            this.lblAnswer.TabIndex = 2;
            this.lblAnswer.Text = "Answer:";
            this.lblAnswer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtAnswer
            // 
            this.txtAnswer.Location = new System.Drawing.Point(79, 30);
            this.txtAnswer.Name = "txtAnswer";
            this.txtAnswer.Size = new System.Drawing.Size(381, 20);
            this.txtAnswer.TabIndex = 3;
            // 
            // answerHelpTip
            // 
            this.answerHelpTip.Cursor = System.Windows.Forms.Cursors.Help;
            this.answerHelpTip.Image = global::PritaTo.OutlookAddin.Properties.Resources.Help;
            this.answerHelpTip.Location = new System.Drawing.Point(466, 30);
            this.answerHelpTip.Name = "answerHelpTip";
            this.answerHelpTip.Size = new System.Drawing.Size(20, 20);
            this.answerHelpTip.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.answerHelpTip.TabIndex = 2;
            this.answerHelpTip.TabStop = false;
            this.answerHelpTip.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // radioPhone
            // 
            this.radioPhone.AutoSize = true;
            this.radioPhone.Location = new System.Drawing.Point(0, 126);
            this.radioPhone.Margin = new System.Windows.Forms.Padding(0);
            this.radioPhone.Name = "radioPhone";
            this.radioPhone.Padding = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.radioPhone.Size = new System.Drawing.Size(119, 17);
            this.radioPhone.TabIndex = 3;
            this.radioPhone.TabStop = true;
            this.radioPhone.Text = "Phone verification";
            this.radioPhone.UseVisualStyleBackColor = true;
            this.radioPhone.CheckedChanged += new System.EventHandler(this.radioPhone_CheckedChanged);
            // 
            // tblPhone
            // 
            this.tblPhone.AutoSize = true;
            this.tblPhone.ColumnCount = 3;
            this.tblPhone.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblPhone.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblPhone.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblPhone.Controls.Add(this.lblNamePhone, 0, 0);
            this.tblPhone.Controls.Add(this.txtPhoneNumber, 1, 0);
            this.tblPhone.Controls.Add(this.pictureBox1, 2, 0);
            this.tblPhone.Location = new System.Drawing.Point(3, 146);
            this.tblPhone.Name = "tblPhone";
            this.tblPhone.RowCount = 1;
            this.tblPhone.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblPhone.Size = new System.Drawing.Size(304, 26);
            this.tblPhone.TabIndex = 4;
            this.tblPhone.Visible = false;
            // 
            // lblNamePhone
            // 
            this.lblNamePhone.AutoSize = true;
            this.lblNamePhone.Location = new System.Drawing.Point(3, 0);
            this.lblNamePhone.Name = "lblNamePhone";
            this.lblNamePhone.Padding = new System.Windows.Forms.Padding(18, 3, 0, 3);
            this.lblNamePhone.Size = new System.Drawing.Size(120, 19);
            this.lblNamePhone.TabIndex = 0;
            this.lblNamePhone.Text = "{0}'s phone number:";
            this.lblNamePhone.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblNamePhone.UseMnemonic = false;
            // 
            // txtPhoneNumber
            // 
            this.txtPhoneNumber.Location = new System.Drawing.Point(129, 3);
            this.txtPhoneNumber.Name = "txtPhoneNumber";
            this.txtPhoneNumber.Size = new System.Drawing.Size(146, 20);
            this.txtPhoneNumber.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Help;
            this.pictureBox1.Image = global::PritaTo.OutlookAddin.Properties.Resources.Help;
            this.pictureBox1.Location = new System.Drawing.Point(281, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(20, 20);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.toolTip.SetToolTip(this.pictureBox1, resources.GetString("pictureBox1.ToolTip"));
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // radioNone
            // 
            this.radioNone.AutoSize = true;
            this.radioNone.Location = new System.Drawing.Point(0, 175);
            this.radioNone.Margin = new System.Windows.Forms.Padding(0);
            this.radioNone.Name = "radioNone";
            this.radioNone.Padding = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.radioNone.Size = new System.Drawing.Size(102, 17);
            this.radioNone.TabIndex = 4;
            this.radioNone.TabStop = true;
            this.radioNone.Text = "No verification";
            this.radioNone.UseVisualStyleBackColor = true;
            this.radioNone.CheckedChanged += new System.EventHandler(this.radioNone_CheckedChanged);
            // 
            // tblNoVerification
            // 
            this.tblNoVerification.AutoSize = true;
            this.tblNoVerification.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblNoVerification.ColumnCount = 2;
            this.tblNoVerification.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblNoVerification.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblNoVerification.Controls.Add(this.pictureBox3, 0, 0);
            this.tblNoVerification.Controls.Add(this.lblNoVerificationWarning, 1, 0);
            this.tblNoVerification.Location = new System.Drawing.Point(3, 195);
            this.tblNoVerification.Name = "tblNoVerification";
            this.tblNoVerification.RowCount = 1;
            this.tblNoVerification.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblNoVerification.Size = new System.Drawing.Size(395, 22);
            this.tblNoVerification.TabIndex = 7;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::PritaTo.OutlookAddin.Properties.Resources.Warning;
            this.pictureBox3.Location = new System.Drawing.Point(3, 3);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Padding = new System.Windows.Forms.Padding(18, 0, 0, 0);
            this.pictureBox3.Size = new System.Drawing.Size(34, 16);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox3.TabIndex = 0;
            this.pictureBox3.TabStop = false;
            // 
            // lblNoVerificationWarning
            // 
            this.lblNoVerificationWarning.AutoSize = true;
            this.lblNoVerificationWarning.Location = new System.Drawing.Point(43, 4);
            this.lblNoVerificationWarning.Margin = new System.Windows.Forms.Padding(3, 4, 3, 0);
            this.lblNoVerificationWarning.Name = "lblNoVerificationWarning";
            this.lblNoVerificationWarning.Size = new System.Drawing.Size(349, 13);
            this.lblNoVerificationWarning.TabIndex = 1;
            this.lblNoVerificationWarning.Text = "This message may be accessed by unauthorized users if it is intercepted.";
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 30000;
            this.toolTip.InitialDelay = 100;
            this.toolTip.IsBalloon = true;
            this.toolTip.ReshowDelay = 50;
            // 
            // BasicAuthInputControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.flowLayoutPanelMain);
            this.DoubleBuffered = true;
            this.Name = "BasicAuthInputControl";
            this.Size = new System.Drawing.Size(495, 220);
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMain.PerformLayout();
            this.flowLayoutPanelMain.Visible = true;
            this.flowLayoutPanelMain.Show();
            this.flowLayoutPanelHow.ResumeLayout(false);
            this.flowLayoutPanelHow.PerformLayout();
            this.flowLayoutPanelHow.Visible = true;
            this.flowLayoutPanelHow.Show();
            this.tblSharedSecret.ResumeLayout(false);
            this.tblSharedSecret.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.answerHelpTip)).EndInit();
            this.tblPhone.ResumeLayout(false);
            this.tblPhone.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tblNoVerification.ResumeLayout(false);
            this.tblNoVerification.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMain;
        private System.Windows.Forms.RadioButton radioSharedSecret;
        private System.Windows.Forms.TableLayoutPanel tblSharedSecret;
        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.ComboBox cbQuestion;
        private System.Windows.Forms.Label lblAnswer;
        private System.Windows.Forms.TextBox txtAnswer;
        private System.Windows.Forms.RadioButton radioPhone;
        private System.Windows.Forms.TableLayoutPanel tblPhone;
        private System.Windows.Forms.Label lblNamePhone;
        private System.Windows.Forms.TextBox txtPhoneNumber;
        private System.Windows.Forms.RadioButton radioRegisteredCredentials;
        private System.Windows.Forms.RadioButton radioNone;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelHow;
        private System.Windows.Forms.Label lblHowWill;
        private System.Windows.Forms.Label lblRecipient;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.TableLayoutPanel tblNoVerification;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Label lblNoVerificationWarning;
        private System.Windows.Forms.PictureBox answerHelpTip;
    }
}
