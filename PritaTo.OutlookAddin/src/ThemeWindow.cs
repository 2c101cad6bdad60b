namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// The kind of window an add-in control is drawn in; themes may colour each differently.
    /// </summary>
    public enum ThemeWindow
    {
        Inspector,
        ReadingPane,
    }
}
