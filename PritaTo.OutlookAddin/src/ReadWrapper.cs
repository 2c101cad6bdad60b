/*
 * Wraps one mail item opened in an Outlook inspector and connects it to the add-in's read form
 * region and menus. Inspector activate and deactivate maintain a static pointer to the active
 * wrapper, which IsActive uses so print clicks from other windows are ignored. On major version 12
 * or later, activation can switch the inspector to the custom read page. On 11 or earlier it
 * builds legacy command bar buttons once instead. The static InvalidateCommandBars walks every
 * wrapper to refresh its menu popup, and most actions go through the lazily found FormRegion and
 * become no-ops when it or its control is absent.
 */
using System;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;

namespace PritaTo.OutlookAddin
{
    partial class ReadWrapper : WrapperBase<ReadWrapper>
    {
        private Outlook.MailItem _mailItem;
        private Outlook._Inspector _inspector;
        private string _trackerKey;
        /// <summary>
        /// Null until IsProtectedMessage first reads the message class; the answer is cached for
        /// the wrapper's lifetime.
        /// </summary>
        private bool? _isProtectedMessage;
        /// <summary>
        /// One-shot request consumed by the next Inspector_Activate, which always clears it.
        /// </summary>
        private bool _showReadFormOnActivate;

        protected ReadWrapper(string trackerKey)
        {
            _trackerKey = trackerKey;
        }

        private bool ShouldCreateCommandBars
        {
            // Command bars are built only for major versions up to 11; later versions take the
            // form-page path in Inspector_Activate instead.
            get { return ApplicationWrapper.Current.MajorVersion <= 11; }
        }

        private void Inspector_Activate()
        {
            // Set before anything else so IsActive is already true for code that runs later in
            // this activation.
            s_activeWrapper = this;
            if (ApplicationWrapper.Current.MajorVersion >= 12 && _showReadFormOnActivate && !_dontAutoSelectDecryptionPane && _inspector != null)
            { //This needs to be in inspector activate rather than OnReadCustomForms because selecting the form page at that earlier time doesn't work the first item opened in the inspector window and OOM has no activate handler.
              //http://msdn.microsoft.com/en-us/library/bb291968.aspx OnReadCustomForms says to call Cancel(). That seems to do a cleaner job of not showing any form but it leaves page1 visible and doesn't let us switch pages later.
              // So use the inspectors SetCurrentFormPage instead.
                _inspector.SetCurrentFormPage("PTInspectorReadRegion");
            }
            // The null check keeps repeated activations of the same window from building the
            // buttons more than once.
            if (ShouldCreateCommandBars && _commandBarWrapper == null)
                CreateCommandBarButtons();
            _showReadFormOnActivate = false;
        }

        private void Inspector_Deactivate()
        {
            // Only clears the pointer if it still refers to this wrapper, so a later activation of
            // another window is not undone.
            if (s_activeWrapper == this)
                s_activeWrapper = null;
        }

        private void MailItem_PropertyChange(string Name)
        {
        }

        public bool IsProtectedMessage
        {
            get
            {
                if (!_isProtectedMessage.HasValue)
                {
                    string messageClass = _mailItem.MessageClass;
                    // For example, "IPM.Note.PritaTo" gives true, while a plain "IPM.Note" gives
                    // false; the comparison is exact and case-sensitive.
                    _isProtectedMessage = messageClass == "IPM.Note.PritaTo" || messageClass == "IPM.Note.Custom.PritaTo";
                }
                return _isProtectedMessage.Value;
            }
        }

        public void OnShowReadForm()
        {
            if (_inspector != null)
                _inspector.SetCurrentFormPage("PTInspectorReadRegion");
        }

        public void OnProofOfDelivery()
        {
            // If the form region or its view control is missing, the request is silently dropped.
            if (FormRegion != null && FormRegion.ViewMessageControl != null)
            {
                FormRegion.ViewMessageControl.ShowProofOfDelivery();
            }
        }

