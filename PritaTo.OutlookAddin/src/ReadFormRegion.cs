/*
 * Wraps an Outlook form region that shows a protected received message and hosts a
 * ViewMessageControl over the region's body window. ShouldShowRegion decides from the message
 * class whether the region applies. Create builds a wrapper and registers it for tracking, and
 * Find later locates it by a per-message key and its layout. Init attaches the control and its
 * events, the Forward and Print handlers route user actions through the control, and GetPickupID
 * and GetEnvelopeMetadata supply message data through the callbacks interface.
 */
namespace PritaTo.OutlookAddin {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using PritaTo.Client.Common;
    using PritaTo.Client.Common.DataContracts;
    using PritaTo.Client.Common.Enums;
    using Microsoft.Office.Interop.Outlook;

    partial class ReadFormRegion : WrapperBase<ReadFormRegion>, IViewMessageCallbacks {
        /// <summary>
        /// These are the message classes that get the region, and the match is exact and
        /// case-sensitive because List.Contains uses the default string comparer.
        /// </summary>
        private static List<string> supportedMessageClasses;

        private string _pickupId;
        private FormRegionBase _region;
        private MailItem _mailItem;
        private TempFileManager _tempFiles;
        private string _trackerKey;
        private bool _readingPaneLayout;
        private ViewMessageControl _viewMessageControl;

        static ReadFormRegion() {
            supportedMessageClasses = new List<string>();
            supportedMessageClasses.Add("IPM.Note.Custom.PritaTo");
            supportedMessageClasses.Add("IPM.Note.PritaTo");
        }

        public static bool ShouldShowRegion(object item) {
            MailItem mi = item as MailItem;
            if (mi != null && supportedMessageClasses.Contains(mi.MessageClass))
                return true;
            else
                return false;
        }

        public static ReadFormRegion Create(FormRegionBase region, bool readingPane) {
            ReadFormRegion wrapper = new ReadFormRegion(region, readingPane);
            wrapper.TrackWrapper();
            return wrapper;
        }

        public static ReadFormRegion Find(MailItem mailItem, bool forInspector) {
            var key = GetTrackerKey(mailItem);
            // A wrapper matches when its key equals the item's key and its layout is the opposite
            // of forInspector: true finds an inspector wrapper (_readingPaneLayout false), and
            // false finds a reading-pane wrapper.
            return Wrappers.FirstOrDefault(w => 
                w.TrackerKey == key 
                && w._readingPaneLayout != forInspector);
        }

        public static string GetTrackerKey(MailItem mailItem) {
            var key = mailItem.EntryID;
            // Items without an EntryID, such as unsaved ones, fall back to a hash of the send-time
            // text plus the body, so two such items with the same send time and body share a key.
            if (string.IsNullOrEmpty(key)) {
                key = (mailItem.SentOn.ToString() + mailItem.Body).GetHashCode().ToString();
            }
            return key;
        }

        public string TrackerKey {
            get { return _trackerKey; }
        }

        public ViewMessageControl ViewMessageControl {
            get { return _viewMessageControl; }
        }

        private void Init() {
            if (_mailItem != null) {
                // When the region reports no body window handle, nothing is created, the failure
                // is only logged and the control stays null.
                IntPtr hwnd = _region.BodyAreaHWND;
                if (hwnd != IntPtr.Zero) {
                    IntPtr hwndParent = Win32.GetParent(Win32.GetParent(hwnd));
                    _viewMessageControl = ViewMessageControl.CreateTracked(hwnd, hwndParent, false, this);
                    _viewMessageControl.ReadingPaneLayout = _readingPaneLayout;
                    _viewMessageControl.ShowNotification += _viewMessageControl_ShowNotification;
                    _viewMessageControl.StateChanged += _viewMessageControl_StateChanged;
                    // Item events are bound only when the control exists, which is why Dispose
                    // unbinds them only under the same condition.
                    ReadMailItemEventWrapper.BindEvents(_mailItem);
                }
                else {
                    ErrorHandling.Log("Couldn't determine HWND to replace.");
                }
            }
        }

        void _viewMessageControl_StateChanged(object sender, EventArgs e) {
           
            ApplicationWrapper.Current.InvalidateUI();
        }

        void _viewMessageControl_ShowNotification(object sender, EventArgs e) {
            if (_mailItem != null) {
                ReadWrapper.ShowNotification(_mailItem);
            }
        }

        public override void Dispose() {
            if (_mailItem != null && _viewMessageControl != null) {
                ReadMailItemEventWrapper.UnbindEvents(_mailItem);
                _mailItem = null;
            }
            // The control is disposed only if it is neither disposed already nor in the middle of
            // disposing, so Dispose can run after the control has gone.
            if (_viewMessageControl != null && !_viewMessageControl.IsDisposed && !_viewMessageControl.Disposing) {
                _viewMessageControl.Dispose();
            }
            if (_region != null) {
                _region.Dispose();
                _region = null;
            }
            if (_tempFiles != null) {
                _tempFiles.Dispose();
                _tempFiles = null;
            }
            if (_mailItem != null) {
                _mailItem = null;
            }
            base.Dispose();
        }

        internal void OnForwardAsAttachment(ref bool CancelDefault) {
            var dr = MessageBox.Show("Forwarding a protected message as an attachment is not currently supported.  If you continue, the non-encrypted notification message will be forwarded and will not be readable by the recipient.\n\nWould you like to continue?", Branding.Current.ProductNameShort, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Answering No cancels Outlook's own forward, and Yes lets it go ahead with the
            // unreadable notification message.
            CancelDefault = dr == DialogResult.No;
        }

        internal void OnPrint(ref bool CancelDefault) {
            // Printing is taken over only for a decrypted message shown in the control; in every
            // other case Outlook prints the item as usual.
            if (_viewMessageControl != null && IsDecrypted) {
                CancelDefault = true;
                _viewMessageControl.ShowPrint();
            }
            else {
                CancelDefault = false;
            }
        }

        public bool IsDecrypted {
            get {
                return _viewMessageControl.IsDecrypted;
            }
        }

        public string GetPickupID() {
            // The pickup ID is cached after the first successful lookup, while a null result
            // throws without being cached, so later calls try the lookup again.
            if (_pickupId != null)
                return _pickupId;

            _pickupId = MailItemHelper.GetPickupID(_mailItem);

            if (_pickupId == null)
                throw new ApplicationException("Could not find the pickup ID for this message.");

            return _pickupId;
        }

        public EnvelopeMetadata GetEnvelopeMetadata() {
            try {
                // Returns null when no mail item is held, as after Dispose, and also when reading
                // any property throws, after logging the error; the send time is given in UTC.
                if (_mailItem == null)
                    return null;
                return new EnvelopeMetadata() {
                    Subject = _mailItem.Subject,
                    SenderName = _mailItem.SenderName,
                    SenderEmail = _mailItem.SenderEmailAddress,
                    SentOn = _mailItem.SentOn.ToUniversalTime()
                };
            }
            catch (System.Exception ex) {
                ErrorHandling.Log(ex);
                return null;
            }
        }        
    }
}
