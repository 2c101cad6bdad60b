namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Every segment is a reference type and defaults to null, so code reading a segment must check
    /// for null before using it.
    /// </summary>
    public class TemplateSegments
    {
        public PropertyDefinition<TemplateSegment> Header { get; set; }

        public PropertyDefinition<TemplateSegment> Recipients { get; set; }

        public PropertyDefinition<TemplateSegment> RecipientsTo { get; set; }

        public PropertyDefinition<TemplateSegment> RecipientsCc { get; set; }

        public PropertyDefinition<TemplateSegment> RecipientsBcc { get; set; }

        public PropertyDefinition<TemplateSegment> Recipient { get; set; }

        public PropertyDefinition<TemplateSegment> Tip1 { get; set; }

        public PropertyDefinition<TemplateSegment> Tip2 { get; set; }

        public PropertyDefinition<TemplateSegment> Footer { get; set; }

        public PropertyDefinition<TemplateSegment> FooterImage { get; set; }

        public PropertyDefinition<TemplateSegment> ImageEnvelope { get; set; }

        public PropertyDefinition<TemplateSegment> Logo { get; set; }
    }
}
