/*
 * Hosts a fixed-size Advanced Options dialog: its tabs show settings objects in property grids,
 * and the links on its Support tab run test, diagnostics and log actions. The caller assigns
 * OptionsWrapper and OptionsWrapperMailApp before the form loads. OnLoad then binds them to their
 * grids, widens each grid's label column through reflection, and picks the visible tab and log
 * buttons from the Shift key and IsOutlookAddin. Holding Shift alone adds a developer grid bound
 * to the current user's service URL. Sending the log through Outlook goes to whoever handles
 * SendDiagnosticsLog, while the other links call static helpers directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using PritaTo.Client.Common.Support;
using PritaTo.Client.Common.UI;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Base for the objects shown in the settings grids, giving subclasses a shared restart prompt.
    /// </summary>
    public abstract class AdvancedOptionsBrowsableWrapperBase
    {
        /// <summary>
        /// Only informs the user with a modal OK box titled with the short product name; it does
        /// not restart anything or change any setting.
        /// </summary>
        protected void TellOutlookUserNeedRestart()
        {
            MessageBox.Show("For this setting change to take effect, you will need to restart Outlook.",
               Branding.Current.ProductNameShort,
               System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
    }

    public class AdvancedOptionsForm : BaseForm
    {
        /// <summary>
        /// Becomes true only at the very end of OnLoad, after both grids are bound and the tabs are
        /// set up.
        /// </summary>
        private bool _itemsLoaded = false;
        /// <summary>
        /// Share of grid width given to the label column; for an 838-pixel grid, 838 * 40 / 100 =
        /// 335 pixels.
        /// </summary>
        const int LABEL_COLUMN_PERCENT = 40;

        /// <summary>
        /// Read once in OnLoad when Shift is not held: true selects the Outlook tab and shows both
        /// log links, false selects the General tab and hides the Outlook log link.
        /// </summary>
        public bool IsOutlookAddin = true;

        public AdvancedOptionsForm()
        {
            InitializeComponent();

            // if we are not in an outlook window, display advanced options in task bar
            if (this.Owner == null)
                ShowInTaskbar = true;

            // Runs after InitializeComponent, so this tooltip replaces the placeholder text the
            // designer code assigned to the same link.
            toolTip.SetToolTip(btnViewLog, ErrorHandling.LogFilePath);
        }

        /// <summary>
        /// Bound to the Outlook Add-in grid during OnLoad, so it must be assigned before the form
        /// is shown; later changes are not picked up.
        /// </summary>
        public AdvancedOptionsBrowsableWrapperBase OptionsWrapper { get; set; }
        public AdvancedOptionsBrowsableWrapperBase OptionsWrapperMailApp { get; set; }

        public event EventHandler SendDiagnosticsLog;

        /// <summary>
        /// Lets the host relabel the Outlook log link without reaching into the designer field.
        /// </summary>
        public string SendDiagnosticsLogText
        {
            get { return btnSendLog.Text; }
            set { btnSendLog.Text = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // A null wrapper is allowed and just leaves the grid empty.
            outlookAddinPropGrid.SelectedObject = this.OptionsWrapper;
            SetLabelColumnWidth(outlookAddinPropGrid);

            webAppPropGrid.SelectedObject = this.OptionsWrapperMailApp;
            SetLabelColumnWidth(webAppPropGrid);

            // if Shift key is down, display dev settings
            if (ModifierKeys == Keys.Shift)
            {
                devPropGrid.SelectedObject = new AdvancedOptionsBrowsableWrapperDeveloper();
                SetLabelColumnWidth(devPropGrid);
                settingsTabControl.SelectedTab = devSettingsTab;
                btnSendLog.Visible = false;
                btnComposeSendLog.Visible = false;
            }
            else
            {
                // hide dev settings tab if not displaying
                settingsTabControl.TabPages.Remove(devSettingsTab);

                // display the first "visible" panel
                if (IsOutlookAddin)
                {
                    settingsTabControl.SelectedTab = outlookSettingsTab;
                    btnSendLog.Visible = true;
                    btnComposeSendLog.Visible = true;
                }
                else
                {
                    settingsTabControl.SelectedTab = mailAppSettingsTab;
                    btnSendLog.Visible = false;
                    btnComposeSendLog.Visible = true;
                }
            }

            _itemsLoaded = true;
        }

        private void advancedOptions_ItemCheck(object sender, ItemCheckEventArgs e)
        {
        }

        private void btnSendLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // With no subscriber, clicking the Outlook log link does nothing.
            if (this.SendDiagnosticsLog != null)
            {
                this.SendDiagnosticsLog(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the width of the PropertyGrid's label column to the desired percentage (40%)
        /// </summary>
        /// <param name="grid">The PropertyGrid to modify</param>
        private void SetLabelColumnWidth(PropertyGrid grid)
        {
            // Every failure path, whether a missing private member or an exception, returns
            // quietly and leaves the grid's default splitter position.
            try
            {
                // Skips grids that have not been laid out, since a zero width would put the
                // splitter at the left edge.
                if (grid == null || grid.Width <= 0)
                    return;

                // calc desired width, 40%
                int width = (grid.Width * LABEL_COLUMN_PERCENT) / 100;

                // find private member
                FieldInfo fi = grid.GetType().GetField("gridView", BindingFlags.Instance | BindingFlags.NonPublic);
                if (fi == null)
                    return;

                // get gridView
                Control view = fi.GetValue(grid) as Control;
                if (view == null)
                    return;

                // call pvt method MoveSplitterTo
                MethodInfo mi = view.GetType().GetMethod("MoveSplitterTo", BindingFlags.Instance | BindingFlags.NonPublic);
                if (mi == null)
                    return;

                // invoke
                mi.Invoke(view, new object[] { width });
            }
            catch (Exception)
            { 
            }
        }

        private void AdvancedOptionsForm_Load(object sender, EventArgs e)
        {

        }

        private void btnComposeSendLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ContactSupportHelper.ComposeDraftToSupport(true);
        }

        private void btnTestMapi_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SendTestMessageHelper.TestMapi(false);
        }

        private void btnTestMailTo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            SendTestMessageHelper.TestMailTo(null);
        }

        private void btnSetMailDefault_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DefaultMailAppHelper.ShowWindowsDefaultPrograms();
        }

        private void btnContactSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ContactSupportHelper.ComposeDraftToSupport(false);
        }

        private void btnNetworkDiagnostics_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            NetworkDiagnosticsForm frm = new NetworkDiagnosticsForm();
            frm.ShowDialog(this);
        }

        private void btnViewLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowDiagnosticsLog();
        }

        private void ShowDiagnosticsLog()
        {
            // Hands the log path to the shell, so the file opens in whatever program is associated
            // with it.
            Process.Start(ErrorHandling.LogFilePath);
        }

        private void btnOutlookDiagnostics_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Writes the resiliency registry settings to the diagnostics log; nothing is shown in
            // the dialog itself.
            PritaTo.Client.Common.Support.OutlookDiagnostics outlookDiag = new PritaTo.Client.Common.Support.OutlookDiagnostics();
            outlookDiag.LogResiliencyRegistrySettings();
        }

        #region Designer
        private IContainer components;
        private Button btnClose;
        private LinkLabel btnSendLog;
        private TabPage devSettingsTab;
        private PropertyGrid devPropGrid;
        private TabPage outlookSettingsTab;
        private PropertyGrid outlookAddinPropGrid;
        private TabPage mailAppSettingsTab;
        private PropertyGrid webAppPropGrid;
        private TabControl settingsTabControl;
        private LinkLabel btnComposeSendLog;
        private TabPage supportTab;
        private LinkLabel btnTestMapi;
        private LinkLabel btnTestMailTo;
        private LinkLabel btnSetMailToDefault;
        private GroupBox groupAdvancedSupport;
        private LinkLabel btnContactSupport;
        private GroupBox groupSupport;
        private GroupBox groupTest;
        private GroupBox groupSetDefault;
        private LinkLabel btnViewLog;
        private LinkLabel btnNetworkDiagnostics;
        private ToolTip toolTip;
        private GroupBox groupOutlook;
        private LinkLabel btnOutlookDiagnostics;

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, before the base form releases
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds the tabs in the order General, Outlook Add-in, Support, Development. It sets
        /// btnClose as CancelButton, so Escape closes the dialog with DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AdvancedOptionsForm));
            this.btnClose = new Button();
            this.btnSendLog = new LinkLabel();
            this.devSettingsTab = new TabPage();
            this.devPropGrid = new PropertyGrid();
            this.outlookSettingsTab = new TabPage();
            this.outlookAddinPropGrid = new PropertyGrid();
            this.mailAppSettingsTab = new TabPage();
            this.webAppPropGrid = new PropertyGrid();
            this.settingsTabControl = new TabControl();
            this.supportTab = new TabPage();
            this.groupSupport = new GroupBox();
            this.btnContactSupport = new LinkLabel();
            this.groupTest = new GroupBox();
            this.btnTestMailTo = new LinkLabel();
            this.btnTestMapi = new LinkLabel();
            this.groupSetDefault = new GroupBox();
            this.btnSetMailToDefault = new LinkLabel();
            this.groupAdvancedSupport = new GroupBox();
            this.btnViewLog = new LinkLabel();
            this.btnNetworkDiagnostics = new LinkLabel();
            this.btnComposeSendLog = new LinkLabel();
            this.toolTip = new ToolTip(this.components);
            this.groupOutlook = new GroupBox();
            this.btnOutlookDiagnostics = new LinkLabel();
            this.devSettingsTab.SuspendLayout();
            this.outlookSettingsTab.SuspendLayout();
            this.mailAppSettingsTab.SuspendLayout();
            this.settingsTabControl.SuspendLayout();
            this.supportTab.SuspendLayout();
            this.groupSupport.SuspendLayout();
            this.groupTest.SuspendLayout();
            this.groupSetDefault.SuspendLayout();
            this.groupAdvancedSupport.SuspendLayout();
            this.groupOutlook.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(726, 738);
            this.btnClose.Margin = new Padding(6, 6, 6, 6);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(150, 44);
            this.btnClose.TabIndex = 6;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // btnSendLog
            // 
            this.btnSendLog.AutoSize = true;
            this.btnSendLog.Location = new Point(42, 156);
            this.btnSendLog.Margin = new Padding(6, 0, 6, 0);
            this.btnSendLog.Name = "btnSendLog";
            this.btnSendLog.Size = new Size(444, 25);
            this.btnSendLog.TabIndex = 8;
            this.btnSendLog.TabStop = true;
            this.btnSendLog.Text = "Send diagnostics log using Microsoft Outlook";
            this.btnSendLog.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnSendLog_LinkClicked);
            // 
            // devSettingsTab
            // 
            this.devSettingsTab.Controls.Add(this.devPropGrid);
            this.devSettingsTab.Location = new Point(8, 39);
            this.devSettingsTab.Margin = new Padding(0);
            this.devSettingsTab.Name = "devSettingsTab";
            this.devSettingsTab.Size = new Size(838, 636);
            this.devSettingsTab.TabIndex = 2;
            this.devSettingsTab.Text = "Development";
            this.devSettingsTab.UseVisualStyleBackColor = true;
            // 
            // devPropGrid
            // 
            this.devPropGrid.CategoryForeColor = SystemColors.InactiveCaptionText;
            this.devPropGrid.Dock = DockStyle.Fill;
            this.devPropGrid.Location = new Point(0, 0);
            this.devPropGrid.Margin = new Padding(6, 6, 6, 6);
            this.devPropGrid.Name = "devPropGrid";
            this.devPropGrid.Size = new Size(838, 636);
            this.devPropGrid.TabIndex = 8;
            // 
            // outlookSettingsTab
            // 
            this.outlookSettingsTab.Controls.Add(this.outlookAddinPropGrid);
            this.outlookSettingsTab.Location = new Point(8, 39);
            this.outlookSettingsTab.Margin = new Padding(0);
            this.outlookSettingsTab.Name = "outlookSettingsTab";
            this.outlookSettingsTab.Size = new Size(838, 636);
            this.outlookSettingsTab.TabIndex = 0;
            this.outlookSettingsTab.Text = "Outlook Add-in";
            this.outlookSettingsTab.UseVisualStyleBackColor = true;
            // 
            // outlookAddinPropGrid
            // 
            this.outlookAddinPropGrid.CategoryForeColor = SystemColors.InactiveCaptionText;
            this.outlookAddinPropGrid.Dock = DockStyle.Fill;
            this.outlookAddinPropGrid.Location = new Point(0, 0);
            this.outlookAddinPropGrid.Margin = new Padding(6, 6, 6, 6);
            this.outlookAddinPropGrid.Name = "outlookAddinPropGrid";
            this.outlookAddinPropGrid.Size = new Size(838, 636);
            this.outlookAddinPropGrid.TabIndex = 7;
            // 
            // mailAppSettingsTab
            // 
            this.mailAppSettingsTab.Controls.Add(this.webAppPropGrid);
            this.mailAppSettingsTab.Location = new Point(8, 39);
            this.mailAppSettingsTab.Margin = new Padding(0);
            this.mailAppSettingsTab.Name = "mailAppSettingsTab";
            this.mailAppSettingsTab.Size = new Size(838, 636);
            this.mailAppSettingsTab.TabIndex = 1;
            this.mailAppSettingsTab.Text = "General";
            this.mailAppSettingsTab.UseVisualStyleBackColor = true;
            // 
            // webAppPropGrid
            // 
            this.webAppPropGrid.CategoryForeColor = SystemColors.InactiveCaptionText;
            this.webAppPropGrid.Dock = DockStyle.Fill;
            this.webAppPropGrid.Location = new Point(0, 0);
            this.webAppPropGrid.Margin = new Padding(6, 6, 6, 6);
            this.webAppPropGrid.Name = "webAppPropGrid";
            this.webAppPropGrid.Size = new Size(838, 636);
            this.webAppPropGrid.TabIndex = 8;
            // 
            // settingsTabControl
            // 
            this.settingsTabControl.Controls.Add(this.mailAppSettingsTab);
            this.settingsTabControl.Controls.Add(this.outlookSettingsTab);
            this.settingsTabControl.Controls.Add(this.supportTab);
            this.settingsTabControl.Controls.Add(this.devSettingsTab);
            this.settingsTabControl.Location = new Point(28, 25);
            this.settingsTabControl.Margin = new Padding(6, 6, 6, 6);
            this.settingsTabControl.Name = "settingsTabControl";
            this.settingsTabControl.SelectedIndex = 0;
            this.settingsTabControl.Size = new Size(854, 683);
            this.settingsTabControl.TabIndex = 9;
            // 
            // supportTab
            // 
            this.supportTab.BackColor = SystemColors.Control;
            this.supportTab.Controls.Add(this.groupOutlook);
            this.supportTab.Controls.Add(this.groupSupport);
            this.supportTab.Controls.Add(this.groupTest);
            this.supportTab.Controls.Add(this.groupSetDefault);
            this.supportTab.Controls.Add(this.groupAdvancedSupport);
            this.supportTab.Location = new Point(8, 39);
            this.supportTab.Margin = new Padding(6, 6, 6, 6);
            this.supportTab.Name = "supportTab";
            this.supportTab.Size = new Size(838, 636);
            this.supportTab.TabIndex = 3;
            this.supportTab.Text = "Support";
            // 
            // groupSupport
            // 
            this.groupSupport.Controls.Add(this.btnContactSupport);
            this.groupSupport.Location = new Point(34, 25);
            this.groupSupport.Margin = new Padding(6, 6, 6, 6);
            this.groupSupport.Name = "groupSupport";
            this.groupSupport.Padding = new Padding(6, 6, 6, 6);
            this.groupSupport.Size = new Size(766, 72);
            this.groupSupport.TabIndex = 19;
            this.groupSupport.TabStop = false;
            this.groupSupport.Text = "Support";
            // 
            // btnContactSupport
            // 
            this.btnContactSupport.AutoSize = true;
            this.btnContactSupport.Location = new Point(42, 33);
            this.btnContactSupport.Margin = new Padding(6, 0, 6, 0);
            this.btnContactSupport.Name = "btnContactSupport";
            this.btnContactSupport.Size = new Size(167, 25);
            this.btnContactSupport.TabIndex = 14;
            this.btnContactSupport.TabStop = true;
            this.btnContactSupport.Text = "Contact Support";
            this.btnContactSupport.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnContactSupport_LinkClicked);
            // 
            // groupTest
            // 
            this.groupTest.Controls.Add(this.btnTestMailTo);
            this.groupTest.Controls.Add(this.btnTestMapi);
            this.groupTest.Location = new Point(34, 188);
            this.groupTest.Margin = new Padding(6, 6, 6, 6);
            this.groupTest.Name = "groupTest";
            this.groupTest.Padding = new Padding(6, 6, 6, 6);
            this.groupTest.Size = new Size(766, 109);
            this.groupTest.TabIndex = 18;
            this.groupTest.TabStop = false;
            this.groupTest.Text = "Test Sending Messages";
            // 
            // btnTestMailTo
            // 
            this.btnTestMailTo.AutoSize = true;
            this.btnTestMailTo.Location = new Point(42, 73);
            this.btnTestMailTo.Margin = new Padding(6, 0, 6, 0);
            this.btnTestMailTo.Name = "btnTestMailTo";
            this.btnTestMailTo.Size = new Size(476, 25);
            this.btnTestMailTo.TabIndex = 12;
            this.btnTestMailTo.TabStop = true;
            this.btnTestMailTo.Text = "Test send message using default mailto: handler";
            this.btnTestMailTo.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnTestMailTo_LinkClicked);
            // 
            // btnTestMapi
            // 
            this.btnTestMapi.AutoSize = true;
            this.btnTestMapi.Location = new Point(42, 35);
            this.btnTestMapi.Margin = new Padding(6, 0, 6, 0);
            this.btnTestMapi.Name = "btnTestMapi";
            this.btnTestMapi.Size = new Size(470, 25);
            this.btnTestMapi.TabIndex = 11;
            this.btnTestMapi.TabStop = true;
            this.btnTestMapi.Text = "Test send message using default MAPI provider";
            this.btnTestMapi.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnTestMapi_LinkClicked);
            // 
            // groupSetDefault
            // 
            this.groupSetDefault.Controls.Add(this.btnSetMailToDefault);
            this.groupSetDefault.Location = new Point(34, 309);
            this.groupSetDefault.Margin = new Padding(6, 6, 6, 6);
            this.groupSetDefault.Name = "groupSetDefault";
            this.groupSetDefault.Padding = new Padding(6, 6, 6, 6);
            this.groupSetDefault.Size = new Size(766, 87);
            this.groupSetDefault.TabIndex = 17;
            this.groupSetDefault.TabStop = false;
            this.groupSetDefault.Text = "Set Default Programs for Windows";
            // 
            // btnSetMailToDefault
            // 
            this.btnSetMailToDefault.AutoSize = true;
            this.btnSetMailToDefault.Location = new Point(42, 44);
            this.btnSetMailToDefault.Margin = new Padding(6, 0, 6, 0);
            this.btnSetMailToDefault.Name = "btnSetMailToDefault";
            this.btnSetMailToDefault.Size = new Size(692, 25);
            this.btnSetMailToDefault.TabIndex = 13;
            this.btnSetMailToDefault.TabStop = true;
            this.btnSetMailToDefault.Text = "Set as Default Mail Program using Windows Default Programs Interface";
            this.btnSetMailToDefault.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnSetMailDefault_LinkClicked);
            // 
            // groupAdvancedSupport
            // 
            this.groupAdvancedSupport.Controls.Add(this.btnViewLog);
            this.groupAdvancedSupport.Controls.Add(this.btnNetworkDiagnostics);
            this.groupAdvancedSupport.Controls.Add(this.btnComposeSendLog);
            this.groupAdvancedSupport.Controls.Add(this.btnSendLog);
            this.groupAdvancedSupport.Location = new Point(34, 410);
            this.groupAdvancedSupport.Margin = new Padding(6, 6, 6, 6);
            this.groupAdvancedSupport.Name = "groupAdvancedSupport";
            this.groupAdvancedSupport.Padding = new Padding(6, 6, 6, 6);
            this.groupAdvancedSupport.Size = new Size(766, 206);
            this.groupAdvancedSupport.TabIndex = 16;
            this.groupAdvancedSupport.TabStop = false;
            this.groupAdvancedSupport.Text = "Advanced Support";
            // 
            // btnViewLog
            // 
            this.btnViewLog.AutoSize = true;
            this.btnViewLog.Location = new Point(42, 79);
            this.btnViewLog.Margin = new Padding(6, 0, 6, 0);
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.Size = new Size(208, 25);
            this.btnViewLog.TabIndex = 12;
            this.btnViewLog.TabStop = true;
            this.btnViewLog.Text = "View diagnostics log";
            this.toolTip.SetToolTip(this.btnViewLog, "the tool");
            this.btnViewLog.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnViewLog_LinkClicked);
            // 
            // btnNetworkDiagnostics
            // 
            this.btnNetworkDiagnostics.AutoSize = true;
            this.btnNetworkDiagnostics.Location = new Point(42, 40);
            this.btnNetworkDiagnostics.Margin = new Padding(6, 0, 6, 0);
            this.btnNetworkDiagnostics.Name = "btnNetworkDiagnostics";
            this.btnNetworkDiagnostics.Size = new Size(283, 25);
            this.btnNetworkDiagnostics.TabIndex = 11;
            this.btnNetworkDiagnostics.TabStop = true;
            this.btnNetworkDiagnostics.Text = "Perform network diagnostics";
            this.btnNetworkDiagnostics.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnNetworkDiagnostics_LinkClicked);
            // 
            // btnComposeSendLog
            // 
            this.btnComposeSendLog.AutoSize = true;
            this.btnComposeSendLog.Location = new Point(42, 117);
            this.btnComposeSendLog.Margin = new Padding(6, 0, 6, 0);
            this.btnComposeSendLog.Name = "btnComposeSendLog";
            this.btnComposeSendLog.Size = new Size(423, 25);
            this.btnComposeSendLog.TabIndex = 10;
            this.btnComposeSendLog.TabStop = true;
            this.btnComposeSendLog.Text = "Send diagnostics log using PritaTo";
            this.btnComposeSendLog.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnComposeSendLog_LinkClicked);
            // 
            // groupOutlook
            // 
            this.groupOutlook.Controls.Add(this.btnOutlookDiagnostics);
            this.groupOutlook.Location = new Point(34, 104);
            this.groupOutlook.Name = "groupOutlook";
            this.groupOutlook.Size = new Size(766, 73);
            this.groupOutlook.TabIndex = 20;
            this.groupOutlook.TabStop = false;
            this.groupOutlook.Text = "Outlook";
            // 
            // btnOutlookDiagnostics
            // 
            this.btnOutlookDiagnostics.AutoSize = true;
            this.btnOutlookDiagnostics.Location = new Point(41, 33);
            this.btnOutlookDiagnostics.Name = "btnOutlookDiagnostics";
            this.btnOutlookDiagnostics.RightToLeft = RightToLeft.No;
            this.btnOutlookDiagnostics.Size = new Size(282, 25);
            this.btnOutlookDiagnostics.TabIndex = 0;
            this.btnOutlookDiagnostics.TabStop = true;
            this.btnOutlookDiagnostics.Text = "Perform Outlook diagnostics";
            this.btnOutlookDiagnostics.LinkClicked += new LinkLabelLinkClickedEventHandler(this.btnOutlookDiagnostics_LinkClicked);
            // 
            // AdvancedOptionsForm
            // 
            this.AutoScaleDimensions = new SizeF(12F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(908, 815);
            this.Controls.Add(this.settingsTabControl);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(6, 6, 6, 6);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedOptionsForm";
            this.ShowHeader = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Advanced Options";
            this.Load += new EventHandler(this.AdvancedOptionsForm_Load);
            this.devSettingsTab.ResumeLayout(false);
            this.outlookSettingsTab.ResumeLayout(false);
            this.mailAppSettingsTab.ResumeLayout(false);
            this.settingsTabControl.ResumeLayout(false);
            this.supportTab.ResumeLayout(false);
            this.groupSupport.ResumeLayout(false);
            this.groupSupport.PerformLayout();
            this.groupTest.ResumeLayout(false);
            this.groupTest.PerformLayout();
            this.groupSetDefault.ResumeLayout(false);
            this.groupSetDefault.PerformLayout();
            this.groupAdvancedSupport.ResumeLayout(false);
            this.groupAdvancedSupport.PerformLayout();
            this.groupOutlook.ResumeLayout(false);
            this.groupOutlook.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        #region AdvancedOptionsBrowsableWrapperDeveloper class
        /// <summary>
        /// Reads and writes PritaToSettings.CurrentUser directly, so an edit in the developer grid
        /// takes effect as soon as the grid commits it. The DefaultValue attribute only decides
        /// when the grid shows the value as changed and what Reset restores.
        /// </summary>
        class AdvancedOptionsBrowsableWrapperDeveloper
        {
            [Category("Development"), Description(""), DefaultValue("https://ws.mailservice.example"), DisplayName("Service URL")]
            public string ServiceURL
            {
                get
                {
                    return PritaToSettings.CurrentUser.WebServiceUrl;
                }
                set
                {
                    PritaToSettings.CurrentUser.WebServiceUrl = value;
                }
            }
        }
        #endregion

        #region AdvancedOptionItem class
        /// <summary>
        /// Pairs display text with a callback. ToString supplies the text a list control shows, and
        /// CheckDidChange forwards the new checked state to the callback, doing nothing when it is
        /// null.
        /// </summary>
        class AdvancedOptionItem
        {
            public delegate void CheckChangedHandler(bool newValue);

            private string _text;
            private CheckChangedHandler _handler;

            public AdvancedOptionItem(string text, CheckChangedHandler handler)
            {
                _text = text;
                _handler = handler;
            }

            public override string ToString()
            {
                return _text;
            }

            public void CheckDidChange(bool newValue)
            {
                if (_handler != null)
                {
                    _handler(newValue);
                }
            }
        }
        #endregion

    }
}
