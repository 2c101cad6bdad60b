namespace PritaTo.OutlookAddin
{
	partial class ViewMessageControl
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
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.pnlActionRequired = new System.Windows.Forms.Panel();
			this.linkShowMessage = new System.Windows.Forms.LinkLabel();
			this.linkViewNotification = new System.Windows.Forms.LinkLabel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.btnAction = new System.Windows.Forms.Button();
			this.lblActionMessage = new System.Windows.Forms.Label();
			this.lblActionHeader = new System.Windows.Forms.Label();
			this.pnlLoading = new System.Windows.Forms.Panel();
			this.lblLoadingMessage = new System.Windows.Forms.Label();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.sepCopy = new System.Windows.Forms.ToolStripSeparator();
			this.miViewNotification = new System.Windows.Forms.ToolStripMenuItem();
			this.sepAdmin = new System.Windows.Forms.ToolStripSeparator();
			this.miProofOfDelivery = new System.Windows.Forms.ToolStripMenuItem();
			this.miRevoke = new System.Windows.Forms.ToolStripMenuItem();
			this.pnlWebBrowser = new System.Windows.Forms.Panel();
			this.loadWorker = new System.ComponentModel.BackgroundWorker();
			this.progLoading = new PritaTo.Client.Common.UI.AnimatedImage();
			this.header = new PritaTo.OutlookAddin.UI.ViewMessageHeaderControl();
			this.infoBar = new PritaTo.OutlookAddin.UI.InformationBar();
			this.attachments = new PritaTo.OutlookAddin.UI.AttachmentsControl();
			this.webBrowser = new Microsoft.Web.WebView2.WinForms.WebView2();
			this.tableLayoutPanel.SuspendLayout();
			this.pnlActionRequired.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.pnlLoading.SuspendLayout();
			this.contextMenu.SuspendLayout();
			this.pnlWebBrowser.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.webBrowser)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel.ColumnCount = 1;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Controls.Add(this.pnlActionRequired, 0, 3);
			this.tableLayoutPanel.Controls.Add(this.pnlLoading, 0, 4);
			this.tableLayoutPanel.Controls.Add(this.header, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.infoBar, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.attachments, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.pnlWebBrowser, 0, 5);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.Padding = new System.Windows.Forms.Padding(5);
			this.tableLayoutPanel.RowCount = 6;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.Size = new System.Drawing.Size(767, 901);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// pnlActionRequired
			// 
			this.pnlActionRequired.BackColor = System.Drawing.SystemColors.Window;
			this.pnlActionRequired.Controls.Add(this.linkShowMessage);
			this.pnlActionRequired.Controls.Add(this.linkViewNotification);
			this.pnlActionRequired.Controls.Add(this.pictureBox1);
			this.pnlActionRequired.Controls.Add(this.btnAction);
			this.pnlActionRequired.Controls.Add(this.lblActionMessage);
			this.pnlActionRequired.Controls.Add(this.lblActionHeader);
			this.pnlActionRequired.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlActionRequired.Location = new System.Drawing.Point(5, 280);
			this.pnlActionRequired.Margin = new System.Windows.Forms.Padding(0);
			this.pnlActionRequired.Name = "pnlActionRequired";
			this.pnlActionRequired.Size = new System.Drawing.Size(757, 307);
			this.pnlActionRequired.TabIndex = 1;
			this.pnlActionRequired.SizeChanged += new System.EventHandler(this.pnlActionRequired_SizeChanged);
			// 
			// linkShowMessage
			// 
			this.linkShowMessage.AutoSize = true;
			this.linkShowMessage.Location = new System.Drawing.Point(354, 199);
			this.linkShowMessage.Name = "linkShowMessage";
			this.linkShowMessage.Size = new System.Drawing.Size(181, 30);
			this.linkShowMessage.TabIndex = 6;
			this.linkShowMessage.TabStop = true;
			this.linkShowMessage.Text = "View In Web App";
			this.linkShowMessage.Click += new System.EventHandler(this.btnShowMessage_Click);
			// 
			// linkViewNotification
			// 
			this.linkViewNotification.AutoSize = true;
			this.linkViewNotification.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.linkViewNotification.Location = new System.Drawing.Point(552, 199);
			this.linkViewNotification.Name = "linkViewNotification";
			this.linkViewNotification.Size = new System.Drawing.Size(183, 30);
			this.linkViewNotification.TabIndex = 5;
			this.linkViewNotification.TabStop = true;
			this.linkViewNotification.Text = "Show Notification";
			this.linkViewNotification.Click += new System.EventHandler(this.btnShowNotification_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = PritaTo.OutlookAddin.Properties.Resources.PritaToMed;
			this.pictureBox1.Location = new System.Drawing.Point(24, 58);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(132, 145);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// btnAction
			// 
			this.btnAction.AutoSize = true;
			this.btnAction.BackColor = System.Drawing.Color.Transparent;
			this.btnAction.Location = new System.Drawing.Point(176, 194);
			this.btnAction.Name = "btnAction";
			this.btnAction.Size = new System.Drawing.Size(161, 40);
			this.btnAction.TabIndex = 1;
			this.btnAction.Text = "[action]";
			this.btnAction.UseVisualStyleBackColor = false;
			this.btnAction.Click += new System.EventHandler(this.btnAction_Click);
			// 
			// lblActionMessage
			// 
			this.lblActionMessage.Location = new System.Drawing.Point(185, 126);
			this.lblActionMessage.Name = "lblActionMessage";
			this.lblActionMessage.Size = new System.Drawing.Size(569, 38);
			this.lblActionMessage.TabIndex = 0;
			this.lblActionMessage.Text = "{0}";
			// 
			// lblActionHeader
			// 
			this.lblActionHeader.AutoSize = true;
			this.lblActionHeader.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblActionHeader.Location = new System.Drawing.Point(176, 75);
			this.lblActionHeader.Name = "lblActionHeader";
			this.lblActionHeader.Size = new System.Drawing.Size(62, 45);
			this.lblActionHeader.TabIndex = 0;
			this.lblActionHeader.Text = "{0}";
			// 
			// pnlLoading
			// 
			this.pnlLoading.AutoSize = true;
			this.pnlLoading.BackColor = System.Drawing.SystemColors.Window;
			this.pnlLoading.Controls.Add(this.progLoading);
			this.pnlLoading.Controls.Add(this.lblLoadingMessage);
			this.pnlLoading.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlLoading.Location = new System.Drawing.Point(5, 587);
			this.pnlLoading.Margin = new System.Windows.Forms.Padding(0);
			this.pnlLoading.Name = "pnlLoading";
			this.pnlLoading.Size = new System.Drawing.Size(757, 111);
			this.pnlLoading.TabIndex = 3;
			this.pnlLoading.SizeChanged += new System.EventHandler(this.pnlLoading_SizeChanged);
			// 
			// lblLoadingMessage
			// 
			this.lblLoadingMessage.AutoSize = true;
			this.lblLoadingMessage.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLoadingMessage.Location = new System.Drawing.Point(254, 27);
			this.lblLoadingMessage.Name = "lblLoadingMessage";
			this.lblLoadingMessage.Size = new System.Drawing.Size(330, 45);
			this.lblLoadingMessage.TabIndex = 0;
			this.lblLoadingMessage.Text = "Decrypting message...";
			// 
			// contextMenu
			// 
			this.contextMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miCopy,
			this.sepCopy,
			this.miViewNotification,
			this.sepAdmin,
			this.miProofOfDelivery,
			this.miRevoke});
			this.contextMenu.Name = "menuOptions";
			this.contextMenu.Size = new System.Drawing.Size(542, 160);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
			// 
			// miCopy
			// 
			this.miCopy.Name = "miCopy";
			this.miCopy.Size = new System.Drawing.Size(541, 36);
			this.miCopy.Text = "Copy";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// sepCopy
			// 
			this.sepCopy.Name = "sepCopy";
			this.sepCopy.Size = new System.Drawing.Size(538, 6);
			// 
			// miViewNotification
			// 
			this.miViewNotification.Name = "miViewNotification";
			this.miViewNotification.Size = new System.Drawing.Size(541, 36);
			this.miViewNotification.Text = "Show notification (non-encrypted portion)";
			this.miViewNotification.Click += new System.EventHandler(this.miViewNotification_Click);
			// 
			// sepAdmin
			// 
			this.sepAdmin.Name = "sepAdmin";
			this.sepAdmin.Size = new System.Drawing.Size(538, 6);
			// 
			// miProofOfDelivery
			// 
			this.miProofOfDelivery.Name = "miProofOfDelivery";
			this.miProofOfDelivery.Size = new System.Drawing.Size(541, 36);
			this.miProofOfDelivery.Text = "Show proof of delivery log";
			this.miProofOfDelivery.Click += new System.EventHandler(this.miProofOfDelivery_Click);
			// 
			// miRevoke
			// 
			this.miRevoke.Name = "miRevoke";
			this.miRevoke.Size = new System.Drawing.Size(541, 36);
			this.miRevoke.Text = "Revoke...";
			this.miRevoke.Click += new System.EventHandler(this.miRevoke_Click);
			// 
			// pnlWebBrowser
			// 
			this.pnlWebBrowser.AutoSize = true;
			this.pnlWebBrowser.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.pnlWebBrowser.Controls.Add(this.webBrowser);
			this.pnlWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlWebBrowser.Location = new System.Drawing.Point(5, 698);
			this.pnlWebBrowser.Margin = new System.Windows.Forms.Padding(0);
			this.pnlWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.pnlWebBrowser.Name = "pnlWebBrowser";
			this.pnlWebBrowser.Padding = new System.Windows.Forms.Padding(5);
			this.pnlWebBrowser.Size = new System.Drawing.Size(757, 198);
			this.pnlWebBrowser.TabIndex = 7;
			// 
			// loadWorker
			// 
			this.loadWorker.WorkerSupportsCancellation = true;
			this.loadWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.loadWorker_DoWork);
			this.loadWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.loadWorker_RunWorkerCompleted);
			// 
			// progLoading
			// 
			this.progLoading.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.progLoading.Image = PritaTo.OutlookAddin.Properties.Resources.LoadingAnimationBig;
			this.progLoading.Location = new System.Drawing.Point(322, 73);
			this.progLoading.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
			this.progLoading.MinimumSize = new System.Drawing.Size(32, 32);
			this.progLoading.Name = "progLoading";
			this.progLoading.Size = new System.Drawing.Size(32, 32);
			this.progLoading.TabIndex = 3;
			// 
			// header
			// 
			this.header.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.header.AutoScroll = true;
			this.header.AutoSize = true;
			this.header.BackColor = System.Drawing.SystemColors.Control;
			this.header.ContextMenuStrip = this.contextMenu;
			this.header.ForeColor = System.Drawing.SystemColors.ControlText;
			this.header.Location = new System.Drawing.Point(5, 5);
			this.header.Margin = new System.Windows.Forms.Padding(0);
			this.header.MaximumSize = new System.Drawing.Size(0, 450);
			this.header.Name = "header";
			this.header.ReadingPaneLayout = false;
			this.header.Sender = null;
			this.header.SenderAuthMethod = null;
			this.header.ShowBottomBorder = false;
			this.header.Size = new System.Drawing.Size(757, 199);
			this.header.Subject = "";
			this.header.TabIndex = 4;
			// 
			// infoBar
			// 
			this.infoBar.AutoSize = true;
			this.infoBar.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.infoBar.BackColor = System.Drawing.SystemColors.ControlDark;
			this.infoBar.ContextMenuStrip = this.contextMenu;
			this.infoBar.Cursor = System.Windows.Forms.Cursors.Hand;
			this.infoBar.Dock = System.Windows.Forms.DockStyle.Fill;
			this.infoBar.Location = new System.Drawing.Point(5, 204);
			this.infoBar.Margin = new System.Windows.Forms.Padding(0);
			this.infoBar.MinimumSize = new System.Drawing.Size(0, 18);
			this.infoBar.Name = "infoBar";
			this.infoBar.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.infoBar.ReadingPaneLayout = false;
			this.infoBar.Size = new System.Drawing.Size(757, 41);
			this.infoBar.TabIndex = 5;
			this.infoBar.Click += new System.EventHandler(this.infoBar_Click);
			// 
			// attachments
			// 
			this.attachments.AutoSize = true;
			this.attachments.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.attachments.Dock = System.Windows.Forms.DockStyle.Fill;
			this.attachments.Location = new System.Drawing.Point(5, 245);
			this.attachments.Margin = new System.Windows.Forms.Padding(0);
			this.attachments.Name = "attachments";
			this.attachments.ReadingPaneLayout = false;
			this.attachments.ShowBottomBorder = false;
			this.attachments.ShowTopBorder = false;
			this.attachments.Size = new System.Drawing.Size(757, 35);
			this.attachments.TabIndex = 6;
			// 
			// webBrowser
			// 
			this.webBrowser.AllowExternalDrop = false;
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.Location = new System.Drawing.Point(5, 5);
			this.webBrowser.Margin = new System.Windows.Forms.Padding(0);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.Size = new System.Drawing.Size(747, 188);
			this.webBrowser.TabIndex = 2;
			// 
			// ViewMessageControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 30F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ContextMenuStrip = this.contextMenu;
			this.Controls.Add(this.tableLayoutPanel);
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "ViewMessageControl";
			this.Size = new System.Drawing.Size(767, 901);
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.pnlActionRequired.ResumeLayout(false);
			this.pnlActionRequired.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.pnlLoading.ResumeLayout(false);
			this.pnlLoading.PerformLayout();
			this.contextMenu.ResumeLayout(false);
			this.pnlWebBrowser.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.webBrowser)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Panel pnlActionRequired;
		private System.Windows.Forms.Label lblActionHeader;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label lblActionMessage;
		private Microsoft.Web.WebView2.WinForms.WebView2 webBrowser;
		private PritaTo.Client.Common.UI.AnimatedImage progLoading;
		private System.Windows.Forms.Panel pnlLoading;
		private System.Windows.Forms.Label lblLoadingMessage;
		private System.ComponentModel.BackgroundWorker loadWorker;
		private PritaTo.OutlookAddin.UI.ViewMessageHeaderControl header;
		private PritaTo.OutlookAddin.UI.InformationBar infoBar;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem miViewNotification;
		private System.Windows.Forms.ToolStripSeparator sepAdmin;
		private System.Windows.Forms.ToolStripMenuItem miProofOfDelivery;
		private System.Windows.Forms.ToolStripMenuItem miRevoke;
		private PritaTo.OutlookAddin.UI.AttachmentsControl attachments;
		private System.Windows.Forms.Panel pnlWebBrowser;
		private System.Windows.Forms.ToolStripMenuItem miCopy;
		private System.Windows.Forms.ToolStripSeparator sepCopy;
		private System.Windows.Forms.LinkLabel linkViewNotification;
		private System.Windows.Forms.LinkLabel linkShowMessage;
		private System.Windows.Forms.Button btnAction;
	}
}
