// Stand-in for Outlook itself, for machines without it: writes what Outlook's installation
// leaves in the registry for add-ins, loads the add-in PritaTo.OutlookAddin.Connect as Outlook
// does (OnConnection, GetCustomUI and the ribbons' onLoad, OnStartupComplete, form regions,
// ribbon callbacks by name, OnBeginShutdown, OnDisconnection) into the in-memory Outlook of
// Outlook.cs, and plays the user's actions given on the command line, printing each with the
// state it leaves. Modal dialogs the add-in opens are printed and cancelled, or answered as
// queued by "answer"; a file dialog opens the files of the last "choose".
// Usage: OutlookHost.exe [-account ADDRESS] ACTION...
//   answer [CONTROLNAME=VALUE...] BUTTONTEXT    for a later dialog or add-in window holding these
//                                               controls and button (or link): set their values
//                                               (True checks a box; ? asks on the console), click it
//   compose TO[,TO...] SUBJECT BODY [FILE...]   write a message in a new inspector
//   click CONTROLID [ITEM]                      a ribbon control of the window in front, Outlook's
//                                               Reply/ReplyAll/Forward, or a button, link or menu
//                                               item (of control ITEM) of its form region
//   inline reply|replyall|forward               a response to the selected message, written in
//                                               the reading pane
//   send                                        send the message in front (or the inline response)
//   choose FILE...                              the files the next file dialog opens
//   option NAME VALUE                           a message option of the message in front
//   deliver FROM SUBJECT [NAME:VALUE...]        a message with these headers arrives in the Inbox
//   select N | open N                           the Nth Inbox message in the reading pane | an inspector
//   wait MILLISECONDS | quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Exception = System.Exception;

namespace PritaTo.Stubs.OutlookHost
{
    static class Program
    {
        const string ProgId = "PritaTo.OutlookAddin.Connect";
        const string RegionName = "PTInspectorReadRegion";
        static readonly string[] Verbs = { "answer", "compose", "click", "inline", "send", "choose", "option", "deliver", "select", "open", "wait", "quit" };
        static readonly string[] RibbonIds = { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose", "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Post.Compose" };
        static readonly Dictionary<string, XDocument> Ribbons = new Dictionary<string, XDocument>();
        static object _addin;
        static OutlookExplorer _explorer;
        static OutlookFormRegion _readingPaneRegion;
        static int _invalidations;
        static List<string> _chosenFiles;
        static readonly Form MainWindow = new Form { Text = "Inbox - Outlook", ShowInTaskbar = false };
        static readonly List<List<string>> Answers = new List<List<string>>();
        static readonly Dictionary<Form, DateTime> Dialogs = new Dictionary<Form, DateTime>();
        static DateTime _answered;

        public static OutlookApplication Outlook;

        [STAThread]
        static int Main(string[] argv)
        {
            var args = new Queue<string>(argv);
            string address = "alice@example.org";
            if (args.Count > 1 && args.Peek() == "-account")
            {
                args.Dequeue();
                address = args.Dequeue();
            }

            WriteInstallation();
            Outlook = new OutlookApplication(address);
            _explorer = new OutlookExplorer(Store.Folder(OlDefaultFolders.olFolderInbox));
            CloseDialogs();
            // Outlook's main window is in front and owns the add-in's dialogs.
            MainWindow.Show();
            SetForegroundWindow(MainWindow.Handle);
            MainWindow.EnabledChanged += AnswerFileDialog;
            Start(address);

            while (args.Count > 0)
            {
                string verb = args.Dequeue();
                try
                {
                    switch (verb)
                    {
                        case "answer": Answers.Add(Rest(args)); break;
                        case "compose": Compose(args.Dequeue(), args.Dequeue(), args.Dequeue(), Rest(args)); break;
                        case "click": Click(args.Dequeue(), args.Count > 0 && !Verbs.Contains(args.Peek()) ? args.Dequeue() : null); break;
                        case "inline": Inline(args.Dequeue()); break;
                        case "send": Send(); break;
                        case "option": SetOption(args.Dequeue(), args.Dequeue()); break;
                        case "choose": _chosenFiles = Rest(args).Select(Path.GetFullPath).ToList(); break;
                        case "deliver": Deliver(args.Dequeue(), args.Dequeue(), Rest(args)); break;
                        case "select": Select(int.Parse(args.Dequeue())); break;
                        case "open": Open(int.Parse(args.Dequeue())); break;
                        case "wait": Pump(int.Parse(args.Dequeue())); LogShown(verb); break;
                        case "quit": args.Clear(); break;
                        default: Log(verb, "unknown action"); break;
                    }
                }
                catch (Exception ex)
                {
                    Log(verb, "failed: " + ex);
                }
            }
            Quit();
            Environment.Exit(0);
            return 0;
        }

        static OutlookStore Store => ((OutlookNameSpace)Outlook.Session).DefaultStore;

        static List<string> Rest(Queue<string> args)
        {
            var rest = new List<string>();
            while (args.Count > 0 && !Verbs.Contains(args.Peek()))
                rest.Add(args.Dequeue());
            return rest;
        }

        /// <summary>
        /// The Office theme, the version Outlook registers itself under and its secure temp
        /// folder, as an Outlook 2016 installation leaves them; a theme the user chose stays.
        /// </summary>
        static void WriteInstallation()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Common"))
                if (key.GetValue("UI Theme") == null)
                    key.SetValue("UI Theme", 0, RegistryValueKind.DWord);
            using (var key = Registry.ClassesRoot.CreateSubKey(@"Outlook.Application\CurVer"))
                key.SetValue("", "Outlook.Application.16");
            string secureTemp = Path.Combine(Path.GetTempPath(), "Content.Outlook", "PRITATO1");
            Directory.CreateDirectory(secureTemp);
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Outlook\Security"))
                key.SetValue("OutlookSecureTempFolder", secureTemp + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Outlook's startup with the add-in: the class registered under the ProgId is created
        /// and connected, the main window opens, the ribbons are loaded, startup completes.
        /// </summary>
        static void Start(string address)
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PritaTo.OutlookAddin.dll"));
            _addin = Activator.CreateInstance(assembly.GetExportedTypes().First(t => (Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute)) as ProgIdAttribute)?.Value == ProgId));
            var addIn = new OutlookCOMAddIn { Description = ProgId, ProgId = ProgId, Connect = true };
            ((OutlookCOMAddIns)Outlook.COMAddIns).Items.Add(addIn);

