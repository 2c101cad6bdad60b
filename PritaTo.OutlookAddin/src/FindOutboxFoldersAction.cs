/*
 * Collects the entry IDs of Outbox folders into ApplicationWrapper.Current.OutboxFolderIDs. On
 * Outlook major version 14 or later it checks the Exchange connection mode. In offline or
 * disconnected modes it defers the lookup through FindOutboxFoldersLater; otherwise it walks the
 * session's stores and records each one's default Outbox. Older versions record only the session's
 * default Outbox.
 */
using System;

using PritaTo.Client.Common;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    internal class FindOutboxFoldersAction : IProcessMessageAction
    {
        public void Process(SetProgressCallback callback, ProcessMessagesForm processForm)
        {
            if (ApplicationWrapper.Current.MajorVersion >= 14)
            {
                switch (ApplicationWrapper.Current.Outlook.Session.ExchangeConnectionMode)
                {
                    case Outlook.OlExchangeConnectionMode.olOffline:
                    case Outlook.OlExchangeConnectionMode.olCachedOffline:
                    case Outlook.OlExchangeConnectionMode.olDisconnected:
                    case Outlook.OlExchangeConnectionMode.olCachedDisconnected:
                    // Can't access Exchange server, so get outbox later.
                        ApplicationWrapper.Current.FindOutboxFoldersLater();
                        break;

                    // Every connection mode not listed in the cases above lands here.
                    default:
                    // Use Exchange server to access store and access default outbox folders.
                        foreach (Outlook.Store store in ApplicationWrapper.Current.Outlook.Session.Stores.AsEnumerable())
                        {
                            // The try is per store, so a store that throws is logged and the
                            // remaining stores are still checked. The logged exception wraps the
                            // original one and names the store's type and display name.
                            try
                            {
                                // Closed stores and public-folder stores are skipped; only the
                                // remaining stores are asked for a default Outbox.
                                if (store.IsOpen && store.ExchangeStoreType != Outlook.OlExchangeStoreType.olExchangePublicFolder)
                                {
                                    Outlook.MAPIFolder outbox = store.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox);
                                    // A store without an Outbox contributes nothing; otherwise its
                                    // raw EntryID string is added.
                                    if (outbox != null)
                                        ApplicationWrapper.Current.OutboxFolderIDs.Add(outbox.EntryID);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failed to get outbox from store.
                                ErrorHandling.Log(new Exception("Failing to get outbox on " + store.ExchangeStoreType.ToString() + " " + store.DisplayName, ex), true);
                            }
                        }
                        break;
                }
            }
            else
            {
                // On versions below 14 there is no connection-mode check or store enumeration. A
                // null default folder leaves the ID list unchanged.
                Outlook.MAPIFolder folder = ApplicationWrapper.Current.Outlook.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox);
                if (folder != null)
                {
                    string folderEntryID = folder.EntryID;
                    ApplicationWrapper.Current.OutboxFolderIDs.Add(folderEntryID);
                }
            }
        }
    }
}
