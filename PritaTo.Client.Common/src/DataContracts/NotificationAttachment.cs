namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes an file attached to a <see cref="Message"/> notification.
    /// </summary>
    public class NotificationAttachment
    {
        /// <summary>
        /// Gets the nullable filename of the attachment (not the path to the file).
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the identifier by which this attachment can be referenced in the body of the notification using the syntax
        /// <c>src="cid:ATTACHMENT_ID"</c> where <c>ATTACHMENT_ID</c> is the value of this property.
        /// </summary>
        public string ContentID { get; set; }

        /// <summary>
        /// Gets the unencrypted content of the file.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// Gets the mime-type of the attachment.
        /// </summary>
        public string MimeType { get; set; }
    }
}
