/*
 * Runs the interactive sign-in flow for the client. DoSignIn first shows a cancellable wait form
 * whose background work asks the server for the user's identity provider. When one is found, it
 * tries single sign-on in this order: a hidden implicit attempt, a hand-off to the Windows Client
 * executable, then a visible sign-in window. The username/password form is the fallback. The
 * outcome passes between the background worker and the caller through the _ssoResult field. The
 * WinClient-redirect flag makes sure the external client is launched at most once per single
 * sign-on attempt.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.Client.Common.UI;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Raised by DoSignIn after every attempt, whether it succeeded, failed or was cancelled.
    /// </summary>
    public delegate void SignInStatusChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Holds per-attempt state (username, pickup id, identity provider) in fields, so the sign-in
    /// methods must not be run at the same time on one instance.
    /// </summary>
    public class LoginManager
    {
        /// <summary>
        /// Appended to the Windows Client command line when explicit login is requested, e.g. Login
        /// "user1" -switch.
        /// </summary>
        public const String SWITCH_ACCOUNTS_ARG = "-switch";

        /// <summary>
        /// Upper bound for the implicit attempt's polling loop; at 100 ms per poll that is about
        /// 100 checks.
        /// </summary>
        private const Int32 IMPLICIT_TIMEOUT_MS = 10000;

        private IWin32Window _owner;
        /// <summary>
        /// Created by DoSignInInternal, read by the DoWork handler for cancellation and its result,
        /// and used as the owner of the implicit sign-in window.
        /// </summary>
        private PleaseWaitForm _checkSsoWaitForm;
        private Boolean _externalApp;
        private String _serviceUrl;
        private Boolean _syncWithWinClient;
        private String _winClientPath;
        private String _username;
        private String _pickupId;
        private Boolean _mustBeUsername;
        private String _outlookSendingAccount;
        private Boolean _useExplicitLogin;
        private IdentityProvider _identityProvider;
        /// <summary>
        /// Written by the wait form's worker: null means "use the password form", otherwise the
        /// final single sign-on outcome.
        /// </summary>
        private Boolean? _ssoResult;
        private ISynchronizeInvoke _synchronizeInvoke;
        /// <summary>
        /// Reset at the start of each single sign-on attempt and set just before launching the
        /// Windows Client, so a second redirect in the same attempt is skipped.
        /// </summary>
        private Boolean _winClientRedirectAttempted;

        public event SignInStatusChangedEventHandler SignInStatusChanged;

        public LoginManager(IWin32Window owner, ISynchronizeInvoke synchronizeInvoke, Boolean externalApp = false)
        {
            _owner = owner;
            _serviceUrl = PritaToSettings.CurrentUser.WebServiceUrl;
            _winClientPath = PritaToSettings.CurrentUser.WinClientPath;
            _syncWithWinClient = PritaToSettings.CurrentUser.SyncWithWinClient;
            _synchronizeInvoke = synchronizeInvoke;
            _externalApp = externalApp;
        }

        /// <summary>
        /// Returns true when there is an owner window and false when there is none.
        /// </summary>
        public Boolean HasOwner()
        {
            if (_owner == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The clone takes the event subscribers, service URL and declined-SSO user. Other
        /// settings, such as explicit login or the sending account, start at their defaults, and
        /// WinClient settings are re-read from the user settings.
        /// </summary>
        public LoginManager CloneWithParentWindow(IWin32Window owner)
        {
            var newLm = new LoginManager(owner, _synchronizeInvoke, this._externalApp);
            if (this.SignInStatusChanged != null)
            {
                newLm.SignInStatusChanged = this.SignInStatusChanged;
            }
            newLm._serviceUrl = this._serviceUrl;
            newLm._ssoDeclinedFor = this._ssoDeclinedFor;
            return newLm;
        }

        /// <summary>
        /// Username whose visible single sign-on window was dismissed; compared case-insensitively
        /// by HasDeclinedSingleSignOn.
        /// </summary>
        private String _ssoDeclinedFor;

        public Boolean HasDeclinedSingleSignOn(String username)
        {
            return !String.IsNullOrEmpty(_ssoDeclinedFor) && _ssoDeclinedFor.Equals(username, StringComparison.InvariantCultureIgnoreCase);
        }

        public String ServiceUrl
        {
            get { return _serviceUrl; }
            set { _serviceUrl = value; }
        }

        public String OutlookSendingAccount
        {
            get { return _outlookSendingAccount; }
            set { _outlookSendingAccount = value; }
        }

        public Boolean UseExplicitLogin
        {
            get { return _useExplicitLogin; }
            set { _useExplicitLogin = value; }
        }

        public ISynchronizeInvoke SynchronizeInvoke
        {
            get { return _synchronizeInvoke; }
        }

        /// <summary>
        /// Stores the inputs in fields because the worker and the forms read them from there rather
        /// than from parameters.
        /// </summary>
        public Boolean DoSignIn(String username, Boolean mustBeUsername = false, String pickupId = null)
        {
            this._username = username;
            this._pickupId = pickupId;
            this._mustBeUsername = mustBeUsername;

            Boolean ret = DoSignInInternal();

            if (this.SignInStatusChanged != null)
            {
                this.SignInStatusChanged(this, EventArgs.Empty);
            }

            if (!ret && Account.Current.IsSignedIn)
            {
                /* Apparently WinClient complained about "success" even
                 * though we're signed in. 
                 */
                return true;
            }
            else
            {
                return ret;
            }
        }

        // Indicate whether WinClient should be used as the sign-on provider.
        public Boolean ShouldSyncWithWinClient()
        {
            return _syncWithWinClient;
        }

        // Indicate whether the server is configured for single sign-on (SSO).
        public Boolean ShouldUseSingleSignOn(String username)
        {
            this._username = username;
            // Uses a client with no session and updateSession false, so this lookup never replaces
            // Account.Current. An invalid or null URL throws here.
            using (var svc = new PritaToClientWrapper(new Uri(_serviceUrl), (String)null, false))
            {
                var req = new GetIdentityProviderRequest()
                {
                    Username = _username
                };
                GetIdentityProviderResponse resp = svc.IdentityProviders.GetIdentityProvider(req);
                if (resp.IdentityProvider != null)
                {
                    // Cached so the sign-in windows created later can be told which provider to
                    // use.
                    _identityProvider = resp.IdentityProvider;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        // Perform single sign-on (SSO), returning a value indicating if it was successful.
        public Boolean DoSingleSignOn(String username, String pickupId, IWin32Window parent)
        {
            this._username = username;
            this._pickupId = pickupId;
            // Collapses the "fall back to password" null into false, because this caller has no
            // password form to show.
            Boolean? ret = DoSingleSignOnInternal(parent);
            if (ret != null && ret == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // The _ssoResult variable stores the result of the SSO operation
        // because the wait form is dismissed once the operation succeeds
        // or fails.
        private Boolean DoSignInInternal()
        {
            Boolean singleSignOnAttempted = false;
            // With no username there is nothing to look up, so the password form is shown straight
            // away.
            if (!String.IsNullOrEmpty(_username))
            {
                // Usernamed supplied, so check for single sign-on.
                _checkSsoWaitForm = new PleaseWaitForm();
                // A freshly constructed form has no owner yet, so it is centred on screen before
                // ShowDialog parents it to _owner.
                if (_checkSsoWaitForm.Owner == null)
                {
                    _checkSsoWaitForm.StartPosition = FormStartPosition.CenterScreen;
                    _checkSsoWaitForm.CenterOnScreen();
                }
                _checkSsoWaitForm.SupportsCancellation = true;
                _checkSsoWaitForm.DoWork += _checkSsoWaitForm_DoWork;
                _checkSsoWaitForm.Message = "Signing in...";
                _checkSsoWaitForm.ShowImmediately = true;
                // Cancel covers both a user cancel and the worker's exception path, which sets
                // Cancel itself.
                if (_checkSsoWaitForm.ShowDialog(_owner) == DialogResult.Cancel)
                {
                    return false;
                }
                else if (_ssoResult != null)
                {
                    return _ssoResult.Value;
                }
                // Reaching here means the lookup found no provider or the user declined, so the
                // password form gets focus on its username box.
                singleSignOnAttempted = true;
            }

            Trace.Write("Sign-in: showing the password form.");

            // Use the Username Password login form rather than single sign-on.
            var f = new LoginForm(this);
            f.StartWithEmptyUsername = _useExplicitLogin;
            f.Username = _username;
            f.PickupID = _pickupId;
            f.MustBeUsername = _mustBeUsername;
            f.OutlookSendingAccount = _outlookSendingAccount;
            f.FormClosed += loginForm_FormClosed;
            if (singleSignOnAttempted)
            {
                f.FocusUsernameWhenShown();
            }
            if (f.ShowDialog(_owner) == DialogResult.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void loginForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Runs as the wait form's work. Setting DialogResult is what closes the wait dialog and
        /// unblocks ShowDialog in DoSignInInternal.
        /// </summary>
        private void _checkSsoWaitForm_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Boolean shouldUseSingleSignOn = ShouldUseSingleSignOn(_username);
                // On cancel the result is left untouched; DoSignInInternal already returns false
                // on Cancel.
                if (_checkSsoWaitForm.CancellationPending)
                {
                    return;
                }
                if (shouldUseSingleSignOn)
                {
                    _ssoResult = DoSingleSignOnInternal(_owner);
                }
                else
                {
                    // Cleared explicitly so a value left from an earlier attempt on this instance
                    // does not skip the password form.
                    _ssoResult = null;
                }
                _checkSsoWaitForm.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                _checkSsoWaitForm.DialogResult = DialogResult.Cancel;
                ErrorHandling.Handle(ex, false);
            }
        }

        // Returns null if fall back to username/password login is
        // preferred.
        private Boolean? DoSingleSignOnInternal(IWin32Window parent)
        {
            // Reset so every single sign-on attempt may hand off to the Windows Client once.
            _winClientRedirectAttempted = false;
            Boolean ret;

            // Local copy so that choosing Retry below forces authentication on the next loop pass
            // without changing the instance setting used for the Windows Client arguments.
            var useExplicitLogin = _useExplicitLogin;

            // Implicit sign-in is skipped when explicit login is set; otherwise a successful
            // implicit attempt returns true without showing any window.
            if (_useExplicitLogin || !DoImplicitSingleSignOn(_pickupId))
            {
                // If DoImplicitSingleSignOn already launched the Windows Client, the flag makes
                // this call return false, so the visible window is shown instead of a second
                // launch.
                if (TryWinClientSignOnRedirect(out ret))
                {
                    return ret;
                }

                Trace.Write("Sign-in: showing the sign-in window in this process.");

                // Repeats only when the user asks to retry after the provider authenticated a
                // different identity.
                while (true)
                {
                    SingleSignOnForm ssoForm = null;
                    // The form is built and shown through the synchronizing object because this
                    // can run on the wait form's worker thread.
                    _synchronizeInvoke.InvokeIfRequired(() =>
                    {
                        ssoForm = new SingleSignOnForm(this);
                        ssoForm.IdentityProvider = _identityProvider;
                        ssoForm.ServiceUrl = _serviceUrl;
                        ssoForm.Username = _username;
                        ssoForm.PickupID = _pickupId;
                        // ForceAuth goes with explicit login so the provider asks for credentials
                        // again instead of reusing the current identity.
                        if (useExplicitLogin)
                        {
                            ssoForm.UseExplicitLogin = true;
                            ssoForm.ForceAuth = true;
                        }
                    });
                    DialogResult dlgRet = DialogResult.None;
                    _synchronizeInvoke.InvokeIfRequired(() =>
                    {
                        if (this._externalApp)
                        {
                            ssoForm.StartPosition = FormStartPosition.CenterScreen;
                        }
                        dlgRet = ssoForm.ShowDialog(parent);
                    });

                    ReportPrepareFailure(ssoForm);

                    // Any non-OK close counts as declining single sign-on.
                    if (dlgRet != DialogResult.OK)
                    {
                        break;
                    }

                    /* If the username the user typed uniquely identifies
                     * them (e.g., Teams account), then make sure it matches
                     * who the SSO service authenticated them as.  Otherwise,
                     * we may be sending the message from someone else's
                     * account.
                     */
                    if (_mustBeUsername
                        && !String.Equals(_username, Account.Current.EmailAddress,
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        _synchronizeInvoke.InvokeIfRequired(() =>
                        {
                            dlgRet = MessageBox.Show(_owner, "To continue, you must sign in as " + _username
                                + ", but your identity provider identified you as " + Account.Current.EmailAddress
                                + ".  Would you like to try again?", Branding.Current.ProductNameShort,
                                MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        });
                        if (dlgRet == DialogResult.Cancel)
                        {
                            return false;
                        }
                        else if (dlgRet == DialogResult.Retry)
                        {
                            // The next pass forces authentication so the user can pick another
                            // identity.
                            useExplicitLogin = true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                // Remembered so callers can avoid offering single sign-on again to the same user.
                _ssoDeclinedFor = _username;

                // Fall back to the password/token login form.
                if (_mustBeUsername)
                {
                    return false;
                }
            }
            else
            {
                return true;
            }

            // Null tells DoSignInInternal to show the username/password form.
            return null;
        }

        // Tells the user when the sign-in window could not be prepared.
        private void ReportPrepareFailure(SingleSignOnForm ssoForm)
        {
            // Nothing to report when no form was created or it prepared without error.
            if (ssoForm == null || ssoForm.PrepareFailure == null)
            {
                return;
            }

            _synchronizeInvoke.InvokeIfRequired(() =>
            {
                MessageBox.Show(_owner,
                    "Unable to open the sign-in window. Please try again -- if this keeps happening, contact support and include the diagnostics log.",
                    Branding.Current.ProductNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
            });
        }

        public Boolean CanUseWinClientRedirect()
        {
            try
            {
                // Each check logs its reason, so the trace shows why the sign-in stayed in this
                // process.
                if (String.IsNullOrEmpty(_winClientPath))
                {
                    Trace.Write("Sign-in: WinClientPath is not set; signing in within this process instead.");
                    return false;
                }
                if (!System.IO.File.Exists(_winClientPath))
                {
                    Trace.Write("Sign-in: WinClientPath \"" + _winClientPath
                        + "\" does not exist; signing in within this process instead.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, false);
                return false;
            }
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether the process started.
        /// </summary>
        public bool DoWinClientSignOnRedirect(String username)
        {
            bool started;
            return this.DoWinClientSignOnRedirect(username, out started);
        }

        /// <summary>
        /// Returns whether the Windows Client actually ran, and result carries whether sign-in
        /// succeeded. A false return means the caller should sign in in-process.
        /// </summary>
        private Boolean TryWinClientSignOnRedirect(out Boolean result)
        {
            result = false;

            // Added to stop the crash when SSO is declined.  The first attempt to sign in failed
            // with a system error, which sends the Windows Client back to the LoginManager,
            // which then checks if it is being synchronized with the WinClient, which succeeds
            // because it was not set to false after the initial attempt failed.
            if (_winClientRedirectAttempted == true)
            {
                return false;
            }

            // Redirect needs sync enabled, a host that is not an external app, and an existing
            // executable.
            if (_syncWithWinClient && !_externalApp && CanUseWinClientRedirect())
            {
                // Set before launching, so even a failed launch blocks a second attempt in the
                // same flow.
                _winClientRedirectAttempted = true;
                Trace.Write("Sign-in: handing off to the Windows Client.");
                bool started;
                result = this.DoWinClientSignOnRedirect(this._username, out started);
                Trace.Write("Sign-in: the Windows Client " + (started ? "ran" : "did not start")
                    + "; signed in: " + result.ToString() + ".");
                return started;
            }

            return false;
        }

        /// <summary>
        /// 5 × 60 × 1000 = 300000 ms, i.e. 300 seconds.
        /// </summary>
        private const Int32 WIN_CLIENT_SIGNON_TIMEOUT_MS = 5 * 60 * 1000;

        private static String QuoteArgument(String value)
        {
            // Doubles any backslashes that precede a quote and escapes the quote, e.g. a"b\
            // becomes a\"b\.
            var escaped = Regex.Replace(value, "(\\\\*)\"", "$1$1\\\"");
            // Doubles trailing backslashes so they do not escape the closing quote: a\"b\ becomes
            // a\"b\\, then "a\"b\\" after wrapping, which standard Windows argument parsing reads
            // back as a"b\.
            return "\"" + Regex.Replace(escaped, "(\\\\+)$", "$1$1") + "\"";
        }

        public Boolean DoWinClientSignOnRedirect(String username, out Boolean started)
        {
            started = false;
            // Command line is Login, then the quoted username if any, then -switch for explicit
            // login.
            var args = "Login";
            if (!String.IsNullOrEmpty(username))
            {
                args+= " "+ QuoteArgument(username);
            }
            if (this._useExplicitLogin)
            {
                args += " " + SWITCH_ACCOUNTS_ARG;
            }

            var ExeFileName = _winClientPath;
            var si = new ProcessStartInfo();
            si.FileName = ExeFileName;
            si.Arguments = args;
            // Runs the executable directly rather than through the shell.
            si.UseShellExecute = false;

            try
            {
                using (var proc = Process.Start(si))
                {
                    // Process.Start can return null without throwing; this counts as not started.
                    if (proc == null)
                    {
                        Trace.Write("Sign-in: could not start the Windows Client \"" + ExeFileName
                            + "\" [args:" + args + "].");
                        return false;
                    }

                    // Wait with a timeout so a Windows Client that never exits cannot block sign-in.
                    started = true;

                    // On timeout started stays true, so the caller does not fall back to another
                    // launch and the attempt reports failure.
                    if (!proc.WaitForExit(WIN_CLIENT_SIGNON_TIMEOUT_MS))
                    {
                        Trace.Write("Sign-in: the Windows Client did not finish within "
                            + (WIN_CLIENT_SIGNON_TIMEOUT_MS / 1000)
                            + " seconds [args:" + args + "]; abandoning it.");
                        try { proc.Kill(); }
                        catch (Exception ex) { ErrorHandling.Log(ex, false); }
                        return false;
                    }

                    // A non-zero exit code counts as failure even if an account is signed in.
                    if (proc.ExitCode != 0)
                    {
                        Trace.Write("Outlook call to GlobalLogin error: " + proc.ExitCode
                            + "[args:" + args + "]");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write("Sign-in: could not start the Windows Client \"" + ExeFileName
                    + "\" [args:" + args + "]: " + ex.Message + AttackSurfaceReduction.DescribeOfficeChildProcessBlock());
                ErrorHandling.Log(ex, false);
                return false;
            }

            // Exit code 0 alone is not success; the outcome is whether Account.Current now reports
            // a signed-in account.
            if (Account.Current.IsSignedIn)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Also used by DoSingleSignOnInternal as the silent first attempt, so it may hand off to
        /// the Windows Client before opening its own window.
        /// </summary>
        public Boolean DoImplicitSingleSignOn(String pickupId)
        {
            this._pickupId = pickupId;

            Boolean ret;
            if (TryWinClientSignOnRedirect(out ret))
            {
                return ret;
            }

            SingleSignOnForm ssoForm = null;
            _synchronizeInvoke.InvokeIfRequired(() =>
            {
                ssoForm = new SingleSignOnForm(this);
                ssoForm.IdentityProvider = _identityProvider;
                ssoForm.ServiceUrl = _serviceUrl;
                ssoForm.Username = _username;
                ssoForm.UseImplicitLogin = true;
                ssoForm.PickupID = _pickupId;
                // Shown modeless, owned by the wait form, so this thread can poll it below.
                ssoForm.Show(_checkSsoWaitForm);
            });

            var sw = new Stopwatch();
            sw.Start();
            DialogResult dlgRet = DialogResult.None;
            // Stops early on OK, or once the form stops working (failed or closed). Otherwise it
            // gives up after the 10000 ms limit.
            while (sw.ElapsedMilliseconds < IMPLICIT_TIMEOUT_MS)
            {
                Boolean isWorking = false;
                _synchronizeInvoke.InvokeIfRequired(() =>
                {
                    dlgRet = ssoForm.DialogResult;
                    isWorking = ssoForm.IsWorking;
                });
                // Each poll reads the form's state on its own thread through the synchronizing
                // object.
                if (dlgRet == DialogResult.OK || !isWorking)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            sw.Stop();
            // Closes a window still open after the timeout and reads the final result, which may
            // have changed since the last poll.
            _synchronizeInvoke.InvokeIfRequired(() =>
            {
                if (ssoForm.Visible)
                {
                    ssoForm.Close();
                }
                dlgRet = ssoForm.DialogResult;
            });
            // With a required username, a provider success for a different, case-insensitively
            // compared email is reported as failure.
            if (dlgRet == DialogResult.OK)
            {
                if (_mustBeUsername)
                {
                    // Verify that the username we received is the right one.
                    if (String.Equals(_username, Account.Current.EmailAddress,
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
    }
}