        public void OnRevoke()
        {
            if (FormRegion != null && FormRegion.ViewMessageControl != null)
            {
                FormRegion.ViewMessageControl.ShowRevoke();
            }
        }

        public Client.Common.DataContracts.MessagePermissions Permissions
        {
            get
            {
                if (FormRegion != null && FormRegion.ViewMessageControl != null)
                {
                    return FormRegion.ViewMessageControl.Permissions;
                }
                // With no form region or control available, the wrapper reports no permissions at
                // all.
                return Client.Common.DataContracts.MessagePermissions.None;
            }
        }

        public string TrackerKey { get { return _trackerKey; } }

        public bool IsActive 
        {
            get
            {
                if (s_activeWrapper == null) return false;
                return s_activeWrapper == this;
            }
        }

        private ReadFormRegion _formRegion;
        protected ReadFormRegion FormRegion
        {
            get
            {
                // Only a found region is cached, so a null result means Find is tried again on the
                // next access.
                if (_formRegion == null)
                    _formRegion = ReadFormRegion.Find(_mailItem, true);
                return _formRegion;
            }
        }

        protected Outlook._MailItem MailItem
        {
            get { return _mailItem; }
        }

        private CommandBarWrapper _commandBarWrapper;
        private PritaToCommandBarPopup _menuPritaTo;
        private CommandBarButton _quickPrint;
        private CommandBarButton _filePrint;
        private CommandBarButton _filePrintPreview;

        public void InvalidateUI()
        {
            ApplicationWrapper.Current.InvalidateUI();
        }

        private void ReadWrapper_Close(ref bool Cancel)
        {
            // Closing the inspector ends the wrapper's life.
            Dispose();
        }

        /// <summary>
        /// Closes the item, prompting to save, and then redisplays it non-modally with
        /// auto-selection of the read page suppressed for this thread. The finally block restores
        /// the flag even if Close or Display throws.
        /// </summary>
        public static void ShowNotification(Outlook._MailItem mailItem)
        {
            try
            {
                mailItem.Close(Outlook.OlInspectorClose.olPromptForSave);
                _dontAutoSelectDecryptionPane = true;
                mailItem.Display(false);
            }
            finally
            {
                _dontAutoSelectDecryptionPane = false;
            }
        }

        static ReadWrapper s_activeWrapper;

        /// <summary>
        /// Thread-static, so setting it affects only activations that run on the same thread.
        /// </summary>
        [ThreadStatic()]
        static private bool _dontAutoSelectDecryptionPane;
        public static bool DontAutoSelectDecryptionPane { get { return _dontAutoSelectDecryptionPane; } set { _dontAutoSelectDecryptionPane = value; } }

        public static void InvalidateCommandBars()
        {
            // Each wrapper has its own try block so a failure in one window is logged and the rest
            // are still refreshed; wrappers without a menu are skipped.
            foreach (ReadWrapper readWrapper in ReadWrapper.Wrappers)
            {
                try
                {
                    if (readWrapper._menuPritaTo != null)
                    {
                        CommandBar menuBar = readWrapper._inspector.CommandBars.ActiveMenuBar;
                        readWrapper._menuPritaTo.Invalidate(menuBar);
                    }
                }
                catch (Exception ex)
                {
                    Client.Common.ErrorHandling.Log(ex, true);
                }
            }
        }

        void _printBtn_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // A click handled while this wrapper is not the active one returns at once and leaves
            // CancelDefault as it was passed in.
            if (!IsActive)
                return;

            // Printing is handed to the form region, which decides CancelDefault; with no region,
            // Outlook's own print runs.
            if (FormRegion != null)
                FormRegion.OnPrint(ref CancelDefault);
            else
                CancelDefault = false; //Give Outlook print
        }

        private static class MsoIds
        {
            public const int StandardCommandBar = 9;
            public const int QuickPrint = 2521;
            public const int FilePrint = 4;
            public const int FilePrintPreview = 109;
        }
    }
}