            Array custom = new object[0];
            ((IDTExtensibility2)_addin).OnConnection(Outlook, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
            Outlook.ExplorerList.Open(_explorer);
            foreach (var ribbonId in RibbonIds)
                LoadRibbon(ribbonId);
            ((IDTExtensibility2)_addin).OnStartupComplete(ref custom);
            _explorer.RaiseActivate();
            Pump(2000);
            Log("start", "Outlook " + Outlook.Version + ", profile " + address + "; " + ProgId + " connected; add-in sinks: " + Outlook.Sinks + ", explorer " + _explorer.Sinks);
            Log("start", RibbonState(_explorer));
            var wrapper = _addin.GetType().Assembly.GetType("PritaTo.OutlookAddin.ApplicationWrapper");
            var outboxes = (IEnumerable<string>)wrapper.GetProperty("OutboxFolderIDs").GetValue(wrapper.GetProperty("Current").GetValue(null));
            Log("start", "outboxes the add-in found: " + string.Join(", ", outboxes.Select(id => Outlook.Session.GetFolderFromID(id).Name)));
        }

        /// <summary>
        /// Checks that every callback the ribbon XML names is a method of the add-in, then calls
        /// its onLoad.
        /// </summary>
        static void LoadRibbon(string ribbonId)
        {
            var doc = XDocument.Parse(((IRibbonExtensibility)_addin).GetCustomUI(ribbonId));
            Ribbons[ribbonId] = doc;
            var callbacks = doc.Descendants().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName.StartsWith("get") || a.Name.LocalName.StartsWith("on") || a.Name.LocalName == "loadImage")
                .Select(a => a.Value).Distinct().ToList();
            var missing = callbacks.Where(c => _addin.GetType().GetMethod(c) == null).ToList();
            Log("ribbon", ribbonId + ": " + doc.Descendants().Count(e => e.Attribute("id") != null) + " controls, " + callbacks.Count + " callbacks, " + (missing.Count == 0 ? "all found" : "missing: " + string.Join(", ", missing)));
            var onLoad = (string)doc.Root.Attribute("onLoad");
            if (onLoad != null)
                Call(onLoad, new RibbonUI());
        }

