namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// The add-in object Outlook loads. This part holds only what ApplicationWrapper calls; the
    /// host interfaces, the ribbon and the form region are added to it elsewhere (issue 8).
    /// </summary>
    public partial class Connect
    {
        public void InvalidateRibbon()
        {
        }

        public void InvalidateRibbonControls(params string[] controlIDs)
        {
        }
    }
}
