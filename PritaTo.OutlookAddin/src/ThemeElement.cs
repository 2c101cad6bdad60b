namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// The parts of an add-in control that take their colour from the theme.
    /// </summary>
    public enum ThemeElement
    {
        Background,
        Label,
        Text,
        TextHover,
        Separator,
        SelectedBackground,
        SelectedText,
        MessageBarBackground,
        MessageBarText,
        MessageBarHighlight,
        MessageBarHighlighText,
        MessageBarBorder,
    }
}
