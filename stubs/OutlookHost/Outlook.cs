// Stand-in for Outlook's object model: a plain in-memory Outlook (application, session, one
// POP3 account with its store and folders, mail items with recipients and attachments, the
// explorer and inspectors, form regions) raising the events the add-in subscribes to. Members
// are public, as the add-in reaches some of them late-bound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Office = Microsoft.Office.Core;
using Win32 = PritaTo.Client.Common.Win32;

namespace PritaTo.Stubs.OutlookHost
{
    static class Ids
    {
        public static string New()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public static int Count(Delegate handlers)
        {
            return handlers == null ? 0 : handlers.GetInvocationList().Length;
        }
    }

    public class OutlookApplication : Application
    {
        readonly OutlookNameSpace _session;
        readonly OutlookExplorers _explorers = new OutlookExplorers();
        readonly OutlookInspectors _inspectors = new OutlookInspectors();

        public OutlookApplication(string address)
        {
            _session = new OutlookNameSpace(this, address);
        }

        public NameSpace Session => _session;
        public string Version => "16.0.0.0";
        public Office.COMAddIns COMAddIns { get; } = new OutlookCOMAddIns();
        public Explorers Explorers => _explorers;
        public Inspectors Inspectors => _inspectors;
        public OutlookExplorers ExplorerList => _explorers;
        public OutlookInspectors InspectorList => _inspectors;
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        public event ApplicationEvents_11_QuitEventHandler Quit;

        /// <summary>
        /// The window in front: the last inspector shown, else the explorer.
        /// </summary>
        public dynamic ActiveWindow()
        {
            return (object)_inspectors.Items.Cast<OutlookInspector>().LastOrDefault(i => i.Shown) ?? ActiveExplorer();
        }

        public Explorer ActiveExplorer()
        {
            return _explorers.Items.FirstOrDefault();
        }

        /// <summary>
        /// Gives a mail item for every type but olPostItem. Outlook creates the kind of item asked
        /// for, such as an appointment or contact.
        /// </summary>
        public dynamic CreateItem(OlItemType ItemType)
        {
            if (ItemType == OlItemType.olPostItem)
                return new OutlookPostItem(null);
            return new OutlookMailItem(this, null);
        }

        /// <summary>
        /// Type is ignored and the one session always comes back; Outlook supports only "MAPI"
        /// here.
        /// </summary>
        public NameSpace GetNamespace(string Type)
        {
            return _session;
        }

        /// <summary>
        /// Returns true when the add-in let the item go.
        /// </summary>
        public bool RaiseItemSend(object item)
        {
            bool cancel = false;
            ItemSend?.Invoke(item, ref cancel);
            return !cancel;
        }

        public void RaiseQuit()
        {
            Quit?.Invoke();
        }

        public string Sinks => "ItemSend " + Ids.Count(ItemSend) + ", Quit " + Ids.Count(Quit) + ", NewExplorer " + _explorers.Sinks + ", NewInspector " + _inspectors.Sinks;
    }

    public class OutlookCOMAddIns : Office.COMAddIns
    {
        public readonly List<OutlookCOMAddIn> Items = new List<OutlookCOMAddIn>();

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class OutlookCOMAddIn : Office.COMAddIn
    {
        public string Description { get; set; }
        public string ProgId { get; set; }
        public bool Connect { get; set; }
    }

    public class OutlookNameSpace : NameSpace
    {
        readonly OutlookApplication _application;
        readonly List<Store> _stores = new List<Store>();
        readonly List<Account> _accounts = new List<Account>();

        public OutlookNameSpace(OutlookApplication application, string address)
        {
            _application = application;
            var store = new OutlookStore(this, address);
            _stores.Add(store);
            _accounts.Add(new OutlookAccount(this, address, store));
        }

        public OutlookStore DefaultStore => (OutlookStore)_stores[0];
        public Accounts Accounts => new OutlookList<Account>(_accounts);
        public Stores Stores => new OutlookList<Store>(_stores);
        public OlExchangeConnectionMode ExchangeConnectionMode => OlExchangeConnectionMode.olNoExchange;
        public dynamic MAPIOBJECT { get; } = new MapiObject();

        /// <summary>
        /// Searches only the default folders of the stub's stores and ignores EntryIDStore. Outlook
        /// finds any folder of any open store.
        /// </summary>
        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            var folder = _stores.Cast<OutlookStore>().SelectMany(s => s.Folders).FirstOrDefault(f => f.EntryID == EntryIDFolder);
            if (folder == null)
                throw new COMException("The folder was not found.", unchecked((int)0x8004010F));
            return folder;
        }