        static string RibbonIdOf(object window)
        {
            var inspector = window as OutlookInspector;
            if (inspector == null)
                return "Microsoft.Outlook.Explorer";
            return ((OutlookMailItem)inspector.CurrentItem).Sent ? "Microsoft.Outlook.Mail.Read" : "Microsoft.Outlook.Mail.Compose";
        }

        /// <summary>
        /// What the window's ribbon shows of the controls the add-in decides on.
        /// </summary>
        static string RibbonState(object window)
        {
            var ribbonId = RibbonIdOf(window);
            var states = new List<string>();
            foreach (var e in Ribbons[ribbonId].Descendants().Where(x => x.Attribute("id") != null))
            {
                var control = new RibbonControl((string)e.Attribute("id"), window);
                var shown = new List<string>();
                foreach (var name in new[] { "getLabel", "getPressed", "getEnabled", "getVisible", "getSelectedItemIndex" })
                {
                    var callback = (string)e.Attribute(name);
                    if (callback != null)
                        shown.Add(name.Substring(3).ToLowerInvariant() + "=" + Call(callback, control));
                }
                if (shown.Count > 0)
                    states.Add(control.Id + "[" + string.Join(" ", shown) + "]");
            }
            return ribbonId + " (" + _invalidations + " invalidations): " + string.Join(" ", states);
        }

        static object Call(string callback, params object[] args)
        {
            try
            {
                return _addin.GetType().GetMethod(callback).Invoke(_addin, args);
            }
            catch (TargetInvocationException ex)
            {
                Log("callback", callback + " failed: " + ex.InnerException.Message);
                return null;
            }
        }

        /// <summary>
        /// Clicks a control of the ribbon of the window in front, as its type is clicked: a check
        /// box or toggle button flips, a drop-down picks ITEM (an index or a label), a command
        /// Outlook owns (idMso) runs unless the add-in cancels it.
        /// </summary>
        static void Click(string id, string item)
        {
            object window = Outlook.ActiveWindow();
            var ribbonId = RibbonIdOf(window);
            var e = Ribbons[ribbonId].Descendants().FirstOrDefault(x => (string)x.Attribute("id") == id || x.Name.LocalName == "command" && (string)x.Attribute("idMso") == id);
            if (e == null)
            {
                ClickOutside(id, item, window);
                return;
            }
            var control = new RibbonControl(id, window);
            var onAction = (string)e.Attribute("onAction");
            string result = "";
            switch (e.Name.LocalName)
            {
                case "checkBox":
                case "toggleButton":
                    bool pressed = e.Attribute("getPressed") != null && (bool)Call((string)e.Attribute("getPressed"), control);
                    Call(onAction, control, !pressed);
                    break;
                case "dropDown":
                    int count = (int)Call((string)e.Attribute("getItemCount"), control);
                    int index;
                    if (!int.TryParse(item, out index))
                        index = Enumerable.Range(0, count).FirstOrDefault(i => (string)Call((string)e.Attribute("getItemLabel"), control, i) == item);
                    Call(onAction, control, id + index, index);
                    break;
                case "command":
                    var args = new object[] { control, false };
                    _addin.GetType().GetMethod(onAction).Invoke(_addin, args);
                    result = (bool)args[1] ? "; taken over by the add-in" : "; Outlook's own command runs";
                    break;
                default:
                    Call(onAction, control);
                    break;
            }
            Pump(800);
            Log("click", id + result + "; " + RibbonState(Outlook.ActiveWindow()));
        }

