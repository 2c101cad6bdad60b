namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// A reusable component of an email notification template.
    /// </summary>
    public class TemplateSegment
    {
        /// <summary>
        /// Gets the HTML version of the content.
        /// </summary>
        public string Html { get; set; }

        /// <summary>
        /// Gets the plain text version of the content.
        /// </summary>
        public string PlainText { get; set; }

        /// <summary>
        /// A byte array containing inline attachments to be embedded in <see cref="Html"/>, if applicable.
        /// </summary>
        public byte[] Image { get; set; }
    }
}
