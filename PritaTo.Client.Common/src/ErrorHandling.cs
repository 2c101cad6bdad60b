/*
 * Turns exceptions into user-facing error boxes and log entries, and sends logged text to the
 * server for reporting. Handle gets a message and a log decision from GetUserErrorMessage, logs if
 * told to, and shows the message in a message box owned by the given window or the foreground
 * window. Every logging path ends in Log(string), which traces the text with the assembly version.
 * Unless reporting is suppressed or the current user's ReportErrors setting is off, Log(string)
 * also pushes the text onto a synchronized queue. A single lazily created BackgroundWorker drains
 * that queue into the web service's ReportError call, while LogOnce keeps a set of texts already
 * logged so repeats are written only the first time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PritaTo.Client.Common;


namespace PritaTo.Client.Common
{
    public static class ErrorHandling
    {
        /// <summary>
        /// Created on the first reportable Log call and reused afterwards; its DoWork handler keeps
        /// sending until the shared queue is empty.
        /// </summary>
        public static BackgroundWorker _reportWorker;
        /// <summary>
        /// Texts already passed through LogOnce, guarded by a lock on the set itself because
        /// callers may be on any thread.
        /// </summary>
        private static HashSet<string> _logOnceMessages = new HashSet<string>();

        public static void Handle(IWin32Window owner, Exception ex, int? hResult = null, bool preventReporting = false)
        {
            //convert them into a standard format if need be
            bool log;
            // The classification also decides whether the exception is logged, so expected
            // failures such as service faults and IO errors are shown without being logged.
            string userMessage = GetUserErrorMessage(ex, out log);

            if (log)
            {
                // The full ToString text, stack trace included, is what gets traced and possibly
                // queued for reporting.
                Log(ex, preventReporting);

                //write out the original error too
                Trace.WriteLine(ex.ToString());
            }

            // A disposed form, or a window without a handle (no foreground window), cannot own a
            // message box, so the box is shown unowned instead.
            if (owner != null && (owner is Form && ((Form)owner).IsDisposed || owner.Handle == IntPtr.Zero))
            {
                owner = null;
            }
            //display the error to the user
            MessageBox.Show(owner, userMessage, Branding.Current.ProductNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Order of the type tests matters: FaultException derives from CommunicationException, so
        /// testing it first keeps faults from getting the connection text. Example: a
        /// FaultException with message "Quota exceeded" returns that text with log false, while an
        /// EndpointNotFoundException falls to the CommunicationException branch and is logged.
        /// </summary>
        public static string GetUserErrorMessage(Exception ex, out bool log)
        {
            string errMessage;
            if (ex is FaultException || ex is System.IO.IOException || ex is UserException)
            {
                errMessage = ex.Message;
                log = false;
            }
            else if (ex is System.ApplicationException || ex is COMException)
            {
                errMessage = ex.Message;
                log = true;
                // An empty message is replaced by the message of the exception inside a wrapped
                // TargetInvocationException (or of the wrapper itself), or by the generic apology
                // when nothing of that kind is wrapped.
                if (string.IsNullOrEmpty(errMessage))
                {
                    var targetInvoke = ex.InnerException as TargetInvocationException;
                    if (targetInvoke != null)
                    {
                        if (targetInvoke.InnerException != null)
                            errMessage = targetInvoke.InnerException.Message;
                        else
                            errMessage = targetInvoke.Message;
                    }
                    else
                    {
                        errMessage = "Sorry, an unexpected error has occured.  Please either retry the process, view in the Web App, or show the unencrypted notification.";
                    }
                }
            }
            else if (ex is CommunicationException)
            {
                errMessage = "There was a problem connecting to the " + Branding.Current.ProductNameShort +
                             " server - please ensure you are connected to the Internet and try again.\n\n" +
                             ex.Message;
                log = true;
            }
            else
            {
                errMessage = "Sorry, an unexpected error has occured.  Please either retry the process, view in the Web App, or show the unencrypted notification.";
                log = true;
            }
            return errMessage;
        }

        /// <summary>
        /// Used when no owner is at hand: the foreground window's handle is wrapped in a
        /// NativeWindow so the message box is owned by it; a zero handle makes the box unowned.
        /// </summary>
        public static void Handle(Exception ex, bool preventReporting = false)
        {
            IntPtr foregroundWindow = Win32.GetForegroundWindow();
            NativeWindow wrappedWindow = new NativeWindow();
            wrappedWindow.AssignHandle(foregroundWindow);
            Handle(wrappedWindow, ex, null, preventReporting);
        }


        /// <summary>
        /// The dedup key is the whole ToString text, stack trace included, so the same exception
        /// thrown from two call sites is logged twice.
        /// </summary>
        public static void LogOnce(Exception ex, bool preventReporting = false)
        {
            LogOnce(ex.ToString(), preventReporting);
        }

        public static void LogOnce(string message, bool preventReporting = false)
        {
            lock (_logOnceMessages)
            {
                if (!_logOnceMessages.Contains(message))
                {
                    _logOnceMessages.Add(message);
                    Log(message, preventReporting);
                }
            }
        }

        public static void Log(Exception ex, bool preventReporting = false)
        {
            Log(ex.ToString(), preventReporting);
        }

        /// <summary>
        /// Reporting is off by default here, so these diagnostic lines are only traced unless the
        /// caller passes false.
        /// </summary>
        public static void LogIfAdvanced(string message, bool preventReporting = true)
        {
            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Log(message, preventReporting);
            }
        }

        /// <summary>
        /// Same as LogIfAdvanced, but gated by the MapiLogging setting.
        /// </summary>
        public static void LogIfMapi(string message, bool preventReporting = true)
        {
            if (PritaToSettings.CurrentUser.MapiLogging)
            {
                Log(message, preventReporting);
            }
        }

        public static string LogFilePath
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), "ptlog.txt");
            }
        }

        /// <summary>
        /// Synchronized wrapper so callers of Log and the worker thread can enqueue and dequeue at
        /// the same time.
        /// </summary>
        public static Queue _errorsToReportSynched = Queue.Synchronized(new Queue());

        private static object _lock = new object();

        /// <summary>
        /// Runs on a thread-pool thread. Each message gets its own client wrapper, disposed after
        /// the call, and is tagged with the last used username. A failure is logged with reporting
        /// off, which keeps it from being queued and re-sent in a loop; messages still queued wait
        /// for the next reportable Log call to restart the worker.
        /// </summary>
        private static void _reportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (_errorsToReportSynched.Count > 0)
                {
                    string message = (string)_errorsToReportSynched.Dequeue();

                    using (var client = new PritaToClientWrapper(new Uri(PritaToSettings.CurrentUser.WebServiceUrl), (String)null, false))
                    {
                        client.Users.ReportError(
                            new MessageContracts.ReportErrorRequest
                            {
                                EmailAddress = Account.LastUsedUsername,
                                Detail = message,
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, true);
            }
        }

        /// <summary>
        /// Exceptions from tracing, the settings lookup or starting the worker are swallowed, so a
        /// logging call inside an error handler does not raise again.
        /// </summary>
        public static void Log(string message, bool preventReporting = false)
        {
            try
            {
                //always write to the log
                Trace.WriteLine(Assembly.GetExecutingAssembly().GetName().Version.ToString() + " - " + message);

                try
                {
                    // If reading the settings throws, only the reporting step is skipped; the
                    // trace above is already written.
                    if (!preventReporting && PritaToSettings.CurrentUser.ReportErrors)
                    {
                        if (_reportWorker == null)
                        {
                            _reportWorker = new BackgroundWorker();
                            _reportWorker.DoWork += new DoWorkEventHandler(_reportWorker_DoWork);
                        }

                        _errorsToReportSynched.Enqueue(message);

                        // A worker that is still looping picks this message up in its drain loop,
                        // so the worker is started only when idle; RunWorkerAsync on a busy worker
                        // would throw.
                        if (!_reportWorker.IsBusy)
                        {
                            _reportWorker.RunWorkerAsync();
                        }
                    }
                }
                catch
                {
                    // do nothing
                }
            }
            catch
            {
                //do nothing
            }
        }

    }
}
