namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Contains the multipart template segments of various types. Some may be null if they are not applicable.
    /// Every segment is a reference type and defaults to null, so code reading a segment must check
    /// for null before using it.
    /// </summary>
    public class TemplateSegments
    {
        /// <summary>
        /// Gets or sets a header to be included at the beginning of every notification. Null if not applicable or available.
        /// </summary>
        public PropertyDefinition<TemplateSegment> Header { get; set; }

        public PropertyDefinition<TemplateSegment> Recipients { get; set; }

        public PropertyDefinition<TemplateSegment> RecipientsTo { get; set; }

        public PropertyDefinition<TemplateSegment> RecipientsCc { get; set; }

        public PropertyDefinition<TemplateSegment> RecipientsBcc { get; set; }

        public PropertyDefinition<TemplateSegment> Recipient { get; set; }

        public PropertyDefinition<TemplateSegment> Tip1 { get; set; }

        public PropertyDefinition<TemplateSegment> Tip2 { get; set; }

        /// <summary>
        /// Gets or sets a footer to be included at the end of every notification. Null if not applicable or available.
        /// </summary>
        public PropertyDefinition<TemplateSegment> Footer { get; set; }

        public PropertyDefinition<TemplateSegment> FooterImage { get; set; }

        public PropertyDefinition<TemplateSegment> ImageEnvelope { get; set; }

        public PropertyDefinition<TemplateSegment> Logo { get; set; }

        /// <summary>
        /// Gets or sets a compliance statement to be included in the standard footer of every notification. Null if not applicable or available.
        /// </summary>
        public PropertyDefinition<TemplateSegment> ComplianceStatement { get; set; }
    }
}
