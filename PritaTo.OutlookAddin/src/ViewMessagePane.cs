namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// The pane a ViewMessageControl is showing.
    /// </summary>
    public enum ViewMessagePane
    {
        Loading,
        LoadingWithHeader,
        ActionRequired,
        Open,
    }
}
