using Outlook = Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Wraps open mail inspectors whose NewInspector event was missed. Inspectors already wrapped
    /// are found again by their wrappers' FindOrCreate and left as they are.
    /// </summary>
    internal class ScanForNewInspectorsAction : IProcessMessageAction
    {
        public void Process(SetProgressCallback callback, ProcessMessagesForm processForm)
        {
            foreach (Outlook._Inspector inspector in ApplicationWrapper.Current.Outlook.Inspectors.AsEnumerable())
                ApplicationWrapper.Current.WrapInspector(inspector);
        }
    }
}