        /// <summary>
        /// A click on what is not the add-in's ribbon: Outlook's own Reply, ReplyAll or Forward of
        /// the message in front, whose response opens unless the add-in cancels it; else a button,
        /// link or context-menu item (of the control whose text starts with ITEM) of the window's
        /// form region.
        /// </summary>
        static void ClickOutside(string id, string item, object window)
        {
            var region = FrontRegion();
            if (id == "Reply" || id == "ReplyAll" || id == "Forward")
            {
                var message = (OutlookMailItem)(window is OutlookInspector ? ((OutlookInspector)window).CurrentItem : _explorer.SelectionList.Items.FirstOrDefault());
                var response = (OutlookMailItem)(id == "Reply" ? message.Reply() : id == "ReplyAll" ? message.ReplyAll() : message.Forward());
                response?.Display();
                Pump(800);
                var shown = (OutlookMailItem)((OutlookInspector)Outlook.ActiveWindow()).CurrentItem;
                Log("click", id + "; inspector " + Outlook.Inspectors.Count + " \"" + shown.Subject + "\" to " + string.Join(",", ((OutlookRecipients)shown.Recipients).Items.Select(r => r.Address))
                    + ", " + shown.Attachments.Count + " attachment(s): " + shown.HTMLBody.Replace("\r", "").Replace("\n", " "));
                Log("click", RibbonState(Outlook.ActiveWindow()));
            }
            else if (region != null && region.Click(id, item))
            {
                Pump(800);
                Log("click", id + (item != null ? " of " + item : "") + " in the form region");
                LogShown("click");
            }
            else
            {
                Log("click", RibbonIdOf(window) + " has no control " + id);
            }
        }

        /// <summary>
        /// Outlook 2013's response in the reading pane: the response to the selected message, unless
        /// the add-in cancels it, becomes the explorer's inline response.
        /// </summary>
        static void Inline(string kind)
        {
            var message = (OutlookMailItem)_explorer.SelectionList.Items.FirstOrDefault();
            var response = (OutlookMailItem)(kind == "reply" ? message.Reply() : kind == "replyall" ? message.ReplyAll() : message.Forward());
            if (response != null)
                _explorer.ShowInlineResponse(response);
            Pump(800);
            Log("inline", kind + (response == null ? " cancelled" : " \"" + response.Subject + "\" in the reading pane") + "; " + RibbonState(Outlook.ActiveWindow()));
        }

        static void Compose(string to, string subject, string body, List<string> files)
        {
            var item = (OutlookMailItem)Outlook.CreateItem(OlItemType.olMailItem);
            item.Display();
            foreach (var address in to.Split(',', ';'))
                item.Recipients.Add(address.Trim());
            item.Subject = subject;
            item.Body = body;
            foreach (var file in files)
                item.Attachments.Add(Path.GetFullPath(file));
            Pump(800);
            var inspector = (OutlookInspector)item.GetInspector;
            Log("compose", "inspector " + Outlook.Inspectors.Count + " \"" + subject + "\" to " + to + ", " + item.Attachments.Count + " attachment(s), class " + item.MessageClass + "; add-in sinks: inspector " + inspector.Sinks + ", item " + item.Sinks);
            Log("compose", RibbonState(inspector));
        }

