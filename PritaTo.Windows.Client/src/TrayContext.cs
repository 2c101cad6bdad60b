/*
 * Runs the client as a tray icon whose context menu is the whole user interface. The menu's items
 * depend on whether an account is signed in, and each click goes to a handler that opens compose,
 * the inbox or sent web views, options, support or sign-in. ChangeSignInStatus sets the sign-in
 * item's text and rebuilds the menu. It runs at construction, after sign-in or sign-out, and on
 * every mouse-up over the icon, so changes made elsewhere show up at the next click. Program calls
 * HideMyIcon on its exit paths, and the Exit item closes through Program.ExitCloseProgram.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using PritaTo.Windows.Client.Properties;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Support;
using PritaTo.Client.Common.UI;

namespace PritaTo.Windows.Client
{
    /// <summary>
    /// With no main form, the message loop started by Application.Run keeps going until
    /// ExitCloseProgram calls Application.Exit.
    /// </summary>
    public class TrayContext : ApplicationContext
    {
        /// <summary>
        /// Created by the field initializer, outside the constructor's try block, so HideMyIcon has
        /// an icon to hide even when building the menu throws.
        /// </summary>
        private NotifyIcon _notifyIcon = new NotifyIcon();

        /// <summary>
        /// Of these items, only the sign-in item changes its text; the rest keep the captions they
        /// are given in the constructor.
        /// </summary>
        private MenuItem _signInOrOutMenuItem;
        private MenuItem _optionsMenuItem;
        private MenuItem _profileMenuItem;
        private MenuItem _composeMenuItem;
        private MenuItem _inboxMenuItem;
        private MenuItem _sentMenuItem;
        private MenuItem _contactSupportMenuItem;
        private MenuItem _aboutMenuItem;
        private MenuItem _separatorMenuItem;
        private MenuItem _separatorMenuItem2;
        private MenuItem _exitMenuItem;
        private MenuItem _versionMenuItem;

        /// <summary>
        /// Any failure while building the menu or icon is logged and swallowed, leaving a tray
        /// context that may show no icon.
        /// </summary>
        public TrayContext()
        {
            try
            {
                _signInOrOutMenuItem = new MenuItem("Sign In", new EventHandler(SignInOrOut));
                _optionsMenuItem = new MenuItem("Advanced Options", new EventHandler(AdvancedSettings));
                _profileMenuItem = new MenuItem("My Account", new EventHandler(ShowProfile));
                _composeMenuItem = new MenuItem("Compose Secure Message", new EventHandler(ComposeNewMessage));
                _inboxMenuItem = new MenuItem("View Inbox", new EventHandler(ViewInbox));
                _sentMenuItem = new MenuItem("View Sent Messages", new EventHandler(ViewSent));
                _contactSupportMenuItem = new MenuItem("Contact Support", new EventHandler(ContactSupport));
                _aboutMenuItem = new MenuItem("About PritaTo", new EventHandler(About));
                // A caption of "-" makes a WinForms menu item draw as a separator line. There are
                // two separate objects because both appear in the signed-in menu at the same time.
                _separatorMenuItem = new MenuItem("-");
                _separatorMenuItem2 = new MenuItem("-");
                _aboutMenuItem = new MenuItem("About PritaTo", new EventHandler(About));
                _versionMenuItem = new MenuItem("Version Information", new EventHandler(VersionInfo));
                _exitMenuItem = new MenuItem("Exit", new EventHandler(ExitNow));

                // The menu is built before the icon is shown, so the first display already matches
                // the sign-in state.
                ChangeSignInStatus();

                _notifyIcon.Icon = global::PritaTo.Windows.Client.Properties.Resources.PritaToIcon;
                _notifyIcon.Text = "PritaTo";
                _notifyIcon.Visible = true;
                _notifyIcon.MouseUp += new MouseEventHandler(_notifyIcon_MouseUp);
            }
            catch (Exception ex)
            {
                ErrorHandling.LogOnce(ex);
            }
        }

        /// <summary>
        /// Exits through Program, which hides the icon before calling Application.Exit.
        /// </summary>
        void ExitNow(object sender, EventArgs e)
        {
            Program.ExitCloseProgram();
        }

        void VersionInfo(object sender, EventArgs e)
        {
            // This is Application.ProductVersion, read through Program.Version.
            string version = Program.Version();
            MessageBox.Show("PritaTo Client version:\n" + version, "PritaTo", MessageBoxButtons.OK);
        }

        public void HideMyIcon()
        {
            _notifyIcon.Visible = false;
        }

        /// <summary>
        /// Reads Account.Current on every call. For example, when the username is U, the item reads
        /// "Sign Out U"; when no one is signed in, it reads "Sign In".
        /// </summary>
        public void ChangeSignInStatus()
        {
            if (Account.Current.IsSignedIn)
            {
                _signInOrOutMenuItem.Text = string.Format("Sign Out {0}", Account.Current.Username);
            }
            else
            {
                _signInOrOutMenuItem.Text = "Sign In";
            }
            DrawTrayContextMenu();
        }

        private void DrawTrayContextMenu()
        {
            if (Account.Current.IsSignedIn)
            {
                // A fresh ContextMenu is built on each refresh; the same item objects are reused,
                // and signed-out users see only sign-in, options, support, version, about and
                // exit.
                _notifyIcon.ContextMenu = new ContextMenu(new MenuItem[]
                {
                    _composeMenuItem, _inboxMenuItem, _sentMenuItem,
                    _profileMenuItem,
                    _signInOrOutMenuItem,
                    _separatorMenuItem2,
                    _optionsMenuItem, _contactSupportMenuItem, _separatorMenuItem, _versionMenuItem, _aboutMenuItem, _exitMenuItem
                });
            }
            else
            {
                // When signed out, compose, inbox, sent and My Account are left out, since they
                // only make sense for a signed-in account.
                _notifyIcon.ContextMenu = new ContextMenu(new MenuItem[]
                {
                    _signInOrOutMenuItem,
                    _separatorMenuItem2,
                    _optionsMenuItem, _contactSupportMenuItem, _separatorMenuItem, _versionMenuItem, _aboutMenuItem, _exitMenuItem
                });
            }
        }

        #region Context Menu Items

        /// <summary>
        /// Sign-out has no prompt. Sign-in builds a new MainForm each time and offers the last used
        /// username.
        /// </summary>
        private void SignInOrOut(object sender, EventArgs e)
        {
            if (Account.Current.IsSignedIn)
            {
                // Signing out only clears the session; the menu text is refreshed afterwards by
                // ChangeSignInStatus.
                Account.ClearSession();
            }
            else
            {
                // Queue behind any in-progress WebView2 boot that shares
                // the same user data folder.
                using (WebView2FolderGate.Enter())
                {
                    // The same MainForm is passed as both LoginManager arguments. This happens
                    // inside the WebView2 gate, so it waits for any other WebView2 start-up that
                    // shares the user-data folder.
                    MainForm mainForm = new MainForm();
                    LoginManager loginManager = new LoginManager(mainForm, mainForm, true);
                    loginManager.DoSignIn(Account.LastUsedUsername, false);
                }
            }

            // Runs after both branches, even if sign-in is cancelled or fails without throwing, so
            // the menu shows the actual account state rather than the one that was attempted.
            ChangeSignInStatus();
        }

        private void About(object sender, EventArgs e)
        {
            // Process.Start with a web address opens the page in the user's default browser.
            Process.Start("https://www.secure-mail.example/");
        }

        private void ContactSupport(object sender, EventArgs e)
        {
            ContactSupportHelper.ComposeDraftToSupport();
        }

        private void ComposeNewMessage(object sender, EventArgs e)
        {
            WebSiteIntegration.ShowComposeDraftMessage(null);
        }

        private void ViewInbox(object sender, EventArgs e)
        {
            WebSiteIntegration.ShowInbox(null);
        }

        private void ViewSent(object sender, EventArgs e)
        {
            WebSiteIntegration.ShowSent(null);
        }

        private void AdvancedSettings(object sender, EventArgs e)
        {
            // Options are shown for the standalone client, with IsOutlookAddin false. ShowDialog
            // blocks until the form closes, so the menu can't be used meanwhile.
            Form options = new AdvancedOptionsForm()
            {
                OptionsWrapper = new OutlookAddinAdvancedOptionsBrowsableWrapper(),
                OptionsWrapperMailApp = new MailAppOptionsBrowsableWrapperBase(),
                IsOutlookAddin = false,
                StartPosition = FormStartPosition.CenterScreen,
                Text = "PritaTo - Advanced Options"
            };
            options.ShowDialog();
        }

        private void ShowProfile(object sender, EventArgs e)
        {
            // This is the one handler that catches its own exceptions, passing them to
            // ErrorHandling.Handle so they don't escape the click event.
            try
            {
                WebSiteIntegration.ShowEditProfile();
            }
            catch (Exception ex)
            {
                ErrorHandling.Handle(ex);
            }
        }

        #endregion

        /// <summary>
        /// When we are clicked show the menu
        /// Based on code from http://code.google.com/p/tweetdeckforxp
        /// </summary>
        private void _notifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            // refresh status
            ChangeSignInStatus();

            // A right click already shows the menu through NotifyIcon's own handling, so only a
            // left click needs the reflection call below.
            if (e.Button == MouseButtons.Left)
            {
                Type t = typeof(NotifyIcon);
                // NotifyIcon shows its menu only on right click by default, so its non-public
                // ShowContextMenu is called through reflection for left clicks; a runtime without
                // that method (Mono) leaves the left click to do nothing.
                t.GetMethod("ShowContextMenu", BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(_notifyIcon, null);
            }
        }
    }
}
