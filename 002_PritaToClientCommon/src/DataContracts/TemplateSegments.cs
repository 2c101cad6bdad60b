namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Contains the multipart template segments of various types. Some may be null if they are not applicable.
    /// </summary>
    public class TemplateSegments
    {
        /// <summary>
        /// Gets or sets a header to be included at the beginning of every notification. Null if not applicable or available.
        /// </summary>
        public PropertyDefinition<TemplateSegment> Header { get; set; }

        /// <summary>
        /// Gets or sets a footer to be included at the end of every notification. Null if not applicable or available.
        /// </summary>
        public PropertyDefinition<TemplateSegment> Footer { get; set; }

        /// <summary>
        /// Gets or sets a compliance statement to be included in the standard footer of every notification. Null if not applicable or available.
        /// </summary>
        public PropertyDefinition<TemplateSegment> ComplianceStatement { get; set; }
    }
}
