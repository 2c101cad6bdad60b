/*
 * Ties an Outlook compose inspector to a wrapper of its mail item and reacts to events from both.
 * FindOrCreate looks up an existing wrapper by the mail item's key. If none exists, it builds and
 * tracks a new one, unless a static counter currently blocks wrapping. Activation runs a one-shot
 * static callback, refreshes sign-in status and invalidates the UI. A completed send closes the
 * item without saving, and closing the inspector disposes the wrapper, which unhooks the four
 * handlers it attached and disposes the mail item wrapper.
 */
using System.Linq;

using PritaTo.Client.Common;

using WebView2 = Microsoft.Web.WebView2.WinForms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    class ComposeInspectorWrapper : WrapperBase<ComposeInspectorWrapper>
    {
        private ComposeMailItemWrapper _mailItemWrapper;
        private Outlook._MailItem _mailItem;
        private Outlook._Inspector _inspector;

        /// <summary>
        /// One-shot callback shared by all wrappers: the next Activate on any wrapper runs it with
        /// that wrapper's mail item and then clears it, and a second InvokeOnNewMessage before that
        /// replaces the first.
        /// </summary>
        private static ActionOnNewMessageDelegate _invokeOnNewMessage;
        /// <summary>
        /// Nesting counter: new wrappers are created only while it is exactly zero, so each Push
        /// must be paired with a Pop for wrapping to resume.
        /// </summary>
        private static int _dontWrapNewInspectorsCount;

        protected ComposeInspectorWrapper()
            : base()
        {
            // Every wrapper construction starts a policy refresh, because the two-argument
            // constructor chains to this one.
            ApplicationWrapper.Current.RefreshMessagePoliciesAsync();
        }

        protected ComposeInspectorWrapper(Outlook._Inspector inspector, Outlook._MailItem mailItem)
            : this()
        {
            _inspector = inspector;
            _mailItem = mailItem;
            _mailItemWrapper = new ComposeMailItemWrapper(mailItem);

            ((Outlook.InspectorEvents_10_Event)inspector).Activate += Inspector_Activate;
            ((Outlook.InspectorEvents_10_Event)inspector).Close += Inspector_Close;
            _mailItemWrapper.SendComplete += MailItemWrapper_SendComplete;
            _mailItemWrapper.SettingsChanged += MailItemWrapper_SettingsChanged;
        }

        /// <summary>
        /// Returns the wrapper of the inspector's mail item, creating and tracking one when there is
        /// none. Returns null for an inspector showing no mail item and, while
        /// PreventNewInspectorWrapping is in effect, for one not wrapped yet.
        /// </summary>
        public static ComposeInspectorWrapper FindOrCreate(Outlook._Inspector inspector)
        {
            var mailItem = inspector.CurrentItem as Outlook._MailItem;
            if (mailItem == null)
                return null;

            var wrapper = Find(mailItem);
            if (wrapper == null && _dontWrapNewInspectorsCount == 0)
            {
                wrapper = new ComposeInspectorWrapper(inspector, mailItem);
                wrapper.TrackWrapper();
            }
            return wrapper;
        }

        public override void Dispose()
        {
            ((Outlook.InspectorEvents_10_Event)_inspector).Activate -= Inspector_Activate;
            ((Outlook.InspectorEvents_10_Event)_inspector).Close -= Inspector_Close;
            _mailItemWrapper.SendComplete -= MailItemWrapper_SendComplete;
            _mailItemWrapper.SettingsChanged -= MailItemWrapper_SettingsChanged;
            // The handlers are removed before the mail item wrapper is disposed, so no later
            // SendComplete or SettingsChanged reaches this object.
            _mailItemWrapper.Dispose();
            base.Dispose();
        }

        public static void InvokeOnNewMessage(ActionOnNewMessageDelegate messageAction)
        {
            _invokeOnNewMessage = messageAction;
        }

        public static void PushDontWrapNewInspectors()
        {
            _dontWrapNewInspectorsCount++;
        }

        public static void PopDontWrapNewInspectors()
        {
            _dontWrapNewInspectorsCount--;
        }

        public static ComposeInspectorWrapper Find(Outlook._MailItem mailItem)
        {
            var trackerId = ComposeMailItemWrapper.GetOrAssignWrapperKey(mailItem);
            // SingleOrDefault throws if two tracked wrappers share the key, so a key must map to
            // at most one wrapper.
            var composeInspectorWrapper = Wrappers.SingleOrDefault(w => w.MailItemWrapper.WrapperKey == trackerId);
            return composeInspectorWrapper;
        }

        public ComposeMailItemWrapper MailItemWrapper
        {
            get
            {
                return _mailItemWrapper;
            }
        }

        public Outlook._Inspector Inspector
        {
            get
            {
                return _inspector;
            }
        }

        public Outlook._MailItem MailItem
        {
            get
            {
                return _mailItem;
            }
        }

        public void InvokeActivateHandler()
        {
            Inspector_Activate();
        }

        private void InvalidateUI()
        {
            // The UI is invalidated only when the application's major version is 12 or higher;
            // below that, nothing happens.
            if (ApplicationWrapper.Current.MajorVersion >= 12)
            {
                ApplicationWrapper.Current.InvalidateUI();
            }
        }

        private void Inspector_Close()
        {
            Dispose();
        }

        private void Inspector_Activate()
        {
            if (_invokeOnNewMessage != null)
            {
                _invokeOnNewMessage(MailItem);
                // Clearing the callback after the call makes it run for one activation only.
                _invokeOnNewMessage = null;
            }

            ApplicationWrapper.Current.RefreshSignInStatusIfChanged();

            InvalidateUI();
        }

        private void MailItemWrapper_SendComplete(ComposeMailItemWrapper mailItemWrapper)
        {
            // Once a send has completed, the compose item is closed with olDiscard, so any unsaved
            // changes are dropped without saving.
            MailItem.Close(Outlook.OlInspectorClose.olDiscard);
        }

        private void MailItemWrapper_SettingsChanged(ComposeMailItemWrapper mailItemWrapper)
        {
            InvalidateUI();
        }
    }
}