        /// <summary>
        /// Sets a message option as Outlook's Options dialog does, e.g. ReadReceiptRequested True
        /// or ExpiryTime 2030-01-31.
        /// </summary>
        static void SetOption(string name, string value)
        {
            var window = Outlook.ActiveWindow();
            var property = typeof(OutlookMailItem).GetProperty(name);
            property.SetValue(window.CurrentItem, Convert.ChangeType(value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            Pump(800);
            Log("option", name + " " + value + "; " + RibbonState(window));
        }

        /// <summary>
        /// The Send button: Outlook raises ItemSend; a message the add-in lets go leaves through
        /// the Outbox for Sent Items and its inspector (or inline response) closes.
        /// </summary>
        static void Send()
        {
            var inspector = Outlook.ActiveWindow() as OutlookInspector;
            var item = (OutlookMailItem)(inspector != null ? inspector.CurrentItem : _explorer.ActiveInlineResponse);
            if (item == null)
            {
                Log("send", "no message is open");
                return;
            }
            if (!Outlook.RaiseItemSend(item))
            {
                // The add-in may send it itself; its wait form is up until it is done.
                var until = DateTime.UtcNow.AddMinutes(2);
                do
                    Pump(800);
                while (System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "PleaseWaitForm") && DateTime.UtcNow < until);
                bool closed = inspector != null && !Outlook.InspectorList.Items.Contains(inspector);
                Log("send", "\"" + item.Subject + "\" kept back by the add-in" + (closed ? ", its inspector closed" : "") + "; " + Windows() + Folders());
                return;
            }
            item.MoveTo(Store.Folder(OlDefaultFolders.olFolderOutbox));
            item.Close(OlInspectorClose.olDiscard);
            if (inspector == null)
                _explorer.CloseInlineResponse();
            item.Sent = true;
            item.SentOn = DateTime.Now;
            item.SenderEmailAddress = item.SenderName = Outlook.Session.Accounts[1].SmtpAddress;
            item.MoveTo(Store.Folder(OlDefaultFolders.olFolderSentMail));
            Pump(800);
            Log("send", "\"" + item.Subject + "\" sent to " + string.Join(", ", ((OutlookRecipients)item.Recipients).Items.Select(r => r.Address)) + " with " + item.Attachments.Count + " attachment(s) " + string.Join(", ", ((OutlookAttachments)item.Attachments).Items.Select(a => a.FileName)) + "; " + Folders());
        }

        /// <summary>
        /// A message arrives in the Inbox with transport headers From, To, Subject and the given
        /// ones; the store notifies new mail.
        /// </summary>
        static void Deliver(string from, string subject, List<string> headers)
        {
            var inbox = Store.Folder(OlDefaultFolders.olFolderInbox);
            var to = Outlook.Session.Accounts[1].SmtpAddress;
            var item = new OutlookMailItem(Outlook, null) { Subject = subject, Sent = true, SentOn = DateTime.Now, SenderName = from, SenderEmailAddress = from };
            item.Recipients.Add(to);
            item.MoveTo(inbox);
            var text = "From: " + from + "\r\nTo: " + to + "\r\nSubject: " + subject + "\r\n" +
                string.Concat(headers.Select(h => h.Substring(0, h.IndexOf(':')).Trim() + ": " + h.Substring(h.IndexOf(':') + 1).Trim() + "\r\n"));
            Mapi.SetProperty((MapiObject)item.MAPIOBJECT, Mapi.PR_TRANSPORT_MESSAGE_HEADERS_W, text);
            int notified = Mapi.NotifyNewMail((MapiObject)Store.MAPIOBJECT, item.EntryID, inbox.EntryID);
            Pump(800);
            Log("deliver", "Inbox " + inbox.Contents.Count + " \"" + subject + "\" from " + from + " (" + notified + " store sink(s) notified): class " + item.MessageClass);
        }

        static OutlookMailItem InboxItem(int n)
        {
            return (OutlookMailItem)Store.Folder(OlDefaultFolders.olFolderInbox).Contents[n - 1];
        }

        /// <summary>
        /// Selects a message in the explorer, which shows it in the reading pane.
        /// </summary>
        static void Select(int n)
        {
            var item = InboxItem(n);
            _readingPaneRegion?.RaiseClose();
            _explorer.Select(item);
            _readingPaneRegion = ShowFormRegion(item, null);
            Pump(800);
            Log("select", "Inbox " + n + " \"" + item.Subject + "\": class " + item.MessageClass + "; reading pane: " + (_readingPaneRegion != null ? "form region " + RegionName : "the message") + "; add-in sinks: item " + item.Sinks);
            Log("select", RibbonState(_explorer));
            LogShown("select");
        }

        /// <summary>
        /// What the window in front shows of its message: the add-in's form region when its page
        /// is the current one, else the message itself.
        /// </summary>
        static void LogShown(string action)
        {
            var inspector = Outlook.ActiveWindow() as OutlookInspector;
            var item = (OutlookMailItem)(inspector != null ? inspector.CurrentItem : _explorer.SelectionList.Items.FirstOrDefault());
            if (FrontRegion() != null)
                Log(action, "form region shows: " + FrontRegion().Shown());
            else if (item != null)
                Log(action, (inspector != null ? "page " + inspector.CurrentFormPage : "reading pane") + " shows: " + item.Body);
        }

        static OutlookFormRegion FrontRegion()
        {
            var inspector = Outlook.ActiveWindow() as OutlookInspector;
            return inspector == null ? _readingPaneRegion : inspector.CurrentFormPage == RegionName ? inspector.Region : null;
        }

        static void Open(int n)
        {
            var item = InboxItem(n);
            item.Display();
            Pump(800);
            var inspector = (OutlookInspector)item.GetInspector;
            Log("open", "inspector " + Outlook.Inspectors.Count + " \"" + item.Subject + "\": class " + item.MessageClass + "; page " + inspector.CurrentFormPage + (inspector.Region != null ? " (form region shown)" : "") + "; add-in sinks: inspector " + inspector.Sinks + ", item " + item.Sinks);
            Log("open", RibbonState(inspector));
            LogShown("open");
        }

        /// <summary>
        /// Shows the add-in's form region for an item in an inspector, or in the reading pane
        /// when there is none, if the add-in has storage for it.
        /// </summary>
        public static OutlookFormRegion ShowFormRegion(OutlookMailItem item, OutlookInspector inspector)
        {
            var mode = inspector == null ? OlFormRegionMode.olFormRegionPreview : item.Sent ? OlFormRegionMode.olFormRegionRead : OlFormRegionMode.olFormRegionCompose;
            var startup = (FormRegionStartup)_addin;
            if (startup.GetFormRegionStorage(RegionName, item, 1033, mode, OlFormRegionSize.olFormRegionTypeSeparate) == null)
                return null;
            var region = new OutlookFormRegion(item, mode, inspector?.Caption ?? "Reading Pane - " + _explorer.Caption);
            startup.BeforeFormRegionShow(region);
            region.Show();
            return region;
        }

        /// <summary>
        /// Outlook's exit: windows close, Quit, then the add-in is shut down and disconnected.
        /// </summary>
        static void Quit()
        {
            foreach (OutlookInspector inspector in Outlook.InspectorList.Items.ToList())
                ((OutlookMailItem)inspector.CurrentItem).Close(OlInspectorClose.olDiscard);
            _readingPaneRegion?.RaiseClose();
            Outlook.RaiseQuit();
            _explorer.RaiseClose();
            Outlook.ExplorerList.Items.Remove(_explorer);
            Array custom = new object[0];
            ((IDTExtensibility2)_addin).OnBeginShutdown(ref custom);
            ((IDTExtensibility2)_addin).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Pump(300);
            Log("quit", ProgId + " disconnected; add-in sinks left: " + Outlook.Sinks + ", explorer " + _explorer.Sinks + "; " + Folders() + "; store maximum message size: " + (Mapi.GetProperty((MapiObject)Store.MAPIOBJECT, Mapi.PR_MAX_SUBMIT_MESSAGE_SIZE) ?? "not set"));
        }

        /// <summary>
        /// The add-in's windows left open, with what their labels say.
        /// </summary>
        static string Windows()
        {
            return string.Concat(System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f != MainWindow && !(f.Tag is OutlookFormRegion) && f.Visible).Select(f => "window " + f.GetType().Name + " \"" + f.Text + "\": "
                + string.Join(" | ", Descendants(f).OfType<Label>().Where(l => l.Visible && l.Text.Length > 0).Select(l => l.Text.Replace("\n", " "))) + "; "));
        }

