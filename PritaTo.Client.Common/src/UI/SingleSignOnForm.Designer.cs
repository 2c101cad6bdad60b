namespace PritaTo.Client.Common.UI
{
    partial class SingleSignOnForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SingleSignOnForm));
            this.lblInstructions = new System.Windows.Forms.Label();
            this.txtURL = new System.Windows.Forms.TextBox();
            this.btnSSL = new System.Windows.Forms.Button();
            this.webBrowser = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.spinnerLoading = new AnimatedImage();
            ((System.ComponentModel.ISupportInitialize)(this.webBrowser)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInstructions
            // 
            this.lblInstructions.AutoSize = true;
            this.lblInstructions.BackColor = System.Drawing.Color.White;
            this.lblInstructions.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstructions.Location = new System.Drawing.Point(59, 4);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(339, 17);
            this.lblInstructions.TabIndex = 0;
            this.lblInstructions.Text = "Please sign in with your organization account for {0}.";
            // 
            // txtURL
            // 
            this.txtURL.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtURL.Location = new System.Drawing.Point(82, 27);
            this.txtURL.Name = "txtURL";
            this.txtURL.ReadOnly = true;
            this.txtURL.Size = new System.Drawing.Size(373, 13);
            this.txtURL.TabIndex = 1;
            this.txtURL.Text = "https://example.com";
            // 
            // btnSSL
            // 
            this.btnSSL.BackColor = System.Drawing.SystemColors.Control;
            this.btnSSL.FlatAppearance.BorderSize = 0;
            this.btnSSL.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSSL.Image = Resources.SSL;
            this.btnSSL.Location = new System.Drawing.Point(62, 24);
            this.btnSSL.Margin = new System.Windows.Forms.Padding(0);
            this.btnSSL.Name = "btnSSL";
            this.btnSSL.Size = new System.Drawing.Size(20, 20);
            this.btnSSL.TabIndex = 2;
            this.btnSSL.UseVisualStyleBackColor = false;
            this.btnSSL.Click += new System.EventHandler(this.btnSSL_Click);
            // 
            // webBrowser
            // 
            this.webBrowser.AllowExternalDrop = false;
            this.webBrowser.Location = new System.Drawing.Point(-3, 53);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(720, 398);
            this.webBrowser.TabIndex = 3;
            // 
            // spinnerLoading
            // 
            this.spinnerLoading.BackColor = System.Drawing.SystemColors.Control;
            this.spinnerLoading.Image = Resources.LoadingAnimationSmall;
            this.spinnerLoading.Location = new System.Drawing.Point(656, 24);
            this.spinnerLoading.Name = "spinnerLoading";
            this.spinnerLoading.Size = new System.Drawing.Size(16, 16);
            this.spinnerLoading.TabIndex = 4;
            // 
            // SingleSignOnForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(964, 561);
            this.Controls.Add(this.spinnerLoading);
            this.Controls.Add(this.txtURL);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.btnSSL);
            this.Controls.Add(this.lblInstructions);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SingleSignOnForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Sign in - {0}";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SingleSignOnForm_FormClosing);
            this.Load += new System.EventHandler(this.SingleSignOnForm_Load);
            this.Resize += new System.EventHandler(this.SingleSignOnForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.webBrowser)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.TextBox txtURL;
        private System.Windows.Forms.Button btnSSL;
        private Microsoft.Web.WebView2.WinForms.WebView2 webBrowser;
        private AnimatedImage spinnerLoading;
    }
}
