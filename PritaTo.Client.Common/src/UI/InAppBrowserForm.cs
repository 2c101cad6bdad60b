/*
 * Shows a web page inside a dialog. When the form loads, it gets the shared WebView2 environment,
 * attaches the control to it, hooks the page events and navigates to InitialUrl. After each
 * navigation the window title follows the page title. Popup requests never open inside the
 * control: web links among them go to the system. Setup failures are logged and shown in the title
 * bar rather than thrown to the caller.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
	public class InAppBrowserForm : Form
	{
		private System.ComponentModel.IContainer components = null;

		public InAppBrowserForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Read once, in the Load handler, so it must be set before the form is shown; later
		/// changes do not navigate.
		/// </summary>
		public string InitialUrl { get; set; }

        /// <summary>
        /// async void because it is an event handler, so every failure is caught here; nothing
        /// awaits this method to observe an exception.
        /// </summary>
        private async void InAppBrowserForm_Load(object sender, EventArgs e)
        {
            this.Text = "Loading...";
            try
            {
                var env = await WebView2Helper.GetEnvironmentAsync();
                // CoreWebView2 stays null until this completes, so the handlers and the navigation
                // must come after it.
                await webBrowser.EnsureCoreWebView2Async(env);

                // Sync window title with the loaded page's <title>
                webBrowser.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

                // Open popups in system browser
                webBrowser.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

                webBrowser.CoreWebView2.Navigate(InitialUrl);
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, false);
                this.Text = "Failed to load browser.";
            }
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            string htmlTitle;
            try
            {
                htmlTitle = webBrowser.CoreWebView2.DocumentTitle;
                // The title is read here and the update is queued to the UI thread with
                // BeginInvoke, so this handler does not block on the form.
                this.BeginInvoke((System.Action)(() =>
                {
                    if (!string.IsNullOrEmpty(htmlTitle))
                        this.Text = htmlTitle;
                    else
                        this.Text = "Loading...";
                }));
            }
            catch
            {
                // CoreWebView2 or the form may already be disposed - ignore
            }
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Set before the URI checks, so even a rejected request opens no WebView2 popup
            // window; it is simply dropped.
            e.Handled = true;
            Uri uri;
            // Only absolute http or https addresses pass; a relative, malformed or other-scheme
            // URI (mailto, file) is ignored silently.
            if (!string.IsNullOrEmpty(e.Uri)
                && Uri.TryCreate(e.Uri, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Docks the browser to fill a 734 by 386 client area, removes the minimize and maximize
		/// buttons, centres the form on its parent and wires the Load handler that starts the
		/// browser.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InAppBrowserForm));
            this.webBrowser = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.webBrowser)).BeginInit();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.AllowExternalDrop = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(734, 386);
            this.webBrowser.TabIndex = 0;
            // 
            // InAppBrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(734, 386);
            this.Controls.Add(this.webBrowser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InAppBrowserForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "InAppBrowserForm";
            this.Load += new System.EventHandler(this.InAppBrowserForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.webBrowser)).EndInit();
            this.ResumeLayout(false);

		}

        private Microsoft.Web.WebView2.WinForms.WebView2 webBrowser;
    }
}