        static string Folders()
        {
            return string.Join("; ", Store.Folders.Select(f => f.Describe()));
        }

        /// <summary>
        /// Lets Outlook's window messages and timers run, as between the user's actions.
        /// </summary>
        static void Pump(int milliseconds)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < until)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Answers the front-most dialog or add-in window the first queued answer fits; prints and
        /// cancels the other modal dialogs, so the actions run unattended. While an answer waits or
        /// a dialog was just answered, a dialog is given 5 seconds to close itself first (progress,
        /// sign-in).
        /// </summary>
        static void CloseDialogs()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += delegate
            {
                var shown = System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible && f != MainWindow && !(f.Tag is OutlookFormRegion)).Reverse().ToList();
                var forms = shown.Where(f => f.Modal).ToList();
                var fit = shown.FirstOrDefault(f => Answers.Any(a => AnswerButton(f, a) != null));
                if (fit != null)
                {
                    var answer = Answers.First(a => AnswerButton(fit, a) != null);
                    Answers.Remove(answer);
                    _answered = DateTime.UtcNow;
                    Log("dialog", fit.GetType().Name + " \"" + fit.Text + "\" (answered: " + string.Join(" ", answer) + ")");
                    fit.BeginInvoke(new Action(() => Answer(fit, answer)));
                    return;
                }
                foreach (var form in forms)
                {
                    if (!Dialogs.ContainsKey(form))
                        Dialogs[form] = DateTime.UtcNow;
                    if ((Answers.Count > 0 || DateTime.UtcNow < _answered.AddSeconds(5)) && DateTime.UtcNow < Dialogs[form].AddSeconds(5))
                        continue;
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                    Log("dialog", form.GetType().Name + " \"" + form.Text + "\"" + (text != null ? ": " + text : "") + " (cancelled)");
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// The button or link of the dialog with the answer's text (the last word), if the dialog
        /// also holds the controls the answer names.
        /// </summary>
        static Control AnswerButton(Form form, List<string> answer)
        {
            if (answer.Take(answer.Count - 1).Any(a => form.Controls.Find(a.Substring(0, a.IndexOf('=')), true).Length == 0))
                return null;
            return Descendants(form).FirstOrDefault(c => (c is ButtonBase || c is LinkLabel) && c.Text.Replace("&", "") == answer.Last());
        }

        /// <summary>
        /// Sets each named control: a check box or radio button is checked by True; a value "?" is
        /// asked on the console (e.g. a code the server printed).
        /// </summary>
        static void Answer(Form form, List<string> answer)
        {
            foreach (var a in answer.Take(answer.Count - 1))
            {
                var control = form.Controls.Find(a.Substring(0, a.IndexOf('=')), true)[0];
                var value = a.Substring(a.IndexOf('=') + 1);
                if (value == "?")
                {
                    Console.Write(control.Name + "? ");
                    value = Console.ReadLine();
                }
                if (control is CheckBox || control is RadioButton)
                    ((dynamic)control).Checked = bool.Parse(value);
                else
                    control.Text = value;
            }
            var button = AnswerButton(form, answer);
            var link = button as LinkLabel;
            if (link != null)
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            else
                ((IButtonControl)button).PerformClick();
        }

        static IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        /// <summary>
        /// A modal dialog disables Outlook's window before it shows: a file dialog among the
        /// windows is then answered with the chosen files as it shows, and hidden, so the dialog
        /// watch does not cancel it.
        /// </summary>
        static void AnswerFileDialog(object sender, EventArgs e)
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            var windows = (System.Collections.Hashtable)typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd").GetField("windows", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var form = MainWindow.Enabled || _chosenFiles == null ? null : windows.Keys.Cast<IntPtr>().Select(Control.FromHandle).OfType<Form>()
                .FirstOrDefault(f => !f.Visible && f.GetType().GetField("owner", Private)?.GetValue(f) is FileDialog);
            if (form == null)
                return;
            var files = _chosenFiles;
            _chosenFiles = null;
            EventHandler answer = null;
            answer = delegate
            {
                form.VisibleChanged -= answer;
                var dialog = (FileDialog)form.GetType().GetField("owner", Private).GetValue(form);
                Log("dialog", dialog.GetType().Name + " \"" + dialog.Title + "\": " + string.Join(", ", files) + " chosen");
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(dialog)).Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                typeof(FileDialog).GetMethod("OnClickOpenSaveButton", Private).Invoke(dialog, new object[] { null, EventArgs.Empty });
                form.Visible = false;
            };
            form.VisibleChanged += answer;
        }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        static void Log(string action, string text)
        {
            Console.WriteLine(action + ": " + text);
        }

        class RibbonUI : IRibbonUI
        {
            public void Invalidate()
            {
                _invalidations++;
            }

            public void InvalidateControl(string ControlID)
            {
                _invalidations++;
            }
        }

        class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id, object context)
            {
                Id = id;
                Context = context;
            }

            public string Id { get; }
            public dynamic Context { get; }
            public string Tag => "";
        }
    }
}
