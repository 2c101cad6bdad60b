/*
 * Callback signatures for a newly opened mail item and for a compose wrapper's completed send or
 * changed settings.
 */
namespace PritaTo.OutlookAddin
{
    delegate void ActionOnNewMessageDelegate(Microsoft.Office.Interop.Outlook._MailItem mailItem);

    delegate void ComposeMailItemWrapperSendCompleteEventHandler(ComposeMailItemWrapper mailItemWrapper);

    delegate void ComposeMailItemWrapperSettingsChanged(ComposeMailItemWrapper mailItemWrapper);
}
