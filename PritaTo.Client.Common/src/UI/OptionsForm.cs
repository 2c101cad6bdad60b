/*
 * A WinForms dialog that shows and edits the current user's error-reporting opt-in and the default
 * protection modes for new and third-party messages, and shows auto-update status. On load it
 * fills both drop-downs with enum names and selects the stored values. On shown, and then on each
 * timer tick, it rebuilds the version, status and last-check labels from
 * InstallationDetails.Current and the PritaToState that matches the install scope. Control changes
 * go straight into PritaToSettings.CurrentUser. The Advanced link opens a modal child dialog and
 * passes that dialog's diagnostics-log request on through this form's own SendDiagnosticsLog
 * event.
 */
using PritaTo.Client.Common.AutoUpdate;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
    public class OptionsForm : BaseForm
    {
        public OptionsForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Setting Checked here raises CheckedChanged when the value differs from the designer
            // default, so the handler writes the same value back to ReportErrors.
            this.chkReportErrors.Checked = PritaTo.Client.Common.PritaToSettings.CurrentUser.ReportErrors;

            // Items are appended, not replaced, and this is reached only from OnLoad, so each form
            // instance fills the lists once.
            LoadDefaultSettings();
        }

        private void LoadDefaultSettings()
        {
            // Each item's text is the enum name, and the SelectedValueChanged handlers map a
            // choice back by comparing Text against these same ToString results.
            cmbProtectMessageDefault.Items.Add(PritaToSettings.NewMessageDefaultMode.True.ToString());
            cmbProtectMessageDefault.Items.Add(PritaToSettings.NewMessageDefaultMode.False.ToString());
            cmbProtectMessageDefault.Items.Add(PritaToSettings.NewMessageDefaultMode.Required.ToString());
            cmbProtectNew3rdPartyMail.Items.Add(PritaToSettings.ThirdPartyDefaultMode.True.ToString());
            cmbProtectNew3rdPartyMail.Items.Add(PritaToSettings.ThirdPartyDefaultMode.False.ToString());
            cmbProtectNew3rdPartyMail.Items.Add(PritaToSettings.ThirdPartyDefaultMode.Required.ToString());

            UpdateDefaultSettings();
        }

        /// <summary>
        /// Enabled is set back to true before the check, so a later call re-enables the combos if
        /// MessageProtectedRequired has been cleared, for example after the Advanced dialog closes.
        /// </summary>
        private void UpdateDefaultSettings()
        {
            cmbProtectMessageDefault.Enabled = true;
            cmbProtectNew3rdPartyMail.Enabled = true;
            // Setting Text on a DropDownList combo selects the matching item, which can raise
            // SelectedValueChanged; that handler stores the value again and calls back into this
            // method.
            cmbProtectMessageDefault.Text = PritaToSettings.CurrentUser.ProtectNewMailDefaultSetting.ToString();
            cmbProtectNew3rdPartyMail.Text = PritaToSettings.CurrentUser.ThirdPartyNewMessageDefaultSetting.ToString();
            // While protection is required, both defaults are locked at their stored values and
            // the user cannot change them.
            if (PritaToSettings.CurrentUser.MessageProtectedRequired)
            {
                cmbProtectMessageDefault.Enabled = false;
                cmbProtectNew3rdPartyMail.Enabled = false;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            UpdateLabels();
        }

        private void UpdateLabels()
        {
            // The text is rebuilt on every call, so the " (All users)" suffix added by
            // UpdateForAllUsersInstall appears once, not once per timer tick.
            this.lblCurrentVersion.Text = ExecutingVersion.ToString();

            AutoUpdate.InstallationDetails installDetails = InstallationDetails.Current;
            PritaToState state;
            // The scope chooses the update state: an all-users install reads LocalMachine state,
            // and any other scope reads CurrentUser state.
            if (installDetails.Scope == InstallScope.AllUsers)
            {
                state = PritaTo.Client.Common.PritaToState.LocalMachine;
                UpdateForAllUsersInstall(installDetails);
            }
            else
            {
                state = PritaTo.Client.Common.PritaToState.CurrentUser;
                UpdateForPerUserInstall(installDetails);
            }

            // With auto-update off, the status switch is skipped, so btnCheckForUpdates keeps
            // whatever Enabled value it had before.
            if (installDetails.NoAutoUpdate)
            {
                lblLastCheckForUpdates.Text = "Never";
                lblStatus.Text = "N/A";
                return;
            }

            UpdateInstallStatusLabel(state.LastUpdateStatus, installDetails.InstalledVersion);
            // DateTime.MinValue means that no check has been recorded.
            if (state.LastCheckForUpdate == DateTime.MinValue)
            {
                lblLastCheckForUpdates.Text = "Never";
            }
            else
            {
                this.lblLastCheckForUpdates.Text = state.LastCheckForUpdate.ToString();
            }
        }

        private void UpdateForPerUserInstall(AutoUpdate.InstallationDetails installDetails)
        {
            // lnkGoDownloadPage is left at its designer default of hidden.
            btnCheckForUpdates.Visible = true;
        }

        private void UpdateForAllUsersInstall(AutoUpdate.InstallationDetails installDetails)
        {
            lblCurrentVersion.Text += " (All users)";
            btnCheckForUpdates.Visible = false;

            // The administrator message and the hidden download link apply only when an all-users
            // install also has auto-update turned off.
            if (installDetails.NoAutoUpdate)
            {
                this.lblAutoUpdateMethod.Text = "Updates are managed by your administrator.  Please contact your administrator with any questions.";
                this.lnkGoDownloadPage.Visible = false;
            }
        }

        private void UpdateInstallStatusLabel(InstallStatus status, Version installedVersion)
        {
            // During the busy states (Checking, Downloading, Installing) the button is disabled so
            // no second check is started; Error and any unlisted value enable it again.
            switch (status)
            {
                case InstallStatus.Error:
                    this.lblStatus.Text = "Error checking for or installing update.";
                    this.btnCheckForUpdates.Enabled = true;
                    break;

                case InstallStatus.UpToDate:
                    if (installedVersion > ExecutingVersion)
                    {
                        this.lblStatus.Text = "Exit and restart Outlook to get latest update (" + installedVersion.ToString() + ")";
                        this.btnCheckForUpdates.Enabled = false;
                    }
                    else
                    {
                        this.lblStatus.Text = "Up-to-date";
                        this.btnCheckForUpdates.Enabled = true;
                    }
                    break;

                case InstallStatus.Checking:
                    this.lblStatus.Text = "Checking for updates...";
                    this.btnCheckForUpdates.Enabled = false;
                    break;

                case InstallStatus.Downloading:
                    this.lblStatus.Text = "Downloading update...";
                    this.btnCheckForUpdates.Enabled = false;
                    break;

                case InstallStatus.Installing:
                    this.lblStatus.Text = "Installing update...";
                    this.btnCheckForUpdates.Enabled = false;
                    break;

                default:
                    this.lblStatus.Text = "Unknown";
                    this.btnCheckForUpdates.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// This reads the version of the assembly that holds this form and is evaluated again on
        /// every access.
        /// </summary>
        private Version ExecutingVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// The timer is enabled in InitializeComponent with a 1000 ms interval, so while the form
        /// exists the labels poll the update state about once a second and show progress after a
        /// manual check.
        /// </summary>
        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            UpdateLabels();
        }

        private void lnkPrivacyPolicy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://pritato.example/privacy");
        }

        private void chkReportErrors_CheckedChanged(object sender, EventArgs e)
        {
            // The setting is written on every toggle; the form has no separate save step.
            PritaToSettings.CurrentUser.ReportErrors = chkReportErrors.Checked;
        }

        private void cmbProtectNew3rdPartyMail_SelectedValueChanged(object sender, EventArgs e)
        {
            // Empty text, meaning no selection, leaves the setting unchanged; any text other than
            // the False or Required names is stored as True.
            if (!String.IsNullOrEmpty(cmbProtectNew3rdPartyMail.Text))
            {
                if (cmbProtectNew3rdPartyMail.Text == PritaToSettings.ThirdPartyDefaultMode.False.ToString())
                    PritaToSettings.CurrentUser.ThirdPartyNewMessageDefaultSetting = PritaToSettings.ThirdPartyDefaultMode.False;
                else if (cmbProtectNew3rdPartyMail.Text == PritaToSettings.ThirdPartyDefaultMode.Required.ToString())
                    PritaToSettings.CurrentUser.ThirdPartyNewMessageDefaultSetting = PritaToSettings.ThirdPartyDefaultMode.Required;
                else
                    PritaToSettings.CurrentUser.ThirdPartyNewMessageDefaultSetting = PritaToSettings.ThirdPartyDefaultMode.True;
            }
            // Calling this again applies the stored value and the required-protection lock back to
            // both combos.
            UpdateDefaultSettings();
        }

        private void cmbProtectMessageDefault_SelectedValueChanged(object sender, EventArgs e)
        {
            // This uses the same mapping as the third-party handler: empty text is ignored, and
            // text that matches neither False nor Required becomes True.
            if (!String.IsNullOrEmpty(cmbProtectMessageDefault.Text))
            {
                if (cmbProtectMessageDefault.Text == PritaToSettings.NewMessageDefaultMode.False.ToString())
                    PritaToSettings.CurrentUser.ProtectNewMailDefaultSetting = PritaToSettings.NewMessageDefaultMode.False;
                else if (cmbProtectMessageDefault.Text == PritaToSettings.NewMessageDefaultMode.Required.ToString())
                    PritaToSettings.CurrentUser.ProtectNewMailDefaultSetting = PritaToSettings.NewMessageDefaultMode.Required;
                else
                    PritaToSettings.CurrentUser.ProtectNewMailDefaultSetting = PritaToSettings.NewMessageDefaultMode.True;
            }
            UpdateDefaultSettings();
        }

        private void linkAdvanced_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The child dialog gets fresh wrapper objects each time it is opened.
            AdvancedOptionsForm advancedOptionsDialog = new AdvancedOptionsForm();
            advancedOptionsDialog.OptionsWrapper = new OutlookAddinAdvancedOptionsBrowsableWrapper();
            advancedOptionsDialog.OptionsWrapperMailApp = new MailAppOptionsBrowsableWrapperBase();
            advancedOptionsDialog.SendDiagnosticsLog += advancedOptionsDialog_SendDiagnosticsLog;
            advancedOptionsDialog.Text = "Advanced Options";
            // ShowDialog blocks until the child closes; the call after it re-reads the settings so
            // the combos match any change made in the child dialog.
            advancedOptionsDialog.ShowDialog(this);
            UpdateDefaultSettings();
        }

        /// <summary>
        /// The child is closed first, which returns its ShowDialog call, and then this form raises
        /// its own event; subscribers receive this form as the sender, not the child.
        /// </summary>
        private void advancedOptionsDialog_SendDiagnosticsLog(object sender, EventArgs e)
        {
            ((AdvancedOptionsForm)sender).Close();
            SendDiagnosticsLog?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This event is raised only when the Advanced dialog asks for the diagnostics log to be
        /// sent.
        /// </summary>
        public event EventHandler SendDiagnosticsLog;

        /// <summary>
        /// This is the address opened by lnkGoDownloadPage.
        /// </summary>
        private static string DownloadUrl = "https://pritato.example/download";

        private void lnkGoDownloadPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(DownloadUrl);
        }

        private void btnCheckForUpdates_Click(object sender, EventArgs e)
        {
            AutoUpdateChecker.CheckForUpdateNow();
            // The labels are refreshed right away instead of waiting for the next timer tick.
            UpdateLabels();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Label label1;
        private GroupBox groupBox1;
        private Label lblAutoUpdateMethod;
        /// <summary>
        /// Its DialogResult of Cancel closes the dialog when it is clicked, without a Click
        /// handler.
        /// </summary>
        private Button btnClose;
        private Label lblCurrentVersion;
        private Label label3;
        private Button btnCheckForUpdates;
        private Label lblLastCheckForUpdates;
        private Label label4;
        /// <summary>
        /// The timer is created with the components container, so it is disposed together with that
        /// container.
        /// </summary>
        private System.Windows.Forms.Timer timerRefresh;
        private Label lblStatus;
        private Label label5;
        private GroupBox groupBox2;
        private LinkLabel lnkPrivacyPolicy;
        private CheckBox chkReportErrors;
        private Label label6;
        private GroupBox groupBox3;
        private Label labelProtectMessageDefault;
        private ComboBox cmbProtectMessageDefault;
        private Label labelProtectNew3rdPartyMail;
        private ComboBox cmbProtectNew3rdPartyMail;
        private LinkLabel linkAdvanced;
        private LinkLabel lnkGoDownloadPage;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container owns timerRefresh, so disposing the container stops and
            // releases the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lnkGoDownloadPage = new System.Windows.Forms.LinkLabel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblLastCheckForUpdates = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lblCurrentVersion = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnCheckForUpdates = new System.Windows.Forms.Button();
            this.lblAutoUpdateMethod = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lnkPrivacyPolicy = new System.Windows.Forms.LinkLabel();
            this.chkReportErrors = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.labelProtectMessageDefault = new System.Windows.Forms.Label();
            this.cmbProtectMessageDefault = new System.Windows.Forms.ComboBox();
            this.labelProtectNew3rdPartyMail = new System.Windows.Forms.Label();
            this.cmbProtectNew3rdPartyMail = new System.Windows.Forms.ComboBox();
            this.linkAdvanced = new System.Windows.Forms.LinkLabel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(126, 28);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(302, 31);
            this.label1.TabIndex = 0;
            this.label1.Text = "PritaTo Options";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lnkGoDownloadPage);
            this.groupBox1.Controls.Add(this.lblStatus);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.lblLastCheckForUpdates);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.lblCurrentVersion);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.btnCheckForUpdates);
            this.groupBox1.Controls.Add(this.lblAutoUpdateMethod);
            this.groupBox1.Location = new System.Drawing.Point(24, 275);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox1.Size = new System.Drawing.Size(972, 237);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Automatic Updates";
            // 
            // lnkGoDownloadPage
            // 
            this.lnkGoDownloadPage.AutoSize = true;
            this.lnkGoDownloadPage.Location = new System.Drawing.Point(576, 139);
            this.lnkGoDownloadPage.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lnkGoDownloadPage.Name = "lnkGoDownloadPage";
            this.lnkGoDownloadPage.Size = new System.Drawing.Size(170, 25);
            this.lnkGoDownloadPage.TabIndex = 7;
            this.lnkGoDownloadPage.TabStop = true;
            this.lnkGoDownloadPage.Text = "[download page]";
            this.lnkGoDownloadPage.Visible = false;
            this.lnkGoDownloadPage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkGoDownloadPage_LinkClicked);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(160, 141);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(82, 25);
            this.lblStatus.TabIndex = 5;
            this.lblStatus.Text = "[status]";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(76, 141);
            this.label5.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(79, 25);
            this.label5.TabIndex = 4;
            this.label5.Text = "Status:";
            // 
            // lblLastCheckForUpdates
            // 
            this.lblLastCheckForUpdates.AutoSize = true;
            this.lblLastCheckForUpdates.Location = new System.Drawing.Point(160, 184);
            this.lblLastCheckForUpdates.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblLastCheckForUpdates.Name = "lblLastCheckForUpdates";
            this.lblLastCheckForUpdates.Size = new System.Drawing.Size(112, 25);
            this.lblLastCheckForUpdates.TabIndex = 5;
            this.lblLastCheckForUpdates.Text = "[date/time]";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(30, 184);
            this.label4.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(122, 25);
            this.label4.TabIndex = 4;
            this.label4.Text = "Last check:";
            // 
            // lblCurrentVersion
            // 
            this.lblCurrentVersion.AutoSize = true;
            this.lblCurrentVersion.Location = new System.Drawing.Point(160, 98);
            this.lblCurrentVersion.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblCurrentVersion.Name = "lblCurrentVersion";
            this.lblCurrentVersion.Size = new System.Drawing.Size(90, 25);
            this.lblCurrentVersion.TabIndex = 3;
            this.lblCurrentVersion.Text = "[0.0.0.0]";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 98);
            this.label3.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(140, 25);
            this.label3.TabIndex = 2;
            this.label3.Text = "Your version:";
            // 
            // btnCheckForUpdates
            // 
            this.btnCheckForUpdates.Location = new System.Drawing.Point(720, 169);
            this.btnCheckForUpdates.Margin = new System.Windows.Forms.Padding(6);
            this.btnCheckForUpdates.Name = "btnCheckForUpdates";
            this.btnCheckForUpdates.Size = new System.Drawing.Size(234, 44);
            this.btnCheckForUpdates.TabIndex = 6;
            this.btnCheckForUpdates.Text = "Check for updates";
            this.btnCheckForUpdates.Click += new System.EventHandler(this.btnCheckForUpdates_Click);
            // 
            // lblAutoUpdateMethod
            // 
            this.lblAutoUpdateMethod.Location = new System.Drawing.Point(12, 39);
            this.lblAutoUpdateMethod.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lblAutoUpdateMethod.Name = "lblAutoUpdateMethod";
            this.lblAutoUpdateMethod.Size = new System.Drawing.Size(942, 59);
            this.lblAutoUpdateMethod.TabIndex = 0;
            this.lblAutoUpdateMethod.Text = "PritaTo will periodically check for software updates and install them aut" +
    "omatically.";
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(846, 693);
            this.btnClose.Margin = new System.Windows.Forms.Padding(6);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(150, 44);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // timerRefresh
            // 
            this.timerRefresh.Enabled = true;
            this.timerRefresh.Interval = 1000;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lnkPrivacyPolicy);
            this.groupBox2.Controls.Add(this.chkReportErrors);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(24, 524);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox2.Size = new System.Drawing.Size(972, 158);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Software Improvement Program";
            // 
            // lnkPrivacyPolicy
            // 
            this.lnkPrivacyPolicy.AutoSize = true;
            this.lnkPrivacyPolicy.Location = new System.Drawing.Point(752, 118);
            this.lnkPrivacyPolicy.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.lnkPrivacyPolicy.Name = "lnkPrivacyPolicy";
            this.lnkPrivacyPolicy.Size = new System.Drawing.Size(199, 25);
            this.lnkPrivacyPolicy.TabIndex = 2;
            this.lnkPrivacyPolicy.TabStop = true;
            this.lnkPrivacyPolicy.Text = "View Privacy Policy";
            this.lnkPrivacyPolicy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkPrivacyPolicy_LinkClicked);
            // 
            // chkReportErrors
            // 
            this.chkReportErrors.AutoSize = true;
            this.chkReportErrors.Location = new System.Drawing.Point(24, 116);
            this.chkReportErrors.Margin = new System.Windows.Forms.Padding(6);
            this.chkReportErrors.Name = "chkReportErrors";
            this.chkReportErrors.Size = new System.Drawing.Size(555, 29);
            this.chkReportErrors.TabIndex = 1;
            this.chkReportErrors.Text = "Yes, automatically send error data to PritaTo.";
            this.chkReportErrors.UseVisualStyleBackColor = true;
            this.chkReportErrors.CheckedChanged += new System.EventHandler(this.chkReportErrors_CheckedChanged);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(18, 44);
            this.label6.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(926, 66);
            this.label6.TabIndex = 0;
            this.label6.Text = "By participating in the Software Improvement Program, you can help us detect and " +
    "fix bugs more quickly.  No email content will be associated with an error report" +
    ".";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.labelProtectMessageDefault);
            this.groupBox3.Controls.Add(this.cmbProtectMessageDefault);
            this.groupBox3.Controls.Add(this.labelProtectNew3rdPartyMail);
            this.groupBox3.Controls.Add(this.cmbProtectNew3rdPartyMail);
            this.groupBox3.Location = new System.Drawing.Point(24, 117);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(6);
            this.groupBox3.Size = new System.Drawing.Size(972, 147);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Basic Settings";
            // 
            // labelProtectMessageDefault
            // 
            this.labelProtectMessageDefault.Location = new System.Drawing.Point(28, 42);
            this.labelProtectMessageDefault.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProtectMessageDefault.Name = "labelProtectMessageDefault";
            this.labelProtectMessageDefault.Size = new System.Drawing.Size(360, 39);
            this.labelProtectMessageDefault.TabIndex = 0;
            this.labelProtectMessageDefault.Text = "Protect New Messages by Default";
            // 
            // cmbProtectMessageDefault
            // 
            this.cmbProtectMessageDefault.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtectMessageDefault.Location = new System.Drawing.Point(464, 31);
            this.cmbProtectMessageDefault.Margin = new System.Windows.Forms.Padding(6);
            this.cmbProtectMessageDefault.Name = "cmbProtectMessageDefault";
            this.cmbProtectMessageDefault.Size = new System.Drawing.Size(246, 33);
            this.cmbProtectMessageDefault.TabIndex = 0;
            this.cmbProtectMessageDefault.SelectedValueChanged += new System.EventHandler(this.cmbProtectMessageDefault_SelectedValueChanged);
            // 
            // labelProtectNew3rdPartyMail
            // 
            this.labelProtectNew3rdPartyMail.Location = new System.Drawing.Point(28, 97);
            this.labelProtectNew3rdPartyMail.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.labelProtectNew3rdPartyMail.Name = "labelProtectNew3rdPartyMail";
            this.labelProtectNew3rdPartyMail.Size = new System.Drawing.Size(424, 34);
            this.labelProtectNew3rdPartyMail.TabIndex = 1;
            this.labelProtectNew3rdPartyMail.Text = "Protect Third Party Messages by Default";
            // 
            // cmbProtectNew3rdPartyMail
            // 
            this.cmbProtectNew3rdPartyMail.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtectNew3rdPartyMail.Location = new System.Drawing.Point(464, 86);
            this.cmbProtectNew3rdPartyMail.Margin = new System.Windows.Forms.Padding(6);
            this.cmbProtectNew3rdPartyMail.Name = "cmbProtectNew3rdPartyMail";
            this.cmbProtectNew3rdPartyMail.Size = new System.Drawing.Size(246, 33);
            this.cmbProtectNew3rdPartyMail.TabIndex = 1;
            this.cmbProtectNew3rdPartyMail.SelectedValueChanged += new System.EventHandler(this.cmbProtectNew3rdPartyMail_SelectedValueChanged);
            // 
            // linkAdvanced
            // 
            this.linkAdvanced.AutoSize = true;
            this.linkAdvanced.Location = new System.Drawing.Point(24, 702);
            this.linkAdvanced.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.linkAdvanced.Name = "linkAdvanced";
            this.linkAdvanced.Size = new System.Drawing.Size(206, 25);
            this.linkAdvanced.TabIndex = 5;
            this.linkAdvanced.TabStop = true;
            this.linkAdvanced.Text = "Advanced Options...";
            this.linkAdvanced.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAdvanced_LinkClicked);
            // 
            // OptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1020, 764);
            this.Controls.Add(this.linkAdvanced);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(6);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PritaTo Options";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
