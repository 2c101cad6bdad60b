namespace PritaTo.Client.Common.DataContracts
{
    using System.Collections.Generic;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a communication sent to a <see cref="Recipient"/> or <see cref="User"/> other than a <see cref="Message"/>.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// Gets the email address of the sender.
        /// </summary>
        public EmailAddress From { get; set; }

        /// <summary>
        /// Gets list of email addresses recipients to which the notification will be sent.
        /// </summary>
        public List<EmailAddress> To { get; set; }

        /// <summary>
        /// Gets a list of email addresses to Cc on the notification.
        /// </summary>
        public List<EmailAddress> Cc { get; set; }

        /// <summary>
        /// Gets a list of email addresses of recipients to Bcc on the notification.
        /// </summary>
        public List<EmailAddress> Bcc { get; set; }

        /// <summary>
        /// Gets a list of email addresses to display to users in the To field.
        /// </summary>
        public List<EmailAddress> DisplayTo { get; set; }

        /// <summary>
        /// Gets a list of email address to be display to users in the CC field.
        /// </summary>
        public List<EmailAddress> DisplayCc { get; set; }

        /// <summary>
        /// Gets a list of email address to be display to users in the BCC field.
        /// </summary>
        public List<EmailAddress> DisplayBcc { get; set; }

        /// <summary>
        /// Gets the subject of the email notification.
        /// </summary>
        /// <value>The subject of the email notification.</value>
        public string Subject { get; set; }

        /// <summary>
        /// Gets the HTML notification body.
        /// </summary>
        public string BodyHtml { get; set; }

        /// <summary>
        /// Gets the text notification body.
        /// </summary>
        public string BodyPlainText { get; set; }

        /// <summary>
        /// Gets the type of the notification to send.
        /// </summary>
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// Gets any attachments to the notification.
        /// </summary>
        public List<NotificationAttachment> Attachments { get; set; }

        /// <summary>
        /// Gets the ID of the message associated with the notification, if any.
        /// </summary>
        public string PickupID { get; set; }

        /// <summary>
        /// Initializes a new instance of the Notification class, constructing the To, CC and Bcc fields.
        /// </summary>
        public Notification()
        {
            // To, Cc, Bcc and Attachments start empty so recipients can be appended directly.
            this.To = new List<EmailAddress>();
            this.Cc = new List<EmailAddress>();
            this.Bcc = new List<EmailAddress>();
            // DisplayTo, DisplayCc and DisplayBcc are not created here and stay null until
            // assigned.
            this.Attachments = new List<NotificationAttachment>();
        }
    }
}
