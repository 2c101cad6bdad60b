namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Yes/no drawing choices a theme makes per window.
    /// </summary>
    public enum ThemeFlag
    {
        BodyHasBorder,
        SeparatorLineDashed,
    }
}
