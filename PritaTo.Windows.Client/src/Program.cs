/*
 * Starts the Windows client and picks its job from the first command-line argument: end all
 * instances, open a compose window from a mailto link, send a file through the printer path, sign
 * in, or run as a tray application. Before any of these it hooks exit events so the tray icon gets
 * hidden, and it runs the first-run default-mail setup. OnConnection must run before any compose
 * or sign-in, because it attaches the log listener and fills in the shared user agent that drafts
 * read. The static tray context is shared with MainForm and the close handlers, which hide its
 * icon when it exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using PritaTo.Client.Common;
using PritaTo.Client.Common.Support;
using PritaTo.Client.API;
using PritaTo.Client.Common.UI;

namespace PritaTo.Windows.Client
{
    class Program
    {
        // TRAY SETTING
        public static TrayContext _myTrayContext;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Handle our exits (including unexpected exit) to clean up the tray icon
            Application.ThreadException += new ThreadExceptionEventHandler(CatchOnClose);
            // All three events go to CatchOnClose, which does nothing until a tray context has
            // been created.
            Application.ApplicationExit += new EventHandler(CatchOnClose);
            Application.ThreadExit += new EventHandler(CatchOnClose);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            FirstRunSetSettings();

            // GetCommandLineArgs puts the executable path at index 0, so the first real argument
            // is at index 1; with no arguments at all, the tray application starts.
            List<string> arguments = new List<string>(Environment.GetCommandLineArgs());
            if (arguments != null && arguments.Count > 1)
            {
                string firstArg = arguments[1];
                if (PritaToSettings.CurrentUser.AdvancedLogging)
                    Trace.Write("Argument1=" + firstArg);
                switch (firstArg)
                {
                    case "-exitAll":
                        {
                            OnConnection();

                            CleanupHelper.KillAll();
                        }
                        break;
                    // An exact "mailto:" means the recipient arrives as separate arguments. These
                    // are rejoined with encoded spaces, so "mailto:", "x", "y" becomes
                    // "mailto:x%20y". With no further argument, an empty compose window opens.
                    case "mailto:":
                        {
                            WebView2Helper.UseSignInProfile();
                            OnConnection("PritaTo Windows Client");
                            // Gate the WebView2 boot process: wait our turn
                            // before touching the shared user-data folder.
                            using (WebView2FolderGate.Enter())
                            {
                                // "mailto:" "<recipient>" arrives as two arguments.
                                if (arguments.Count > 2)
                                    MailToHandler.Compose(firstArg + String.Join("%20", arguments.Skip(2)));
                                else
                                    ShowNewCompose();
                            }
                        }
                        break;
                    case "-printer":
                        {
                            WebView2Helper.UseSignInProfile();
                            OnConnection("PritaTo Printer");

                            using (WebView2FolderGate.Enter())
                            {
                                Printer.Print(arguments);
                            }
                        }
                        break;
                    case "Login":
                        {
                            WebView2Helper.UseSignInProfile();
                            OnConnection("PritaTo Windows Client");
                            RunLoginProcess(arguments);
                        }
                        break;
                    default:
                        // H/T to https://code.msdn.microsoft.com/C-Sample-for-registering-7a30014e

                        // mailto links are passed up the command line as follows:
                        // "mailto:" "<recipient>"
                        if (firstArg.StartsWith("mailto:"))
                        {
                            WebView2Helper.UseSignInProfile();
                            // A link split over several arguments is rejoined with "%20" between
                            // the pieces: "mailto:x?subject=a" and "b" become
                            // "mailto:x?subject=a%20b", which the handler decodes to the subject
                            // "a b".
                            if (arguments.Count > 2)
                            {
                                OnConnection("PritaTo Windows Client");
                                // When we come through the command line the ampersands are passed as a separate command line argument.
                                string mailToTxt = String.Join("%20", arguments.Skip(1));
                                using (WebView2FolderGate.Enter())
                                {
                                    MailToHandler.Compose(mailToTxt);
                                }
                            }
                            else
                            {
                                OnConnection("PritaTo Windows Client");
                                using (WebView2FolderGate.Enter())
                                {
                                    MailToHandler.Compose(firstArg);
                                }
                            }
                            break;
                        }
                        // Any other first argument falls through to the tray application, as if no
                        // argument had been given.
                        OnConnection();

                        _myTrayContext = new TrayContext();
                        Application.Run(_myTrayContext);
                        break;
                }
            }
            else
            {
                OnConnection();

                _myTrayContext = new TrayContext();
                Application.Run(_myTrayContext);
            }
        }

        /// <summary>
        /// Passing true hides the tray icon through Dispose(); passing false does nothing.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            _myTrayContext.HideMyIcon();
        }

        private static void RunLoginProcess(List<string> arguments)
        {
            using (WebView2FolderGate gate = WebView2FolderGate.Enter())
            {
            // When the gate reports contention, another instance is taken to be handling sign-in,
            // so this one returns without prompting.
            if (gate.Contended)
            {
                Trace.Write("Sign-in: another instance handled it; exiting without prompting.");
                return;
            }

            // The form gets a handle without being shown because BeginInvoke needs a handle to
            // post to. The posted delegate runs only after Application.Run below starts the
            // message loop.
            MainForm loginForm = new MainForm();
            loginForm.EnsureHiddenHandle();
            ApplicationContext loginContext = new ApplicationContext();
            loginForm.BeginInvoke((Action)(() =>
            {
                try
                {
                    // The arguments after "Login" drive the sign-in: ["app.exe", "Login",
                    // "-switch", "someuser"] gives switchAccounts true and username "someuser",
                    // the first argument not starting with "-". When there is no such argument,
                    // the username is null.
                    List<string> extraArgs = arguments.Skip(2).ToList();
                    bool switchAccounts = extraArgs.Any(a => string.Equals(a, "-switch", StringComparison.OrdinalIgnoreCase));
                    GlobalLogin(extraArgs.FirstOrDefault(a => !a.StartsWith("-")), switchAccounts, loginForm);
                }
                finally
                {
                    // ExitThread sits in finally so the message loop ends even when sign-in
                    // throws; Application.Run then returns and the gate is released.
                    loginContext.ExitThread();
                }
            }));
            Application.Run(loginContext);

            Trace.Write("Sign-in: the sign-in process is finished.");
            } // WebView2FolderGate disposes when the Forms login completes.
        }

        /// Shows a new compose message.
        private static void ShowNewCompose()
        {
            DraftMessage draft = new DraftMessage();
            draft.SetAgentName(PritaToClientWrapper.ClientUserAgent);
            draft.ShowCompose();
        }

        /// <summary>
        /// The same form is passed as both LoginManager arguments, and a new one is created only
        /// when none is given. A non-empty username is first checked for single sign-on, and
        /// switchAccounts forces an explicit login.
        /// </summary>
        private static void GlobalLogin(string username, bool switchAccounts, MainForm mainForm = null)
        {
            if (mainForm == null)
                mainForm = new MainForm();
            LoginManager loginManager = new LoginManager(mainForm, mainForm, true);
            loginManager.UseExplicitLogin = switchAccounts;

            if (!string.IsNullOrEmpty(username))
            {
                loginManager.ShouldUseSingleSignOn(username);
            }

            loginManager.DoSignIn(username, false);
        }

        /// <summary>
        /// Repeated calls add no second log listener and keep the first agent name, because the
        /// user agent is only set while it is empty. A null or empty agent name falls back to
        /// "PritaTo Windows Client".
        /// </summary>
        private static void OnConnection(string agentName = null)
        {
            if (String.IsNullOrEmpty(agentName))
                agentName = "PritaTo Windows Client";
            bool doesLogExist = false;

            // Listeners are matched by name against the log file path, starting from index 1.
            for (int i = 1; i < Trace.Listeners.Count; i++)
            {
                if (Trace.Listeners[i].Name == ErrorHandling.LogFilePath)
                {
                    doesLogExist = true;
                    break;
                }
            }

            if (!doesLogExist)
            {
                Trace.Listeners.Add(new DiagnosticsLogTraceListener(ErrorHandling.LogFilePath));
            }

            // The user agent is built only once per process; for agent "PritaTo Printer" it
            // becomes that name, then " (PritaTo/" with the version, OS string, bitness and .NET
            // version.
            if (String.IsNullOrEmpty(PritaToClientWrapper.ClientUserAgent))
            {
                PritaToClientWrapper.ClientUserAgent = agentName;
                PritaToClientWrapper.ClientUserAgent = PritaToClientWrapper.ClientUserAgent + " (PritaTo/" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + Environment.OSVersion.VersionString.Replace("Microsoft ", "") + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + "; .NET " + Environment.Version.ToString() + ")";
            }

            Trace.Write(PritaToClientWrapper.ClientUserAgent);
        }

        /// <summary>
        /// The body runs only on the first run and clears that flag at the end, so the default-mail
        /// setup happens once even when the wait below times out.
        /// </summary>
        private static void FirstRunSetSettings()
        {
            // On first run, optionally set ourselves as the default mail app
            if (!Account.IsWinClientFirstRun)
                return;

            // Wait for "IsSetAsDefaultOnFirstRunNull" command from command line install completion before proceeding (6 seconds max)
            var waitTimer = new System.Diagnostics.Stopwatch();
            waitTimer.Start();
            // Polls every 500 ms while the install-time choice is still unset; after about 6000 ms
            // it goes on with whatever SetAsDefaultOnFirstRun holds.
            while (PritaToSettings.CurrentUser.IsSetAsDefaultOnFirstRunNull && waitTimer.ElapsedMilliseconds < 6000)
                Thread.Sleep(500);

            if (PritaToSettings.CurrentUser.SetAsDefaultOnFirstRun)
            {
                // Set Default Mailto Handler (removed from registery by uninstaller)
                DefaultMailAppHelper.SetAsDefautlMailWithProgress(true, true, true);

                if (!PritaToSettings.CurrentUser.IsSetAsDefaultMapiProvider)
                {
                    Trace.WriteLine("Can not write Default Mapi Provider Registry Setting");
                }
            }
            Account.IsWinClientFirstRun = false;
            waitTimer.Stop();
        }

        /// <summary>
        /// Lists the arguments comma-separated inside parentheses: ["a", "b"] gives "MailTo: Too
        /// many parameters found: (a,b)". The trailing comma is trimmed, and an empty list gives
        /// "()".
        /// </summary>
        private static string BuildParameterErrorString(List<string> arguments)
        {
            string parameterError = "MailTo: Too many parameters found: (";
            foreach (var arg in arguments)
            {
                parameterError += arg + ",";
            }

            if (parameterError.EndsWith(","))
                parameterError = parameterError.TrimEnd(new char[] { ',' });

            parameterError += ")";
            return parameterError;
        }

        /// <summary>
        /// Hide the tray icon when we shut down
        /// </summary>
        public static void CatchOnClose(object sender, EventArgs e)
        {
            if (_myTrayContext != null)
                _myTrayContext.HideMyIcon();
        }

        /// <summary>
        /// Called by the Contextwrapper to final close the application
        /// </summary>
        public static void ExitCloseProgram()
        {
            // Application.Exit also raises ApplicationExit, which runs CatchOnClose as well.
            if (_myTrayContext != null)
                _myTrayContext.HideMyIcon();
            Application.Exit();
        }

        /// <summary>
        /// Returns the product version
        /// </summary>
        /// <returns></returns>
        public static string Version()
        {
            return Application.ProductVersion;
        }
    }
}
