// Stand-in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook): the
// interfaces, events and enums (with their type-library values) the add-in uses, as plain
// interfaces an in-memory host can implement. Object-typed COM members are dynamic, as they are
// with embedded interop types.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        NameSpace Session { get; }
        string Version { get; }
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        dynamic ActiveWindow();
        Explorer ActiveExplorer();
        dynamic CreateItem(OlItemType ItemType);
        NameSpace GetNamespace(string Type);
    }

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ApplicationEvents_11_QuitEventHandler();

    /// <summary>
    /// In the real assembly Outlook delivers these events through COM connection points. Here they
    /// are plain interface events, so the implementing class must raise them itself.
    /// </summary>
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    /// <summary>
    /// The real interface carries Outlook's COM identity and a coclass, so new Application() gets
    /// Outlook. This stub has neither, so it cannot be created with new and matches no COM type.
    /// </summary>
    public interface Application : _Application, ApplicationEvents_11_Event
    {
    }

    public interface _NameSpace
    {
        Accounts Accounts { get; }
        Stores Stores { get; }
        OlExchangeConnectionMode ExchangeConnectionMode { get; }
        dynamic MAPIOBJECT { get; }
        MAPIFolder GetFolderFromID(string EntryIDFolder, [Optional] object EntryIDStore);
        dynamic GetItemFromID(string EntryIDItem, [Optional] object EntryIDStore);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        Recipient CreateRecipient(string RecipientName);
        dynamic OpenSharedItem(string Path);
    }

    public interface NameSpace : _NameSpace
    {
    }

    /// <summary>
    /// Outlook collections count from 1, so Outlook gives the first item for Index 1. Nothing in
    /// these stub collections fixes the base, which is left to the implementing class.
    /// </summary>
    public interface _Explorers
    {
        int Count { get; }
        Explorer this[object Index] { get; }
    }

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public interface Explorers : _Explorers, ExplorersEvents_Event
    {
    }

    public interface _Inspectors
    {
        int Count { get; }
        Inspector this[object Index] { get; }
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }

    public interface _Explorer
    {
        string Caption { get; }
        Selection Selection { get; }
        MAPIFolder CurrentFolder { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        dynamic ActiveInlineResponse { get; }
    }

    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_DeactivateEventHandler();
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_ViewSwitchEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_ViewSwitchEventHandler ViewSwitch;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    public interface _Inspector
    {
        string Caption { get; }
        dynamic CurrentItem { get; }
        dynamic WordEditor { get; }
        Microsoft.Office.Core.CommandBars CommandBars { get; }
        void Activate();
        bool IsWordMail();
        void SetCurrentFormPage(string PageName);
    }

    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_DeactivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_DeactivateEventHandler Deactivate;
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    public interface Selection
    {
        int Count { get; }
        dynamic this[object Index] { get; }
    }

    public interface _MailItem
    {
        string Subject { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string MessageClass { get; set; }
        string EntryID { get; }
        bool Sent { get; }
        DateTime SentOn { get; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string VotingResponse { get; }
        string VotingOptions { get; }
        DateTime DeferredDeliveryTime { get; }
        DateTime ExpiryTime { get; }
        bool ReadReceiptRequested { get; }
        bool OriginatorDeliveryReportRequested { get; }
        string SentOnBehalfOfName { get; }
        Account SendUsingAccount { get; set; }
        AddressEntry Sender { get; set; }
        MAPIFolder SaveSentMessageFolder { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        PropertyAccessor PropertyAccessor { get; }
        Inspector GetInspector { get; }
        dynamic Parent { get; }
        dynamic MAPIOBJECT { get; }
        void Close(OlInspectorClose SaveMode);
        void Display([Optional] object Modal);
        void Save();
        dynamic Move(MAPIFolder DestFldr);
        MailItem Reply();
        MailItem ReplyAll();
        MailItem Forward();
    }

    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ReplyAllEventHandler(object Response, ref bool Cancel);
    public delegate void ItemEvents_10_ForwardEventHandler(object Forward, ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_ReplyEventHandler Reply;
        event ItemEvents_10_ReplyAllEventHandler ReplyAll;
        event ItemEvents_10_ForwardEventHandler Forward;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    public interface _PostItem
    {
        string MessageClass { get; set; }
        string EntryID { get; }
        dynamic MAPIOBJECT { get; }
        void Save();
    }

    public interface _Items
    {
        dynamic Add([Optional] object Type);
    }

    public interface Items : _Items
    {
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string EntryID { get; }
        string StoreID { get; }
        Items Items { get; }
        dynamic MAPIOBJECT { get; }
    }

    public interface _Store
    {
        string DisplayName { get; }
        string StoreID { get; }
        OlExchangeStoreType ExchangeStoreType { get; }
        bool IsCachedExchange { get; }
        bool IsDataFileStore { get; }
        bool IsOpen { get; }
        PropertyAccessor PropertyAccessor { get; }
        dynamic MAPIOBJECT { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface Store : _Store
    {
    }

    public interface _Stores
    {
        int Count { get; }
        Store this[object Index] { get; }
    }

    public interface Stores : _Stores
    {
    }

    public interface _Account
    {
        OlAccountType AccountType { get; }
        string DisplayName { get; }
        string SmtpAddress { get; }
        Recipient CurrentUser { get; }
        Store DeliveryStore { get; }
        NameSpace Session { get; }
    }

    public interface Account : _Account
    {
    }

    public interface _Accounts
    {
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Accounts : _Accounts
    {
    }

    public interface Recipient
    {
        string Name { get; }
        string Address { get; }
        int Type { get; set; }
        bool Resolved { get; }
        AddressEntry AddressEntry { get; }
        PropertyAccessor PropertyAccessor { get; }
        bool Resolve();
    }

    public interface Recipients
    {
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }

    public interface AddressEntry
    {
        string Name { get; }
        string Address { get; }
        string Type { get; }
        string ID { get; }
        OlDisplayType DisplayType { get; }
        AddressEntries Members { get; }
        NameSpace Session { get; }
        PropertyAccessor PropertyAccessor { get; }
        dynamic MAPIOBJECT { get; }
        ExchangeUser GetExchangeUser();
    }

    public interface AddressEntries : IEnumerable
    {
    }

    public interface _ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface ExchangeUser : _ExchangeUser
    {
    }

    public interface Attachment
    {
        string FileName { get; }
        string DisplayName { get; }
        string PathName { get; }
        int Size { get; }
        PropertyAccessor PropertyAccessor { get; }
        dynamic MAPIOBJECT { get; }
        void SaveAsFile(string Path);
    }

    public interface Attachments
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Remove(int Index);
    }

    public interface _PropertyAccessor
    {
        Application Application { get; }
        OlObjectClass Class { get; }
        NameSpace Session { get; }
        dynamic Parent { get; }
        dynamic GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
        dynamic GetProperties(object SchemaNames);
        dynamic SetProperties(object SchemaNames, object Values);
        dynamic DeleteProperties(ref object SchemaNames);
        void DeleteProperty(string SchemaName);
        DateTime LocalTimeToUTC(DateTime Value);
        DateTime UTCToLocalTime(DateTime Value);
        dynamic StringToBinary(string Value);
        string BinaryToString(object Value);
    }

    public interface PropertyAccessor : _PropertyAccessor
    {
    }

    public interface _FormRegion
    {
        dynamic Item { get; }
        dynamic Form { get; }
        OlFormRegionMode FormRegionMode { get; }
    }

    public delegate void FormRegionEvents_CloseEventHandler();

    public interface FormRegionEvents_Event
    {
        event FormRegionEvents_CloseEventHandler Close;
    }

    public interface FormRegion : _FormRegion, FormRegionEvents_Event
    {
    }

    public interface _FormRegionStartup
    {
        dynamic GetFormRegionStorage(string FormRegionName, object Item, int LCID, OlFormRegionMode FormRegionMode, OlFormRegionSize FormRegionSize);
        void BeforeFormRegionShow(FormRegion FormRegion);
        dynamic GetFormRegionManifest(string FormRegionName, int LCID);
        dynamic GetFormRegionIcon(string FormRegionName, int LCID, OlFormRegionIcon Icon);
    }

    /// <summary>
    /// The real interface has a COM IID through which Outlook asks an add-in for its form regions.
    /// This stub has none.
    /// </summary>
    public interface FormRegionStartup : _FormRegionStartup
    {
    }

    /// <summary>
    /// The real enum also has olHttp (3), which this stub lacks.
    /// </summary>
    public enum OlAccountType
    {
        olExchange = 0,
        olImap = 1,
        olPop3 = 2,
        olEas = 4,
    }

    /// <summary>
    /// The real enum also has olExchangeMailbox (1), which this stub lacks.
    /// </summary>
    public enum OlExchangeStoreType
    {
        olPrimaryExchangeMailbox = 0,
        olExchangePublicFolder = 2,
        olNotExchange = 3,
        olAdditionalExchangeMailbox = 4,
    }

    /// <summary>
    /// The real enum also has olCachedConnectedHeaders (500), olCachedConnectedDrizzle (600) and
    /// olCachedConnectedFull (700), the modes of a connected cached-mode profile. This stub lacks
    /// them.
    /// </summary>
    public enum OlExchangeConnectionMode
    {
        olNoExchange = 0,
        olOffline = 100,
        olCachedOffline = 200,
        olDisconnected = 300,
        olCachedDisconnected = 400,
        olOnline = 800,
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2,
    }

    public enum OlItemType
    {
        olMailItem = 0,
        olPostItem = 6,
    }

    public enum OlBodyFormat
    {
        olFormatUnspecified = 0,
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3,
    }

    public enum OlDefaultFolders
    {
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderDrafts = 16,
    }

    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3,
    }

    public enum OlDisplayType
    {
        olUser = 0,
        olPrivateDistList = 5,
    }

    public enum OlObjectClass
    {
        olPropertyAccessor = 112,
    }

    public enum OlFormRegionMode
    {
        olFormRegionRead = 0,
        olFormRegionCompose = 1,
        olFormRegionPreview = 2,
    }

    public enum OlFormRegionSize
    {
        olFormRegionTypeSeparate = 0,
        olFormRegionTypeAdjoining = 1,
    }

    public enum OlFormRegionIcon
    {
        olFormRegionIconDefault = 1,
        olFormRegionIconUnread = 2,
        olFormRegionIconRead = 3,
        olFormRegionIconReplied = 4,
        olFormRegionIconForwarded = 5,
        olFormRegionIconWindow = 10,
    }
}
