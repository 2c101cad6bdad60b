/*
 * Opens website pages in the default browser for the desktop application. There are two routes.
 * Sign-up and password reset resolve a URL for an email address against a service URI the caller
 * supplies. The account pages first prompt for sign-in when needed and then ask the server to
 * transfer the session, which returns the URL to open. Both routes store a ShowPageArguments value
 * on a PleaseWaitForm, attach a DoWork handler and show the form; the handler reads the arguments
 * back, updates the wait message, calls the service and passes the returned URL to Process.Start.
 */
using System;
using System.Windows.Forms;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.UI;
using System.Diagnostics;
using System.ComponentModel;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Provides methods to integrates a desktop application with the website.
    /// </summary>
    public static class WebSiteIntegration
    {
        public static void ShowSignUp(IWin32Window owner, string email, Uri serviceUri)
        {
            // serviceUri is checked because ShowPage hands it straight to the client wrapper;
            // email is not checked and may be null.
            if (serviceUri == null)
            {
                throw new ArgumentNullException("serviceUri");
            }
            ShowPage(owner, WebAction.SignUp, "Sign-up", email, serviceUri);
        }

        public static void ShowResetPassword(IWin32Window owner, string email, Uri serviceUri)
        {
            if (serviceUri == null)
            {
                throw new ArgumentNullException("serviceUri");
            }
            ShowPage(owner, WebAction.ResetPassword, "Reset Password", email, serviceUri);
        }

        /// <summary>
        /// With the default null owner, the wait form is centred on the screen.
        /// </summary>
        public static void ShowEditProfile(IWin32Window owner = null)
        {
            PerformTransferSession(owner, WebAction.EditProfile, null, "My Account");
        }

        public static void ShowInbox(IWin32Window owner)
        {
            PerformTransferSession(owner, WebAction.Inbox, null, "Inbox");
        }

        public static void ShowDashboard(IWin32Window owner)
        {
            // This requests the Inbox action, so it reaches the same server page as ShowInbox and
            // differs only in the name shown in the wait message.
            PerformTransferSession(owner, WebAction.Inbox, null, "Dashboard");
        }

        public static void ShowMessage(IWin32Window owner, string pickupID)
        {
            PerformTransferSession(owner, WebAction.ViewMessage, pickupID, "ViewMessage");
        }

        public static void ShowSent(IWin32Window owner)
        {
            PerformTransferSession(owner, WebAction.Sent, null, "Sent Folder");
        }

        /// <summary>
        /// This skips the wait form and the sign-in check and makes the request synchronously on
        /// the calling thread.
        /// </summary>
        public static void ShowComposeDraftMessage(string id)
        {
            PerformTransferSessionNoUI(WebAction.ComposeDraft, id);
        }

        public static void ShowMessageLog(IWin32Window owner, string pickupId)
        {
            PerformTransferSession(owner, WebAction.ViewMessageLog, pickupId, "Proof of Delivery Log");
        }

        public static void ShowRevoke(IWin32Window owner, string pickupId)
        {
            PerformTransferSession(owner, WebAction.Revoke, pickupId, "Revoke");
        }

        public static void ShowPrint(IWin32Window owner, string pickupId)
        {
            PerformTransferSession(owner, WebAction.Print, pickupId, "Print");
        }

        private static void ShowPage(IWin32Window owner, WebAction action, string pageName, string email, Uri serviceUri)
        {
            PleaseWaitForm waitForm = new PleaseWaitForm();
            // With no owner there is no parent window to position against, so the form is centred
            // on the screen explicitly.
            if (owner == null)
            {
                waitForm.StartPosition = FormStartPosition.CenterScreen;
                waitForm.CenterOnScreen();
            }
            waitForm.DoWork += showPageForm_DoWork;
            // The form is stored in the arguments so the DoWork handler can change its message
            // text.
            waitForm.Argument = new ShowPageArguments
            {
                Form = waitForm,
                PageName = pageName,
                Action = action,
                Email = email,
                ServiceUri = serviceUri
            };
            waitForm.Show(owner);
        }

        private static void ShowSignInIfNeeded(IWin32Window owner)
        {
            // The dialog is modal, so the caller resumes after it closes whether or not sign-in
            // succeeded.
            if (!Account.Current.IsSignedIn)
            {
                // The 'as' cast yields null when owner does not implement ISynchronizeInvoke.
                LoginForm loginForm = new LoginForm(new LoginManager(owner, owner as ISynchronizeInvoke));
                loginForm.ShowDialog(owner);
            }
        }
        private static void showPageForm_DoWork(object sender, DoWorkEventArgs e)
        {
            // The cast requires Argument to hold a ShowPageArguments value before DoWork is
            // raised.
            var arguments = (ShowPageArguments)e.Argument;
            arguments.Form.Message = "You are being redirected to the '" + arguments.PageName + "' page...";
            // The client is built from the explicit service URI, so these pages can be reached
            // before the user signs in.
            using (var client = new PritaToClientWrapper(arguments.ServiceUri, (String)null, true))
            {
                // The response is dynamic, so WebUrl and OriginalString are bound at run time, and
                // a missing member throws at run time rather than at compile time.
                dynamic response = client.Users.ResolveWebUrl(new MessageContracts.ResolveWebUrlRequest
                {
                    Action = arguments.Action,
                    EmailAddress = arguments.Email
                });
                // Process.Start hands the URL string to the shell, which opens it with the default
                // handler for that URL, usually the browser.
                Process.Start(response.WebUrl.OriginalString);
            }
        }


        private static void PerformTransferSession(IWin32Window owner, WebAction action, string pickupId, string pageName)
        {
            // Sign-in happens before the wait form is created, so the login dialog is modal to
            // owner alone.
            ShowSignInIfNeeded(owner);
            PleaseWaitForm waitForm = new PleaseWaitForm();
            if (owner == null)
            {
                waitForm.StartPosition = FormStartPosition.CenterScreen;
                waitForm.CenterOnScreen();
            }

            waitForm.DoWork += waitForm_DoWork;
            waitForm.Argument = new ShowPageArguments
            {
                Form = waitForm,
                PageName = pageName,
                Action = action,
                PickupId = pickupId,
                ServiceUri = Account.Current.ServerUrl
            };
            waitForm.Show(owner);
        }

        private static void PerformTransferSessionNoUI(WebAction action, string pickupId)
        {
            try
            {
                using (var client = new PritaToClientWrapper(true))
                {
                    // Each trace line is written only when the current user's AdvancedLogging
                    // setting is on.
                    if (PritaToSettings.CurrentUser.AdvancedLogging)
                        Trace.Write("Start Transfer of Session...");

                    dynamic response = client.Users.TransferSession(new MessageContracts.TransferSessionRequest()
                    {
                        Action = action,
                        PickupID = pickupId
                    });

                    if (PritaToSettings.CurrentUser.AdvancedLogging)
                        Trace.Write("Launch Compose in Browser...");
                    Process.Start(response.WebUrl.OriginalString);
                }
            }
            catch (Exception exception)
            {
                // Every exception from this method, including run-time binding errors on the
                // dynamic response, goes to ErrorHandling.Handle with false, so it does not reach
                // the caller.
                ErrorHandling.Handle(exception, false);
            }
        }

        private static void waitForm_DoWork(object sender, DoWorkEventArgs e)
        {
            var arguments = (ShowPageArguments)e.Argument;
            // The message differs from the sign-up path only by the word "secure".
            arguments.Form.Message = "You are being redirected to the secure '" + arguments.PageName + "' page...";
            using (var client = new PritaToClientWrapper(true))
            {
                dynamic response =
                    client.Users.TransferSession(new MessageContracts.TransferSessionRequest
                    {
                        Action = arguments.Action,
                        PickupID = arguments.PickupId
                    });
                Process.Start(response.WebUrl.OriginalString);
            }
        }

        /// <summary>
        /// This value is boxed into the wait form's Argument and cast back in the handlers. Email
        /// is set only by ShowPage and PickupId only by PerformTransferSession; the other field
        /// stays null.
        /// </summary>
        private struct ShowPageArguments
        {
            public PleaseWaitForm Form;
            public string PageName;
            public WebAction Action;
            public string Email;
            public string PickupId;
            public Uri ServiceUri;
        }
    }
}
