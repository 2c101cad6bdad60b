using Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    partial class ComposeInlineResponseWrapper
    {
        /// <summary>
        /// Wraps the reply being written in the explorer's reading pane and tracks it until the
        /// inline response closes.
        /// </summary>
        private ComposeInlineResponseWrapper(_Explorer explorer, _MailItem mailItem)
        {
            _explorer = explorer;
            _mailItemWrapper = new ComposeMailItemWrapper(mailItem);

            _mailItemWrapper.SendComplete += MailItemWrapper_SendComplete;
            _mailItemWrapper.SettingsChanged += MailItemWrapper_SettingsChanged;
            ((ExplorerEvents_10_Event)explorer).InlineResponseClose += ExplorerWrapper_InlineResponseClose;

            TrackWrapper();
        }

        public override void Dispose()
        {
            ((ExplorerEvents_10_Event)_explorer).InlineResponseClose -= ExplorerWrapper_InlineResponseClose;
            _mailItemWrapper.SendComplete -= MailItemWrapper_SendComplete;
            _mailItemWrapper.SettingsChanged -= MailItemWrapper_SettingsChanged;
            _mailItemWrapper.Dispose();
            base.Dispose();
        }
    }
}
