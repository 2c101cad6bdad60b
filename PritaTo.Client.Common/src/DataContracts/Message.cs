namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes an email message.
    /// </summary>
    [KnownType(typeof(Invitation))]
    public class Message
    {
        /// <summary>
        /// Initializes a new instance of the Message class with no members filled in.
        /// </summary>
        public Message()
        {
            // All three lists start empty rather than null, so callers can add recipients,
            // attachments and sender methods at once; deserialization may still replace them with
            // null if the payload omits them.
            this.Recipients = new List<Recipient>();
            // Attachment indexes are zero-based positions within this list.
            this.Attachments = new List<Attachment>();
            // SenderAuthenticationMethods lists the methods that must have been established for
            // the sender before the message can be created.
            this.SenderAuthenticationMethods = new List<AuthenticationMethod>();
        }

        /// <summary>
        /// Gets a unique ID of the message.
        /// </summary>
        /// <value>The ID of the message.</value>
        /// <remarks>
        /// Clients shall ignore any value set at the time of creation.
        /// </remarks>
        public string ID { get; set; }

        /// <summary>
        /// Gets a unique ID for an message clients use to distinguish messages.
        /// Different messages may share a PickupID but have different ID properties.
        /// </summary>
        public string PickupID { get; set; }

        /// <summary>
        /// Gets the unique ID of the message this message is the full or partial copy of.
        /// </summary>
        public string OriginalPickupID { get; set; }

        /// <summary>
        /// Gets the action the user has directed the client to perform on the message.
        /// </summary>
        public MessageAction MessageAction { get; set; }

        /// <summary>
        /// Gets the ID of the <see cref="MessagePolicy"/> in-force for the message.
        /// </summary>
        public string MessagePolicyID { get; set; }

        /// <summary>
        /// Gets the contact info of the user who composed the message.
        /// </summary>
        public User From { get; set; }

        /// <summary>
        /// Gets the user on whose behalf the message was composed.
        /// </summary>
        public User OnBehalfOf { get; set; }

        /// <summary>
        /// Gets or sets list of recipients the message will be sent to.
        /// </summary>
        public List<Recipient> Recipients { get; set; }

        /// <summary>
        /// Gets the subject of the email message.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets the message body.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Gets the format of the message body.
        /// </summary>
        public ContentFormat? BodyFormat { get; set; }

        /// <summary>
        /// Gets a value indicating the message sent date and time.
        /// </summary>
        /// <returns>A nullable DateTime object containing the date and time that the message was sent.</returns>
        public DateTime? Sent { get; set; }

        /// <summary>
        /// Gets the encrypted package download for recipients who received the message via SMTP.
        /// </summary>
        public byte[] PackageBody { get; set; }

        /// <summary>
        /// Gets the file name of the local copy of the <see cref="Message"/> package.
        /// </summary>
        /// <remarks>
        /// <para>This method is no longer in use and only exists for pre-3.3 compatibility.</para>
        /// </remarks>
        [Deprecated("Only for pre-3.3 compatibility.")]
        public String PackageFileName { get; set; }

        /// <summary>
        /// Gets a list of attachments contained in the message.
        /// </summary>
        public List<Attachment> Attachments { get; set; }

        /// <summary>
        /// Gets a value indicating the length of time after the message is sent that it will self-destruct.
        /// </summary>
        /// <returns>A nullable TimeSpan object containing the TTL in seconds that it takes for the message to expire.</returns>
        public TimeSpan? Expiration { get; set; }
        
        /// <summary>
        /// Gets the minimum length of time the message remains viewable.
        /// </summary>
        public TimeSpan? MinTimeViewable { get; set; }

        /// <summary>
        /// Gets the status flags of the message.
        /// </summary>
        /// <returns>A nullable MessageStatus flag containing a binary message status value in a bit mask.</returns>
        public MessageStatus? Status { get; set; }

        /// <summary>
        /// Gets the format of the message package.
        /// </summary>
        public PackageFormat? PackageFormat { get; set; }

        /// <summary>
        /// Gets the encryption scheme used to protect the message.
        /// </summary>
        public EncryptionScheme? EncryptionScheme { get; set; }

        /// <summary>
        /// Gets the encryption key of the message.
        /// <para>
        /// The key must not be stored or logged anywhere in plaintext form.
        /// </para>
        /// </summary>
        public byte[] EncryptionKey { get; set; }

        /// <summary>
        /// Gets the list of authentication methods which MUST have been established for an <see cref="Organization"/>
        /// or identity provider user in order to create a message.
        /// </summary>
        public List<AuthenticationMethod> SenderAuthenticationMethods { get; set; }

        /// <summary>
        /// Gets a value indicating whether the message should be handled normally or like a <see cref="Invitation"/>.
        /// </summary>
        public MessageType? MessageType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the message was viewed by the <see cref="Session.Username"/>.
        /// </summary>
        public bool? Unread { get; set; }
    }
}
