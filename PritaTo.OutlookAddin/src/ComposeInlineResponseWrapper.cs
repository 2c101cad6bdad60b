/*
 * Keeps one wrapper for each inline reply being written in an Outlook explorer, found again
 * through the key that ComposeMailItemWrapper gives the mail item. FindOrCreate reads the
 * explorer's active inline response and reuses a matching wrapper before it builds a new one.
 * Event handlers pop the reply out to its own window or dispose the wrapper.
 */
using System.Linq;

using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    partial class ComposeInlineResponseWrapper : WrapperBase<ComposeInlineResponseWrapper>
    {
        public static ComposeInlineResponseWrapper Find(_MailItem mailItem)
        {
            // Reading the key may also give the mail item one, so a new item gets a key that no
            // wrapper holds yet. SingleOrDefault throws if two wrappers share that key.
            string trackerId = ComposeMailItemWrapper.GetOrAssignWrapperKey(mailItem);
            return Wrappers.SingleOrDefault(w => w.MailItemWrapper.WrapperKey == trackerId);
        }

        public static ComposeInlineResponseWrapper FindOrCreate(_Explorer explorer)
        {
            // Below major version 15 this returns null before ActiveInlineResponse is read.
            if (ApplicationWrapper.Current.MajorVersion < 15)
                return null;

            var sourceMailItem = explorer.ActiveInlineResponse as _MailItem;
            if (sourceMailItem == null)
                return null;

            // Returning the wrapper already found keeps a second one from being made for the same
            // reply.
            var existing = Find(sourceMailItem);
            if (existing != null)
                return existing;

            return new ComposeInlineResponseWrapper(explorer, sourceMailItem);
        }

        private _Explorer _explorer;
        private ComposeMailItemWrapper _mailItemWrapper;

        public ComposeMailItemWrapper MailItemWrapper { get { return _mailItemWrapper; } } 
        
        public void PopOut()
        {
            // Display opens the mail item in a window of its own.
            _mailItemWrapper.MailItem.Display();
        }

        private void MailItemWrapper_SendComplete(ComposeMailItemWrapper mailItemWrapper)
        {
        }

        private void MailItemWrapper_SettingsChanged(ComposeMailItemWrapper mailItemWrapper)
        {
            // A change in the settings moves the reply out of the inline pane.
            PopOut();
        }

        private void ExplorerWrapper_InlineResponseClose()
        {
            // Closing the inline response ends this wrapper's life.
            Dispose();
        }      
        
        private void InvalidateProtectedButton()
        {
            // Redraws the whole Outlook UI, not only the protected button.
            ApplicationWrapper.Current.InvalidateUI();
        }
    }
}
