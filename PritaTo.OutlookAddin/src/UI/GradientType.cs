namespace PritaTo.OutlookAddin.UI
{
    /// <summary>
    /// How a GradientPanel fills its background; the default (0) is a flat fill.
    /// </summary>
    public enum GradientType
    {
        Linear = 1,
        Sunburst,
    }
}
