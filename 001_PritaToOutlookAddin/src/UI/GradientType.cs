namespace PritaTo.OutlookAddin.UI
{
    /// <summary>
    /// How a GradientPanel fills its background.
    /// </summary>
    public enum GradientType
    {
        None,
        Linear,
        Sunburst,
    }
}
