/*
 * Wraps the Outlook Application as a process-wide singleton reached through Current. A hidden
 * ProcessMessagesForm serves as the add-in's action queue and UI-thread marshaller: timer ticks,
 * MAPI store events, outbox discovery and policy-refresh callbacks all go through it. Sign-in
 * changes are snapshotted so the ribbon and message policies are refreshed only when what the user
 * sees differs. Depending on settings, MAPI store event sinks route newly arrived messages, other
 * than ones in outbox folders, to PrepareReceivedMessageAction. ItemSend and new inspectors are
 * routed to compose and read wrappers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using PritaTo.Client.Common;
using PritaTo.Client.Common.AutoUpdate;
using static PritaTo.OutlookAddin.MapiNet;
using Account = PritaTo.Client.Common.Account;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;
using Thread = System.Threading.Thread;

namespace PritaTo.OutlookAddin
{
    partial class ApplicationWrapper : IDisposable
    {
        /// <summary>
        /// Set by the first constructed instance only. Static callbacks such as MapiEvent reach the
        /// wrapper through Current.
        /// </summary>
        static ApplicationWrapper s_current;
        public static ApplicationWrapper Current => s_current;

        /// <summary>
        /// Holds the entry IDs most recently handed to PrepareReceivedMessageAction, capped at 30
        /// by MapiEvent, so repeated store events for one message queue it only once. Guarded by
        /// locking on the queue itself.
        /// </summary>
        static Queue<string> _recentEntryIds = new Queue<string>();

        readonly Random _rand = new Random();
        Connect _addin;
        private Microsoft.Office.Interop.Outlook.Application _application;
        Microsoft.Office.Interop.Outlook.Explorers _explorers;
        Microsoft.Office.Interop.Outlook.Inspectors _inspectors;
        private int _majorVersion;
        ProcessMessagesForm _processMessageForm;
        /// <summary>
        /// Each tuple holds the advise cookie, the store's MAPI object and the event delegate. The
        /// cookie and MAPI object are passed back when unadvising, and keeping the delegate in the
        /// list keeps it reachable while native code may call it.
        /// </summary>
        List<Tuple<IntPtr, stdole.IUnknown, MapiStoreEventDelegate>> _mapiStoreEventConnections;
        /// <summary>
        /// IsOutbox matches against these IDs by resolving them to folder names.
        /// </summary>
        readonly HashSet<string> _outboxFolderIDs = new HashSet<string>();
        readonly AutoUpdateChecker _autoUpdateChecker = new AutoUpdateChecker();
        /// <summary>
        /// Last recorded sign-in state. RefreshSignInStatusIfChanged compares it with a fresh
        /// snapshot to decide whether the UI needs refreshing.
        /// </summary>
        SignInSnapshot _lastSeenSignIn = SignInSnapshot.None;

        public ApplicationWrapper(Connect addin, Microsoft.Office.Interop.Outlook.Application app)
        {
            // A second instance returns here with no fields set, and Current keeps pointing at the
            // first instance.
            if (s_current != null)
                return;

            s_current = this;

            _addin = addin;
            _application = app;

            // Takes the initial snapshot so the first RefreshSignInStatusIfChanged has a baseline
            // to compare against.
            RecordSignInStatus();
        }

        public ProcessMessagesForm ProcessMessagesForm
        {
            get
            {
                // Created lazily on first access, on whichever thread makes that access, and
                // reused after that.
                if (_processMessageForm == null)
                    CreateBackgroundProcessingWindow();

                return _processMessageForm;
            }
        }

        public HashSet<string> OutboxFolderIDs => _outboxFolderIDs;

        /// <summary>
        /// Returns the field as it is, without the lazy creation above, so it is null until
        /// ProcessMessagesForm has been read.
        /// </summary>
        public ISynchronizeInvoke SynchronizeInvoke => _processMessageForm;

        public void OnStartupComplete()
        {
            
        }

        public void SignInStatusChanged(object sender, EventArgs e)
        {
            SignInStatusChanged();
        }

        public void SignInStatusChanged()
        {
            RecordSignInStatus();

            // The UI is invalidated before the old policies are cleared and the asynchronous
            // refresh starts. When the refresh completes, RefreshMessagePoliciesAsync invalidates
            // the UI again with the new policies.
            InvalidateUI();
            var cache = new MessagePolicyCache(Account.Current);
            cache.Clear();                            // forget the account's old policies...
            RefreshMessagePoliciesAsync();
        }

        /// <summary>
        /// Re-reads the authentication status and refreshes the UI if it shows sign-in or bypass
        /// differently now than when it was last refreshed.
        /// </summary>
        /// <returns>true when the UI was refreshed</returns>
        public bool RefreshSignInStatusIfChanged()
        {
            try
            {
                // Skips the snapshot comparison when the current snapshot says no recheck is due
                // at this time.
                if (!_lastSeenSignIn.NeedsRecheck(PritaToState.CurrentUser.Session, DateTime.UtcNow))
                    return false;

                var before = _lastSeenSignIn;
                RecordSignInStatus();

                // Only a change the user would see triggers the full refresh. Otherwise the new
                // snapshot is kept silently.
                if (!_lastSeenSignIn.ShowsDifferentlyThan(before))
                    return false;

                ErrorHandling.LogIfAdvanced("Sign-in status changed outside Outlook; refreshing the UI.");
                SignInStatusChanged();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as "not refreshed" rather than propagated to
                // the caller.
                ErrorHandling.Log(ex);
                return false;
            }
        }

        private void RecordSignInStatus()
        {
            try
            {
                // If Take throws, the previous snapshot stays in place.
                _lastSeenSignIn = SignInSnapshot.Take(PritaToState.CurrentUser.Session, Account.Current);
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex);
            }
        }

        public void CollectGarbageSoon()
        {
            // Posts the collection to the background form's thread and returns without waiting for
            // it to run.
            _processMessageForm.BeginInvoke(new Action(CollectGarbageNow));
        }

        void CollectGarbageNow()
        {
            // Collecting twice, with finalizers drained after each pass, lets objects released by
            // finalizers in the first pass be reclaimed in the second.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        void ApplicationWrapper_Quit()
        {
            Trace.WriteLine(DateTime.Now.ToString() + " - " +
                Assembly.GetExecutingAssembly().GetName().Version.ToString() + " - Quiting...");

            TempFileManager.DeleteGlobalNow();

            try
            {
                // Flushes every trace listener so buffered log lines reach their targets before
                // Outlook exits. Flush errors are ignored.
                foreach (var l in Trace.Listeners)
                    ((TraceListener)l).Flush();
            }
            catch { }
        }

        public void FindOutboxFoldersLater()
        {
            // Waits one second on a pool thread, then queues FindOutboxFoldersAction on the
            // background form rather than doing the search directly.
            Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(1000);
                    Current.ProcessMessagesForm.QueueAction(new FindOutboxFoldersAction());
                }
            );
        }

        void SetUpMapiStoreEventSinks()
        {
            // Disable sets up no sinks. Enabled always sets them up. Any other mode sets them up
            // only when at least one POP3 account exists.
            if (PritaToSettings.CurrentUser.ScanIncomingMode !=
                PritaToSettings.IncomingScanMode.Disable)
            {
                bool sink = false;

                if (PritaToSettings.CurrentUser.ScanIncomingMode ==
                    PritaToSettings.IncomingScanMode.Enabled)
                    sink = true;
                else
                {
                    foreach (Microsoft.Office.Interop.Outlook.Account accnt in Outlook.Session.Accounts.AsEnumerable())
                    {
                        if (accnt.AccountType == OlAccountType.olPop3)
                        {
                            ErrorHandling.Log("Found " + accnt.AccountType.ToString() + " account.");
                            sink = true;
                            break;
                        }
                    }
                }

                if (sink)
                {
                    _mapiStoreEventConnections = new List<Tuple<IntPtr, stdole.IUnknown, MapiStoreEventDelegate>>();
                    foreach (Store store in Outlook.Session.Stores.AsEnumerable())
                    {
                        try
                        {
                            bool rawCache = false;
                            // Non-Exchange stores qualify. Primary and additional Exchange
                            // mailboxes qualify only in cached mode. All other Exchange store
                            // types are skipped.
                            switch (store.ExchangeStoreType)
                            {
                                case OlExchangeStoreType.olNotExchange:
                                    rawCache = true;
                                    break;
                                case OlExchangeStoreType.olPrimaryExchangeMailbox:
                                case OlExchangeStoreType.olAdditionalExchangeMailbox:
                                    rawCache = true;
                                    if (!store.IsCachedExchange)
                                        rawCache = false;
                                    break;
                                default:
                                    rawCache = false;
                                    break;
                            }

                            // Stores named "Internet Calendars", and stores that are not data-file
                            // stores, are excluded even if their type qualified above.
                            if (store.DisplayName == "Internet Calendars")
                                rawCache = false;
                            if (!store.IsDataFileStore)
                                rawCache = false;

                            if (!rawCache)
                                continue;

                            var del = new MapiStoreEventDelegate(MapiEvent);
                            stdole.IUnknown mapiObj = store.MAPIOBJECT;
                            IntPtr cookie;
                            // A zero return means success. Only then is the connection kept, so
                            // ShutdownMapiStoreEventSinks unadvises exactly the stores that were
                            // advised.
                            var ret = MapiNet.MapiMessageStoreAdivse(mapiObj, del, out cookie);
                            if (ret != 0)
                                ErrorHandling.Log("MapiMessageStoreAdivse() returned " + ret.ToString(), false);
                            else
                                _mapiStoreEventConnections.Add(new
                                    Tuple<IntPtr, stdole.IUnknown, MapiNet.MapiStoreEventDelegate>(cookie, mapiObj,
                                        del));
                        }
                        catch (Exception ex)
                        {
                            // A failure on one store is logged and the loop moves on to the next
                            // store.
                            ErrorHandling.Log(new Exception("Failing to sink MAPI events on store type " + store.ExchangeStoreType.ToString(), ex), false);
                        }
                    }
                }
            }
        }

        Dictionary<string, string> _folderNames = new Dictionary<string, string>();

        /// <summary>
        /// Compares by folder name, ordinal and case-sensitive, not by entry ID. Any folder whose
        /// name equals the name of a known outbox counts as an outbox.
        /// </summary>
        public bool IsOutbox(string folderEntryID)
        {
            var name = GetFolderName(folderEntryID);
            foreach (string outboxFolderID in _outboxFolderIDs)
            {
                var outboxFolderName = GetFolderName(outboxFolderID);
                if (string.Equals(name, outboxFolderName, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        public void RefreshMessagePoliciesAsync()
        {
            var cache = new MessagePolicyCache(Account.Current);

            cache.UpdateToLatestPoliciesAsync(() =>
            {
                // The completion callback may run off the UI thread, so the invalidation is
                // marshalled onto the background form.
                FormExtensions.BeginInvoke(ProcessMessagesForm, new Action(() =>
                    {
                        Current.InvalidateUI();
                    })
                );

            });
        }

        string GetFolderName(string folderEntryID)
        {
            string folderName;
            bool found;
            // The cache is locked only for the lookup and the store. The Outlook call in between
            // runs outside the lock.
            lock (_folderNames)
                found = _folderNames.TryGetValue(folderEntryID, out folderName);
            if (!found)
            {
                try
                {
                    var folder = Outlook.Session.GetFolderFromID(folderEntryID);
                    using (new ComObjectScope(folder))
                        folderName = folder.Name;
                }
                catch (Exception ex)
                {
                    ErrorHandling.Log(ex, false);
                    // An unresolvable ID is cached under this placeholder, so the lookup is not
                    // retried for that ID.
                    folderName = "UNKNOWNFOLDERNAME";
                }

                lock (_folderNames)
                    _folderNames[folderEntryID] = folderName;
            }

            return folderName;
        }

        void ShutdownMapiStoreEventSinks()
        {
            if (_mapiStoreEventConnections != null)
            {
                foreach (var pair in _mapiStoreEventConnections)
                {
                    // A nonzero result is logged. The loop still goes on to unadvise the remaining
                    // stores.
                    var ret = MapiNet.MapiMessageStoreUnadivse(pair.Item2, pair.Item1);
                    if (ret != 0)
                        ErrorHandling.Log("MapiMessageStoreUnadivse() returned " + ret.ToString(), false);
                }
            }
        }

        static void MapiEvent(string entryId, string parentId)
        {
            try
            {
                // Messages whose parent folder is an outbox are outgoing items and are not
                // prepared as received mail.
                if (Current.IsOutbox(parentId)) //~ if the message is being sent from the Outbox, ignore it
                    return;

                lock (_recentEntryIds)
                {
                    if (!_recentEntryIds.Contains(entryId))
                    {
                        Current.ProcessMessagesForm.QueueAction(new PrepareReceivedMessageAction(entryId));
                        _recentEntryIds.Enqueue(entryId);
                    }

                    // Keeps only the 30 newest IDs. After a 31st distinct ID is enqueued, the
                    // oldest is dropped, so a repeat of that oldest ID would be queued again.
                    while (_recentEntryIds.Count > 30)
                        _recentEntryIds.Dequeue();
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, false);
            }
        }

        void CreateBackgroundProcessingWindow()
        {
            _processMessageForm = new ProcessMessagesForm();
            _processMessageForm.GenericTimerTick += _processMessageForm_GenericTimerTick;

            // Reading Handle forces the window handle to be created, which BeginInvoke and Invoke
            // on the form need. The form is then hidden.
            var handle = _processMessageForm.Handle; // just to create real window

            _processMessageForm.Hide();
        }

        void _processMessageForm_GenericTimerTick(object sender, EventArgs e)
        {
            // Every timer tick queues an inspector scan. The max-size override is queued only
            // while that setting is on.
            ProcessMessagesForm.QueueAction(new ScanForNewInspectorsAction());

            if (PritaToSettings.CurrentUser.OverrideMaxMessageSize)
            {
                ProcessMessagesForm.QueueAction(new OverrideMaxMessageSizeAction());
            }
        }

        void Outlook_ItemSend(object Item, ref bool Cancel)
        {
            try
            {
                var mailItem = Item as MailItem;
                if (mailItem != null)
                {
                    ComposeMailItemWrapper mailItemWrapper = null;
                    var compInline = ComposeInlineResponseWrapper.Find(mailItem);

                    if (compInline != null)
                    {
                        // A protected inline response raises an error, so the catch below asks the
                        // user what to do. Unprotected inline responses are sent without further
                        // processing.
                        if (compInline.MailItemWrapper.ProtectMessage)
                            throw new Exception("Cannot protect an inline response - please pop-out the message before sending.");

                        Cancel = false;
                        return;
                    }

                    var inspectorWrapper = ComposeInspectorWrapper.Find(mailItem);
                    if (inspectorWrapper == null)
                    {
                        // Without a compose inspector, a message with a voting response is sent
                        // unchanged. Any other message is wrapped on the spot so the send logic
                        // still runs.
                        if (!string.IsNullOrEmpty(mailItem.VotingResponse))	//~ this is probably quite hacky, but the Inspectors collection
                        {                                                   //~ never has inspectors for any voting buttons that are used.
                            Cancel = false;                                 //~ Maybe.
                            return;
                        }

                        mailItemWrapper = new ComposeMailItemWrapper(mailItem);		//~ sometimes, compose inspectors are closed, and do not
                    }													    //~ receive the ItemSend event. This is a close-inspector
                    else                                                    //~ catch-all for the same code.
                        mailItemWrapper = inspectorWrapper.MailItemWrapper;

                    if (mailItemWrapper == null)
                        throw new Exception("Couldn't find MailItem wrapper for this message.");

                    mailItemWrapper.ItemSend(ref Cancel);
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, false);

                // Every choice except Ignore cancels the send, including Retry, which leaves the
                // message unsent for the user to send again.
                var res = MessageBox.Show(Current.ActiveWin32Window, "There was an error determining the encryption options for this message.  Please contact " + Branding.Current.ProductNameShort + " support for assistance.\r\n\r\nPlease select an option below.  If the message you are trying to send contains confidential information, click \"Abort\" to not send the message.", Branding.Current.ProductNameShort, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);

                if (res != DialogResult.Ignore)
                    Cancel = true;	//~ don't send the email if there was an error!
                else
                    Cancel = false;
            }
        }

        void _explorers_NewExplorer(_Explorer Explorer)
        {
            ExplorerWrapper.Create((Microsoft.Office.Interop.Outlook.Explorer)Explorer);
        }

        void _inspectors_NewInspector(_Inspector Inspector)
        {
            // Runs before WrapInspector, so a mail item opened through a new inspector is marked
            // true first. The later "false, if not set" call then has no effect on it.
            var mailItem = Inspector.CurrentItem as MailItem;
            if (mailItem != null)
                mailItem.SetIsOriginatedInOutlookIfNotSet(true);

            WrapInspector(Inspector);
        }

        public void WrapInspector(_Inspector Inspector)
        {
            var mailItem = Inspector.CurrentItem as MailItem;
            if (mailItem != null)
            {
                // Items of this message class are discarded and closed instead of being wrapped.
                // The close leads to another inspector being opened.
                if (mailItem.MessageClass == "IPM.Note.Custom.PritaToAttachment")
                {
                    //~ don't whine to user, this message class is for connecting to a password to open a protected attachment.
                    //~ the call to close will trigger another inspector to be opened.
                    mailItem.Close(OlInspectorClose.olDiscard);
                }
                else
                {
                    // Unsent items get a compose wrapper and sent items get a read wrapper.
                    // Inspectors whose item is not a MailItem are not wrapped.
                    if (!mailItem.Sent)
                    {
                        mailItem.SetIsOriginatedInOutlookIfNotSet(false);
                        ComposeInspectorWrapper.FindOrCreate(Inspector);
                    }
                    else
                        ReadWrapper.FindOrCreate(Inspector);
                }
            }
        }

        public Microsoft.Office.Interop.Outlook.Application Outlook => _application;

        public int MajorVersion
        {
            get
            {
                // Parsed once from the first dotted part of the version and cached, with 0 meaning
                // "not read yet". For example, "16.0.1234.1000" gives 16.
                if (_majorVersion == 0)
                    _majorVersion = int.Parse(Outlook.Version.Split('.')[0]);
                        //~ 12 = Office 2007, 14 = Office 2010, 15 = Office 2013, 16 = Office 2016

                return _majorVersion;
            }
        }

        void UpdateUsernames()
        {
            if (MajorVersion >= 12)
            {
                // Starts from the existing list and appends each account address not already
                // present. Existing order is kept, and duplicates are detected by exact string
                // match.
                var newUsernames = Account.RecentlyUsedUsernames.ToList();

                if (Outlook.Session.Accounts != null)
                {
                    foreach (_Account a in Outlook.Session.Accounts.AsEnumerable())
                    {
                        var addr = a.GetSmtpAddress();
                        if (!string.IsNullOrEmpty(addr) && !newUsernames.Contains(addr))
                            newUsernames.Add(addr);
                    }
                }

                Account.RecentlyUsedUsernames = newUsernames;
            }
        }

        public IWin32Window ActiveWin32Window
        {
            get
            {
                var foregroundWinHandle = Win32.GetForegroundWindow();

                string foregroundText = null;
                if (foregroundWinHandle != IntPtr.Zero)
                    foregroundText = Win32.GetWindowText(foregroundWinHandle);

                object activeWindow = Outlook.ActiveWindow();
                if (activeWindow != null)
                {
                    Explorer exp = activeWindow as Explorer;
                    Inspector insp = activeWindow as Inspector;
                    string caption = exp != null ? exp.Caption : insp != null ? insp.Caption : "";

                    // If the foreground window's title equals the active Outlook window's caption,
                    // the foreground window is the one returned.
                    if (string.Equals(foregroundText, caption))
                        return new Win32Window(foregroundWinHandle);
                    else
                    {
                        // Otherwise the code looks for a window with this class name and the same
                        // caption. If there is none, or no active Outlook window, it falls back to
                        // the foreground handle, which may be zero.
                        var hWin32 = Win32.FindWindow("rctrl_renwnd32", caption);
                        if (hWin32 != IntPtr.Zero)
                            return new Win32Window(hWin32);
                    }
                }

                return new Win32Window(foregroundWinHandle);
            }
        }

        public void InvalidateUI()
        {
            _addin.InvalidateRibbon();
      
            // The ribbon is always invalidated. Command bars are refreshed as well only for major
            // version 12 or lower.
            if (MajorVersion <= 12)
                ExplorerWrapper.InvalidateCommandBars();
        }

        public void InvalidateRibbonControls(params string[] controlIDs)
        {
            _addin.InvalidateRibbonControls(controlIDs);
        }

        public string GetTempFileName(string extension = null)
        {
            if (string.IsNullOrEmpty(extension))
                extension = "tmp";

            //get random filename and validate it does not already exist
            int rnd;
            string tempFileName, outPath;
            do
            {
                var ptTemp = "PT";
                rnd = _rand.Next();
                // Builds "PT", a random non-negative int, a dot and the extension with leading and
                // trailing dots trimmed. For example, ".pdf" gives "PT12345.pdf". The loop repeats
                // until the path does not exist, and no file is created.
                tempFileName = ptTemp + rnd.ToString() + "." + extension.Trim('.');
                outPath = Path.Combine(GetTempPath(), tempFileName);
            } while (File.Exists(outPath));

            return outPath;
        }

        public string GetTempPath()
        {
            // With MajorVersion 16 the key is Software\Microsoft\Office\16.0\Outlook\Security,
            // read from either registry view.
            var secureTempPath = @"Software\Microsoft\Office\" + MajorVersion.ToString() +
                                 ".0\\Outlook\\Security";
            var path =
                (string)
                    RegistryHelper.GetValueEitherView(RegistryHive.CurrentUser, secureTempPath,
                        "OutlookSecureTempFolder");
            // A missing value or a folder that does not exist both fall back to the system temp
            // path, each logged once.
            if (string.IsNullOrEmpty(path))
            {
                ErrorHandling.LogOnce("Couldn't find OutlookSecureTempFolder path.", false);
                return Path.GetTempPath();
            }
            else if (!Directory.Exists(path))
            {
                ErrorHandling.LogOnce("OutlookSecureTempFolder path does not exist: " + path, false);
                return Path.GetTempPath();
            }
            else
            {
                return path;
            }
        }

        public void InvokeOnMainThread(Action action)
        {
            // Uses the field directly, so the background form must already exist when this is
            // called.
            _processMessageForm.InvokeIfRequired(action);
        }
    }
}