        public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var item = _stores.Cast<OutlookStore>().SelectMany(s => s.Folders).SelectMany(f => f.Contents).FirstOrDefault(i => i.EntryID == EntryIDItem);
            if (item == null)
                throw new COMException("The item was not found.", unchecked((int)0x8004010F));
            return item;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return DefaultStore.GetDefaultFolder(FolderType);
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new OutlookRecipient(this, RecipientName);
        }

        /// <summary>
        /// A .msg file opens as a sent message outside any folder, as the add-in's sent-item
        /// template is; the add-in fills it and moves it to a folder.
        /// </summary>
        public dynamic OpenSharedItem(string Path)
        {
            // Path is ignored and no file is read, so the item starts empty. Outlook loads the
            // contents of the .msg file.
            return new OutlookMailItem(_application, null) { Sent = true };
        }
    }

    /// <summary>
    /// Outlook's 1-based collections of accounts and stores.
    /// </summary>
    public class OutlookList<T> : Accounts, Stores
    {
        readonly List<T> _items;

        public OutlookList(List<T> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        Account _Accounts.this[object Index] => (Account)_items[Convert.ToInt32(Index) - 1];
        Store _Stores.this[object Index] => (Store)_items[Convert.ToInt32(Index) - 1];
    }

    public class OutlookStore : Store
    {
        readonly Dictionary<OlDefaultFolders, OutlookFolder> _defaultFolders = new Dictionary<OlDefaultFolders, OutlookFolder>();

        public OutlookStore(OutlookNameSpace session, string address)
        {
            DisplayName = address;
            // Only these four default folders exist, so GetDefaultFolder and Folder with any other
            // type, such as olFolderCalendar, throw KeyNotFoundException. Outlook's stores also
            // have calendar, contacts and other default folders.
            foreach (var folder in new[] { OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail, OlDefaultFolders.olFolderDrafts })
                _defaultFolders[folder] = new OutlookFolder(this, folder == OlDefaultFolders.olFolderInbox ? "Inbox" : folder == OlDefaultFolders.olFolderOutbox ? "Outbox" : folder == OlDefaultFolders.olFolderSentMail ? "Sent Items" : "Drafts");
            PropertyAccessor = new OutlookPropertyAccessor((MapiObject)MAPIOBJECT);
            ((MapiObject)MAPIOBJECT).BinaryProperties[0x0FFB] = Guid.NewGuid().ToByteArray();
        }

        public IEnumerable<OutlookFolder> Folders => _defaultFolders.Values;
        public string DisplayName { get; }
        public string StoreID { get; } = Ids.New();
        public OlExchangeStoreType ExchangeStoreType => OlExchangeStoreType.olNotExchange;
        public bool IsCachedExchange => false;
        public bool IsDataFileStore => true;
        public bool IsOpen => true;
        public PropertyAccessor PropertyAccessor { get; }
        public dynamic MAPIOBJECT { get; } = new MapiObject();

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return _defaultFolders[FolderType];
        }

        public OutlookFolder Folder(OlDefaultFolders type)
        {
            return _defaultFolders[type];
        }
    }

    public class OutlookFolder : MAPIFolder, Items
    {
        readonly OutlookStore _store;
        public readonly List<dynamic> Contents = new List<dynamic>();

        public OutlookFolder(OutlookStore store, string name)
        {
            _store = store;
            Name = name;
        }

        public string Name { get; }
        public string EntryID { get; } = Ids.New();
        public string StoreID => _store.StoreID;
        public Items Items => this;
        public dynamic MAPIOBJECT { get; } = new MapiObject();

        /// <summary>
        /// Any type but olPostItem gives a mail item, which is put in the folder and given an
        /// EntryID at once. Outlook's Items.Add returns an unsaved item that appears in the folder
        /// only after Save.
        /// </summary>
        public dynamic Add(object Type = null)
        {
            if (Type is OlItemType && (OlItemType)Type == OlItemType.olPostItem)
                return new OutlookPostItem(this);
            var item = new OutlookMailItem(null, null);
            item.MoveTo(this);
            return item;
        }

        public void Put(dynamic item)
        {
            if (!Contents.Contains(item))
                Contents.Add(item);
        }

        public string Describe()
        {
            return Name + ": " + Contents.Count + (Contents.Count == 0 ? "" : " (" + string.Join(", ", Contents.Select(i => "\"" + i.Subject + "\" " + i.MessageClass + PickupID(i))) + ")");
        }

        /// <summary>
        /// The pickup ID the add-in keeps on its sent copy of a protected message.
        /// </summary>
        static string PickupID(dynamic item)
        {
            var id = Mapi.GetProperty((MapiObject)item.MAPIOBJECT, "http://schemas.microsoft.com/mapi/string/{F697D419-984E-4271-8D03-FDC13D1CDE4A}/SentPickupID");
            return id == null ? "" : " pickup ID " + id;
        }
    }

    public class OutlookAccount : Account
    {
        public OutlookAccount(OutlookNameSpace session, string address, OutlookStore store)
        {
            Session = session;
            SmtpAddress = address;
            DeliveryStore = store;
            CurrentUser = new OutlookRecipient(session, address);
        }

        public OlAccountType AccountType => OlAccountType.olPop3;
        public string DisplayName => SmtpAddress;
        public string SmtpAddress { get; }
        public Recipient CurrentUser { get; }
        public Store DeliveryStore { get; }
        public NameSpace Session { get; }
    }

    public class OutlookRecipient : Recipient
    {
        public OutlookRecipient(NameSpace session, string name)
        {
            Name = name;
            AddressEntry = new OutlookAddressEntry(session, name);
            PropertyAccessor = new OutlookPropertyAccessor(new MapiObject());
        }

        public string Name { get; }
        public string Address => AddressEntry.Address;
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        public bool Resolved { get; private set; }
        public AddressEntry AddressEntry { get; }
        public PropertyAccessor PropertyAccessor { get; }

        /// <summary>
        /// Any e-mail address resolves; names without one are left for the user.
        /// </summary>
        public bool Resolve()
        {
            Resolved = Address.Contains("@");
            return Resolved;
        }
    }

    public class OutlookAddressEntry : AddressEntry
    {
        public OutlookAddressEntry(NameSpace session, string address)
        {
            Session = session;
            Name = address;
            Address = address;
            PropertyAccessor = new OutlookPropertyAccessor((MapiObject)MAPIOBJECT);
            ((MapiObject)MAPIOBJECT).BinaryProperties[0x0FFF] = System.Text.Encoding.Unicode.GetBytes(ID);
        }

        public string Name { get; }
        public string Address { get; }
        public string Type => "SMTP";
        public string ID { get; } = Ids.New();
        public OlDisplayType DisplayType => OlDisplayType.olUser;
        public AddressEntries Members => null;
        public NameSpace Session { get; }
        public PropertyAccessor PropertyAccessor { get; }
        public dynamic MAPIOBJECT { get; } = new MapiObject();

        public ExchangeUser GetExchangeUser()
        {
            return null;
        }
    }

    public class OutlookRecipients : Recipients
    {
        readonly NameSpace _session;
        public readonly List<Recipient> Items = new List<Recipient>();

        public OutlookRecipients(NameSpace session)
        {
            _session = session;
        }

        public int Count => Items.Count;
        public Recipient this[object Index] => Items[Convert.ToInt32(Index) - 1];

        public Recipient Add(string Name)
        {
            var recipient = new OutlookRecipient(_session, Name);
            Items.Add(recipient);
            return recipient;
        }

        public void Remove(int Index)
        {
            Items.RemoveAt(Index - 1);
        }

        public bool ResolveAll()
        {
            return Items.All(r => r.Resolve());
        }
    }

    public class OutlookAttachment : Attachment
    {
        public OutlookAttachment(string path, string displayName)
        {
            FileName = Path.GetFileName(path);
            DisplayName = displayName ?? FileName;
            Data = File.ReadAllBytes(path);
            PropertyAccessor = new OutlookPropertyAccessor((MapiObject)MAPIOBJECT);
            Mapi.SetProperty((MapiObject)MAPIOBJECT, Mapi.PR_ATTACH_DATA_BIN, Data);
        }

        public byte[] Data { get; }
        public string FileName { get; }
        public string DisplayName { get; }
        public string PathName => "";
        public int Size => Data.Length;
        public PropertyAccessor PropertyAccessor { get; }
        public dynamic MAPIOBJECT { get; } = new MapiObject();

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Data);
        }
    }

    public class OutlookAttachments : Attachments
    {
        public readonly List<Attachment> Items = new List<Attachment>();

        public int Count => Items.Count;
        public Attachment this[object Index] => Items[Convert.ToInt32(Index) - 1];

        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // Source must be a file path, and Type and Position are ignored; Outlook also attaches
            // items and honours those arguments. The file is read in full here, so later changes
            // to it are not seen.
            var attachment = new OutlookAttachment((string)Source, DisplayName as string);
            Items.Add(attachment);
            return attachment;
        }

        public void Remove(int Index)
        {
            Items.RemoveAt(Index - 1);
        }
    }

    /// <summary>
    /// Properties by schema name, kept in the MAPI store the add-in reads.
    /// </summary>
    public class OutlookPropertyAccessor : PropertyAccessor
    {
        readonly MapiObject _object;

        public OutlookPropertyAccessor(MapiObject mapiObject)
        {
            _object = mapiObject;
        }

        /// <summary>
        /// Application, Session and Parent give null here, unlike Outlook, which returns the owning
        /// objects.
        /// </summary>
        public Application Application => null;
        public OlObjectClass Class => OlObjectClass.olPropertyAccessor;
        public NameSpace Session => null;
        public dynamic Parent => null;

        public dynamic GetProperty(string SchemaName)
        {
            return Mapi.GetProperty(_object, SchemaName);
        }

        public void SetProperty(string SchemaName, object Value)
        {
            Mapi.SetProperty(_object, SchemaName, Value);
        }

        public dynamic GetProperties(object SchemaNames)
        {
            return ((string[])SchemaNames).Select(GetProperty).ToArray();
        }

        public dynamic SetProperties(object SchemaNames, object Values)
        {
            var names = (string[])SchemaNames;
            var values = (object[])Values;
            for (int i = 0; i < names.Length; i++)
                SetProperty(names[i], values[i]);
            return new object[names.Length];
        }

        public dynamic DeleteProperties(ref object SchemaNames)
        {
            foreach (var name in (string[])SchemaNames)
                DeleteProperty(name);
            return new object[((string[])SchemaNames).Length];
        }

        public void DeleteProperty(string SchemaName)
        {
            Mapi.DeleteProperty(_object, SchemaName);
        }

        public DateTime LocalTimeToUTC(DateTime Value) => Value.ToUniversalTime();
        public DateTime UTCToLocalTime(DateTime Value) => Value.ToLocalTime();
        public dynamic StringToBinary(string Value) => Enumerable.Range(0, Value.Length / 2).Select(i => Convert.ToByte(Value.Substring(i * 2, 2), 16)).ToArray();
        public string BinaryToString(object Value) => BitConverter.ToString((byte[])Value).Replace("-", "");
    }

    public class OutlookMailItem : MailItem
    {
        static readonly DateTime None = new DateTime(4501, 1, 1);
        readonly OutlookApplication _application;
        OutlookFolder _folder;
        OutlookInspector _inspector;
        string _subject = "", _body = "", _html;
        DateTime _expiryTime = None;
        bool _readReceiptRequested;
        ItemEvents_10_ReplyEventHandler _reply;
        ItemEvents_10_ReplyAllEventHandler _replyAll;
        ItemEvents_10_ForwardEventHandler _forward;
        ItemEvents_10_CloseEventHandler _close;
        ItemEvents_10_PropertyChangeEventHandler _propertyChange;

        public OutlookMailItem(OutlookApplication application, OutlookFolder folder, MapiObject mapiObject = null)
        {
            MAPIOBJECT = mapiObject ?? new MapiObject();
            _application = application ?? Program.Outlook;
            var session = (OutlookNameSpace)_application.Session;
            _folder = folder;
            Recipients = new OutlookRecipients(session);
            PropertyAccessor = new OutlookPropertyAccessor((MapiObject)MAPIOBJECT);
            SendUsingAccount = session.Accounts[1];
        }

        public string Subject { get => _subject; set { _subject = value; OnChanged("Subject"); } }
        /// <summary>
        /// The plain body is derived from the HTML by dropping head and style elements, then every
        /// tag, then decoding entities. For example,
        /// "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&amp;amp;c&lt;/p&gt;" gives "ab&amp;c" with no line
        /// breaks, unlike Outlook's conversion. Setting Body discards the HTML.
        /// </summary>
        public string Body { get => _html == null ? _body : System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(_html, "<(head|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", "")); set { _body = value; _html = null; OnChanged("Body"); } }
        public string HTMLBody { get => _html ?? "<html><body>" + System.Net.WebUtility.HtmlEncode(_body) + "</body></html>"; set { _html = value; OnChanged("HTMLBody"); } }
        /// <summary>
        /// BodyFormat is only stored; changing it does not convert Body or HTMLBody as Outlook
        /// does.
        /// </summary>
        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;
        public string MessageClass { get; set; } = "IPM.Note";
        public string EntryID { get; private set; } = "";
        public bool Sent { get; set; }
        // The sender and the time sent are MAPI properties, which the add-in also writes directly.
        public DateTime SentOn { get => (DateTime?)Mapi.GetProperty((MapiObject)MAPIOBJECT, Mapi.PR_CLIENT_SUBMIT_TIME) ?? None; set => Mapi.SetProperty((MapiObject)MAPIOBJECT, Mapi.PR_CLIENT_SUBMIT_TIME, value); }
        public string SenderName { get => (string)Mapi.GetProperty((MapiObject)MAPIOBJECT, Mapi.PR_SENDER_NAME_W) ?? ""; set => Mapi.SetProperty((MapiObject)MAPIOBJECT, Mapi.PR_SENDER_NAME_W, value); }
        public string SenderEmailAddress { get => (string)Mapi.GetProperty((MapiObject)MAPIOBJECT, Mapi.PR_SENDER_EMAIL_ADDRESS_W) ?? ""; set => Mapi.SetProperty((MapiObject)MAPIOBJECT, Mapi.PR_SENDER_EMAIL_ADDRESS_W, value); }
        /// <summary>
        /// The voting members, DeferredDeliveryTime and OriginatorDeliveryReportRequested are fixed
        /// and read-only here, whereas Outlook lets them be set.
        /// </summary>
        public string VotingResponse => "";
        public string VotingOptions => "";
        public DateTime DeferredDeliveryTime => None;
        public DateTime ExpiryTime { get => _expiryTime; set { _expiryTime = value; OnChanged("ExpiryTime"); } }
        public bool ReadReceiptRequested { get => _readReceiptRequested; set { _readReceiptRequested = value; OnChanged("ReadReceiptRequested"); } }
        public bool OriginatorDeliveryReportRequested => false;
        public string SentOnBehalfOfName => "";
        public Account SendUsingAccount { get; set; }
        public AddressEntry Sender { get; set; }
        public MAPIFolder SaveSentMessageFolder => Store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
        public Recipients Recipients { get; }
        public Attachments Attachments { get; } = new OutlookAttachments();
        public PropertyAccessor PropertyAccessor { get; }
        public dynamic Parent => _folder ?? Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
        public dynamic MAPIOBJECT { get; }
        public OutlookFolder Folder => _folder;
        public string Sinks => (Ids.Count(_propertyChange) + Ids.Count(_close) + Ids.Count(_reply) + Ids.Count(_replyAll) + Ids.Count(_forward)).ToString();
        Store Store => ((OutlookNameSpace)_application.Session).DefaultStore;

        /// <summary>
        /// The item's inspector, created (and announced as a new inspector) on first use.
        /// </summary>
        public Inspector GetInspector
        {
            get
            {
                if (_inspector == null)
                {
                    _inspector = new OutlookInspector(this);
                    _application.InspectorList.Open(_inspector);
                }
                return _inspector;
            }
        }

        /// <summary>
        /// Modal is ignored. The form region is built only the first time the inspector is shown;
        /// later calls just raise the inspector's Activate event.
        /// </summary>
        public void Display(object Modal = null)
        {
            var explorer = (OutlookExplorer)_application.ActiveExplorer();
            if (explorer?.ActiveInlineResponse == this)
                explorer.CloseInlineResponse();
            var inspector = (OutlookInspector)GetInspector;
            if (!inspector.Shown)
            {
                inspector.Shown = true;
                inspector.Region = Program.ShowFormRegion(this, inspector);
            }
            inspector.Activate();
        }

        /// <summary>
        /// Only olSave saves: olPromptForSave asks nothing and discards like olDiscard, unlike
        /// Outlook. A handler that cancels Close stops it before any save or teardown, and the
        /// region's Close is raised before the inspector's.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            bool cancel = false;
            _close?.Invoke(ref cancel);
            if (cancel)
                return;
            if (SaveMode == OlInspectorClose.olSave)
                Save();
            if (_inspector != null)
            {
                _inspector.Region?.RaiseClose();
                _inspector.RaiseClose();
                _application.InspectorList.Items.Remove(_inspector);
                _inspector = null;
            }
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(EntryID))
                EntryID = Ids.New();
            if (_folder == null)
                MoveTo((OutlookFolder)Store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
        }

        public dynamic Move(MAPIFolder DestFldr)
        {
            MoveTo((OutlookFolder)DestFldr);
            return this;
        }

        public void MoveTo(OutlookFolder folder)
        {
            _folder?.Contents.Remove(this);
            _folder = folder;
            if (string.IsNullOrEmpty(EntryID))
                EntryID = Ids.New();
            folder.Put(this);
        }

        public MailItem Reply() => Respond("RE: ", false);
        public MailItem ReplyAll() => Respond("RE: ", true);
        public MailItem Forward() => Respond("FW: ", false);

        /// <summary>
        /// A new message answering this one, quoting it under a header made from its MAPI sender
        /// properties as Outlook does; the add-in may cancel it in the item's event.
        /// </summary>
        MailItem Respond(string prefix, bool all)
        {
            var from = (string)Mapi.GetProperty((MapiObject)MAPIOBJECT, Mapi.PR_SENDER_NAME_W) ?? SenderName;
            var sent = (DateTime?)Mapi.GetProperty((MapiObject)MAPIOBJECT, Mapi.PR_CLIENT_SUBMIT_TIME) ?? SentOn;
            var header = string.Join("<br>", new[] { "From: " + from, "Sent: " + sent, "To: " + string.Join("; ", ((OutlookRecipients)Recipients).Items.Select(r => r.Address)), "Subject: " + Subject }.Select(System.Net.WebUtility.HtmlEncode));
            var original = Regex.Match(HTMLBody, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            // The prefix is added even when the subject already carries one, so replying to "RE:
            // x" gives "RE: RE: x". Outlook does not repeat the prefix.
            var response = new OutlookMailItem(_application, null) { _subject = prefix + Subject, _html = "<html><body><br><hr><p>" + header + "</p>" + (original.Success ? original.Groups[1].Value : HTMLBody) + "</body></html>" };
            if (prefix == "RE: ")
            {
                response.Recipients.Add(SenderEmailAddress);
                if (all)
                    foreach (Recipient r in ((OutlookRecipients)Recipients).Items)
                        response.Recipients.Add(r.Address);
            }
            bool cancel = false;
            if (prefix == "FW: ")
                _forward?.Invoke(response, ref cancel);
            else if (all)
                _replyAll?.Invoke(response, ref cancel);
            else
                _reply?.Invoke(response, ref cancel);
            return cancel ? null : response;
        }

        void OnChanged(string name)
        {
            _propertyChange?.Invoke(name);
        }

        event ItemEvents_10_ReplyEventHandler ItemEvents_10_Event.Reply { add { _reply += value; } remove { _reply -= value; } }
        event ItemEvents_10_ReplyAllEventHandler ItemEvents_10_Event.ReplyAll { add { _replyAll += value; } remove { _replyAll -= value; } }
        event ItemEvents_10_ForwardEventHandler ItemEvents_10_Event.Forward { add { _forward += value; } remove { _forward -= value; } }
        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close { add { _close += value; } remove { _close -= value; } }
        event ItemEvents_10_PropertyChangeEventHandler ItemEvents_10_Event.PropertyChange { add { _propertyChange += value; } remove { _propertyChange -= value; } }
    }

    public class OutlookPostItem : _PostItem
    {
        readonly OutlookFolder _folder;

        public OutlookPostItem(OutlookFolder folder)
        {
            _folder = folder;
        }

        public string MessageClass { get; set; } = "IPM.Post";
        public string EntryID { get; private set; } = "";
        public string Subject => "";
        public dynamic MAPIOBJECT { get; } = new MapiObject();

        /// <summary>
        /// Saved as a note (IPM.Note), the item is a mail item from then on, with its properties.
        /// </summary>
        public void Save()
        {
            if (!string.IsNullOrEmpty(EntryID))
                return;
            if (MessageClass == "IPM.Note" && _folder != null)
            {
                var mail = new OutlookMailItem(null, null, (MapiObject)MAPIOBJECT);
                mail.MoveTo(_folder);
                EntryID = mail.EntryID;
                return;
            }
            EntryID = Ids.New();
            _folder?.Put(this);
        }
    }

    public class OutlookSelection : Selection
    {
        public readonly List<object> Items = new List<object>();

        public int Count => Items.Count;
        public dynamic this[object Index] => Items[Convert.ToInt32(Index) - 1];
    }

    public class OutlookExplorer : Explorer
    {
        public OutlookExplorer(OutlookFolder folder)
        {
            CurrentFolder = folder;
        }

        public string Caption => CurrentFolder.Name + " - Outlook";
        public Selection Selection => SelectionList;
        public OutlookSelection SelectionList { get; } = new OutlookSelection();
        public MAPIFolder CurrentFolder { get; }
        public Office.CommandBars CommandBars => null;
        public dynamic ActiveInlineResponse { get; private set; }
        public event ExplorerEvents_10_ActivateEventHandler Activate;
        public event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        public event ExplorerEvents_10_CloseEventHandler Close;
        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;

        public int Sinks => Ids.Count(Activate) + Ids.Count(Deactivate) + Ids.Count(SelectionChange) + Ids.Count(ViewSwitch) + Ids.Count(Close) + Ids.Count(InlineResponse) + Ids.Count(InlineResponseClose);

        public void RaiseActivate() => Activate?.Invoke();
        public void RaiseClose() => Close?.Invoke();

        /// <summary>
        /// A response written in the reading pane (Outlook 2013 and later) opens, or closes when it
        /// is sent or popped out into an inspector.
        /// </summary>
        public void ShowInlineResponse(object item)
        {
            ActiveInlineResponse = item;
            InlineResponse?.Invoke(item);
        }

        public void CloseInlineResponse()
        {
            ActiveInlineResponse = null;
            InlineResponseClose?.Invoke();
        }

        public void Select(object item)
        {
            SelectionList.Items.Clear();
            if (item != null)
                SelectionList.Items.Add(item);
            SelectionChange?.Invoke();
        }
    }

    public class OutlookInspector : Inspector
    {
        InspectorEvents_10_ActivateEventHandler _activate;

        public OutlookInspector(OutlookMailItem item)
        {
            CurrentItem = item;
        }

        public string Caption => CurrentItem.Subject + " - Message";
        public dynamic CurrentItem { get; }
        /// <summary>
        /// WordEditor gives null and IsWordMail gives false, whereas Outlook's mail inspectors use
        /// Word and return its document and true.
        /// </summary>
        public dynamic WordEditor => null;
        public Office.CommandBars CommandBars => null;
        public string CurrentFormPage { get; private set; } = "Message";
        public bool Shown { get; set; }
        public OutlookFormRegion Region { get; set; }
        public event InspectorEvents_10_DeactivateEventHandler Deactivate;
        public event InspectorEvents_10_CloseEventHandler Close;
        public int Sinks => Ids.Count(_activate) + Ids.Count(Deactivate) + Ids.Count(Close);

        public void Activate()
        {
            _activate?.Invoke();
        }

        public bool IsWordMail()
        {
            return false;
        }

        public void SetCurrentFormPage(string PageName)
        {
            CurrentFormPage = PageName;
        }

        public void RaiseClose() => Close?.Invoke();

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate { add { _activate += value; } remove { _activate -= value; } }
    }

    public class OutlookExplorers : Explorers
    {
        public readonly List<Explorer> Items = new List<Explorer>();

        public int Count => Items.Count;
        public Explorer this[object Index] => Items[Convert.ToInt32(Index) - 1];
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;
        public int Sinks => Ids.Count(NewExplorer);

        public void Open(Explorer explorer)
        {
            Items.Add(explorer);
            NewExplorer?.Invoke(explorer);
        }
    }

    public class OutlookInspectors : Inspectors
    {
        public readonly List<Inspector> Items = new List<Inspector>();

        public int Count => Items.Count;
        public Inspector this[object Index] => Items[Convert.ToInt32(Index) - 1];
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;
        public int Sinks => Ids.Count(NewInspector);

        public void Open(Inspector inspector)
        {
            Items.Add(inspector);
            NewInspector?.Invoke(inspector);
        }
    }

    /// <summary>
    /// A form region: its form holds a "FormHost" control whose parent window is the body area
    /// the add-in draws in, inside the window showing the item (the reading pane or an inspector).
    /// </summary>
    public class OutlookFormRegion : FormRegion, Microsoft.Vbe.Interop.Forms.UserForm, Microsoft.Vbe.Interop.Forms.Controls
    {
        /// <summary>
        /// Outlook has no such window. It is an 800 by 600 form kept off the taskbar, holding a
        /// panel as the body area with the FormHost control inside it. Both are re-parented through
        /// Win32 so that the add-in can reach them by handle.
        /// </summary>
        readonly Form _window = new Form { ClientSize = new System.Drawing.Size(800, 600), ShowInTaskbar = false };
        readonly Control _bodyArea = new Panel();
        readonly FormControl _formHost = new FormControl();

        public OutlookFormRegion(object item, OlFormRegionMode mode, string caption)
        {
            Item = item;
            FormRegionMode = mode;
            _window.Text = caption;
            _window.Tag = this;
            Win32.SetParent(_bodyArea.Handle, _window.Handle);
            Win32.SetParent(_formHost.Handle, _bodyArea.Handle);
            SetWindowPos(_bodyArea.Handle, IntPtr.Zero, 0, 0, 800, 600, 0);
        }

        public dynamic Item { get; }
        public dynamic Form => this;
        public OlFormRegionMode FormRegionMode { get; }
        public Microsoft.Vbe.Interop.Forms.Controls Controls => this;
        public event FormRegionEvents_CloseEventHandler Close;
        public int Sinks => Ids.Count(Close);

        /// <summary>
        /// Shows the window with the control the add-in placed in the body area, as Outlook shows
        /// its reading pane or inspector.
        /// </summary>
        public void Show()
        {
            var hosted = Hosted();
            if (hosted != null)
                _window.Controls.Add(hosted);
            _window.Show();
        }

        /// <summary>
        /// What the add-in shows in place of the body area: the text of each visible label, box,
        /// button and link of the control it placed there (by SetParent), in order.
        /// </summary>
        public string Shown()
        {
            var texts = Visible(Hosted()).Where(c => (c is Label || c is ButtonBase || c is TextBoxBase) && c.Text.Trim().Length > 0);
            return string.Join(" | ", texts.Select(c => c.Text.Trim().Replace("\r", "").Replace("\n", " ")));
        }

        /// <summary>
        /// Clicks the visible button or link of what the add-in shows whose text is (or starts
        /// with) text; else right-clicks the visible control whose text starts with target (any,
        /// when none is given) and picks text from the menu it shows. False when there is none.
        /// </summary>
        public bool Click(string text, string target)
        {
            var controls = Visible(Hosted()).ToList();
            var button = controls.FirstOrDefault(c => (c is ButtonBase || c is Label) && c.Text.Trim() == text) ?? controls.FirstOrDefault(c => (c is ButtonBase || c is Label) && c.Text.StartsWith(text));
            if (button != null && target == null)
            {
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
                return true;
            }
            foreach (var control in controls.Where(c => c.ContextMenuStrip != null && (target == null || c.Text.StartsWith(target))))
            {
                var menu = control.ContextMenuStrip;
                menu.Show(control, System.Drawing.Point.Empty);
                var item = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Available && i.Text == text);
                menu.Close();
                if (item != null)
                {
                    item.PerformClick();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The control the add-in placed in the body area, and its visible descendants.
        /// </summary>
        Control Hosted()
        {
            for (IntPtr h = FindWindowExW(_bodyArea.Handle, IntPtr.Zero, null, null); h != IntPtr.Zero; h = FindWindowExW(_bodyArea.Handle, h, null, null))
            {
                var control = Control.FromHandle(h);
                if (control != null && control != _formHost)
                    return control;
            }
            return null;
        }

        static IEnumerable<Control> Visible(Control control)
        {
            if (control == null || !control.Visible)
                yield break;
            yield return control;
            foreach (Control child in control.Controls)
                foreach (var c in Visible(child))
                    yield return c;
        }

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hwnd, IntPtr insertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindowExW(IntPtr parent, IntPtr childAfter, string className, string windowName);

        dynamic Microsoft.Vbe.Interop.Forms.Controls.Item(object varg)
        {
            return (string)varg == "FormHost" ? _formHost : null;
        }

        public void RaiseClose()
        {
            Close?.Invoke();
            _window.Dispose();
        }
    }

    /// <summary>
    /// A control of a form region's form, with its window handle.
    /// </summary>
    public class FormControl : Panel
    {
        public int HWND => Handle.ToInt32();
    }
}
