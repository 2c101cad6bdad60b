/*
 * Reclassifies a received mail item from its transport headers so that Outlook treats it as a
 * protected message or as a read receipt for one. Process looks up a stored entry ID, reports the
 * subject through the progress callback and hands mail items to ProcessMessage. ProcessMessage
 * reads the headers, picks a custom message class and saves the item only when that class changes.
 */
namespace PritaTo.OutlookAddin {
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Office = Microsoft.Office.Core;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Interop.Outlook;
    using PritaTo.Client.Common;
    using PritaTo.Client.Common.DataContracts;
    using PritaTo.Client.Common.Enums;

    class PrepareReceivedMessageAction : IProcessMessageAction {

        /// <summary>
        /// Only the entry ID is kept at construction, and the item is looked up when Process runs,
        /// so the item may be gone by then.
        /// </summary>
        private string _entryId;

        public PrepareReceivedMessageAction(string entryId) {
            _entryId = entryId;
        }

        public void Process(SetProgressCallback callback, ProcessMessagesForm processForm) {
            try {
                var item = ApplicationWrapper.Current.Outlook.Session.GetItemFromID(_entryId);
                using (new ComObjectScope(item)) {
                    // Items that are not mail items, such as meeting requests, are skipped without
                    // a progress message.
                    var mailItem = item as MailItem;
                    if (mailItem != null) {
                        callback(String.Format("Looking for protected messages... scanning '{0}'", mailItem.Subject));
                        ProcessMessage(mailItem);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException) {
                // Item cannot be found in Outlook item store - which indicates another Addin removed it. 
                // It's pretty inconsequential, since the email has been deleted anyway. Ignore failure
                return;
            }
        }

        public static void ProcessMessage(Outlook.MailItem mailItem) {
            // Read receipt processing works by recognizing a special message class, 
            // so here we have to add the message class to the ones that were originally built.

            if (ApplicationWrapper.Current.MajorVersion >= 11) {
                // just in case
                try {
                    // The native accessor is tried first, and the Outlook PropertyAccessor is used
                    // only when that gives null or empty text.
                    string headers = mailItem.GetNativeMapiPropertyAccessor().GetProperty(MapiProps.MailItem.PR_TRANSPORT_MESSAGE_HEADERS_W);
                
                    if (string.IsNullOrEmpty(headers)) {
                        // try another method
                        headers = mailItem.PropertyAccessor.GetProperty(MapiProps.MailItem.PR_TRANSPORT_MESSAGE_HEADERS_W);
                    }
                
                    if (!String.IsNullOrEmpty(headers)) {
                        // The read-receipt markers must be tested first because "custom.PritaTo"
                        // is a prefix of "custom.PritaToReadReceipt", so the general branch would
                        // also match a receipt's headers.
                        if (headers.Contains("urn:content-class:custom.PritaToReadReceipt") || headers.Contains("IPM.Note.Custom.PritaToReadReceipt")) {
                            // Comparing before assigning skips Save for items that already carry
                            // the class, so scanning the same item again leaves it unchanged.
                            if (mailItem.MessageClass != "IPM.Note.Custom.PritaToReadReceipt") {
                                mailItem.MessageClass = "IPM.Note.Custom.PritaToReadReceipt";
                                mailItem.Save();
                            }
                        }
                        else if (headers.Contains("urn:content-class:custom.PritaTo") || headers.Contains("IPM.Note.Custom.PritaTo")) {
                            if (mailItem.MessageClass != "IPM.Note.Custom.PritaTo") {
                                mailItem.MessageClass = "IPM.Note.Custom.PritaTo";
                                mailItem.Save();
                            }
                        }
                    }                
                }
                catch {}
            }
        }
    }
}
