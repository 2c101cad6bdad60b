/*
 * Raises the maximum submit message size on Outlook's mail stores as one step of message
 * processing. Process reports progress and then runs OverrideMaxMessageSize on the form's thread,
 * queued when called from another thread. For Outlook major version 12 or later, each
 * non-Exchange, primary Exchange or additional Exchange mailbox store has its
 * PR_MAX_SUBMIT_MESSAGE_SIZE read through its MAPI object. The value is rewritten and saved when
 * it differs from the target, and the result is logged once.
 */
using PritaTo.Client.Common;
using System;
using PritaTo.Client.Common.DataContracts;

using System.Windows.Forms;

using System.Diagnostics;
using Microsoft.Win32;

namespace PritaTo.OutlookAddin
{
    internal class OverrideMaxMessageSizeAction : IProcessMessageAction
    {
        /// <summary>
        /// OverrideMaxMessageSize touches Outlook COM objects, so it is marshalled to the form's
        /// thread; when invoked it runs asynchronously and Process returns before it finishes.
        /// </summary>
        public void Process(SetProgressCallback callback, ProcessMessagesForm processForm)
        {
            callback("Overriding max message size...");

            if (processForm.InvokeRequired)
                processForm.BeginInvoke(new EventHandler(OverrideMaxMessageSize), this, EventArgs.Empty);
            else
                OverrideMaxMessageSize(this, EventArgs.Empty);
        }

        private void OverrideMaxMessageSize(object sender, EventArgs e)
        {
            // Major versions below 12 skip the change entirely.
            if (ApplicationWrapper.Current.MajorVersion >= 12)
            {
                foreach (Microsoft.Office.Interop.Outlook.Store olStore in ApplicationWrapper.Current.Outlook.Session.Stores.AsEnumerable())
                {
                    switch (olStore.ExchangeStoreType)
                    {
                        case Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olNotExchange:
                        case Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olPrimaryExchangeMailbox:
                        case Microsoft.Office.Interop.Outlook.OlExchangeStoreType.olAdditionalExchangeMailbox:
                            // The store is accessed dynamically to read its MAPIOBJECT property as
                            // an IUnknown for the MAPI calls below.
                            dynamic xstore = olStore;
                            stdole.IUnknown mapiObject = xstore.MAPIOBJECT;

                            //Since we have no control over what the Exchange server that they are on allows, we'll just set a huge message size limit here
                            //to reduce the support burden.
                            int maxMessageSizeKB = 5 * 1024 * 1024;

                            // The limit is in kilobytes: 5 * 1024 * 1024 = 5,242,880 KB, which is
                            // 5 GB.
                            object maxMessageSize;
                            try
                            {
                                MapiNet.MapiGetOneProp(mapiObject, MapiProps.MessageStore.PR_MAX_SUBMIT_MESSAGE_SIZE, out maxMessageSize);
                            }
                            catch
                            {
                                // A failed read is treated like a missing value, so the property
                                // is then written.
                                maxMessageSize = null;
                            }

                            // Values are compared as strings, so a store already holding 5242880
                            // is left alone and nothing is logged for it.
                            if (maxMessageSize == null || maxMessageSize.ToString() != maxMessageSizeKB.ToString())
                            {
                                // A zero return code means success, and only then is SaveChanges
                                // called to persist the new value; each outcome is logged once
                                // with the store's name and the code.
                                var retcode = MapiNet.MapiSetOnePropLong(mapiObject, MapiProps.MessageStore.PR_MAX_SUBMIT_MESSAGE_SIZE, maxMessageSizeKB);
                                if (retcode == 0)
                                {
                                    retcode = MapiNet.MapiSaveChanges(mapiObject);
                                    if (retcode != 0)
                                    {
                                        ErrorHandling.LogOnce("Failed to save max message size to " + maxMessageSizeKB.ToString() + " KB for " + olStore.DisplayName + ".  Error " + retcode.ToString());
                                    }
                                    else
                                        ErrorHandling.LogOnce("Set max message size to " + maxMessageSizeKB.ToString() + " KB for " + olStore.DisplayName);
                                }
                                else
                                {
                                    ErrorHandling.LogOnce("Failed to override max message size to " + maxMessageSizeKB.ToString() + " KB for " + olStore.DisplayName + ".  Error " + retcode.ToString());
                                }
                            }

                            break;
                        default:
                            break;  //pst or other
                    }

                }
            }
        }
    }
}
