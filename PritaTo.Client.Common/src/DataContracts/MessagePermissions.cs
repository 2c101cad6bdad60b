namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes the operations a <see cref="User"/> has permission to invoke against a <see cref="Message"/> object.
    /// </summary>
    public class MessagePermissions
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to obtain the <see cref="Message.EncryptionKey"/> 
        /// for the message.
        /// </summary>
        public bool Key { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to retrieve the protected body and attachments of the message.
        /// </summary>
        public bool Content { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to retrieve and modify the recipient list.
        /// </summary>
        public bool Recipients { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to retrieve and modify the BCC recipient list.
        /// </summary>
        public bool BccRecipients { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to retrieve and modify the
        /// recipient-specific message preferences.
        /// </summary>
        public bool RecipientOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to retrieve or modify the message subject.
        /// </summary>
        public bool Subject { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to revoke the message.
        /// </summary>
        public bool RevokeMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to revoke recipients.  
        /// </summary>
        public bool RevokeRecipient { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to view the raw message log.
        /// </summary>
        public bool MessageLog { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is permitted to resend the message.
        /// </summary>
        public bool Resend { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the User is permitted to reply to the message.
        /// </summary>
        public bool Reply { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the User is permitted to reply to all of the message's recipients.
        /// </summary>
        public bool ReplyAll { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the User is permitted to forward the message.
        /// </summary>
        public bool Forward { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the User is permitted to brand the landing page as a sender for this message.
        /// </summary>
        public bool SenderBranding { get; set; }

        /// <summary>
        /// Gets the values for a message whose permissions are not available (new message).
        /// </summary>
        public static readonly MessagePermissions None = new MessagePermissions();

        /// <summary>
        /// Gets the values for a message where all operations on the message are available.
        /// </summary>
        public static readonly MessagePermissions All = new MessagePermissions
        {
            Key = true,
            Content = true,
            Recipients = true,
            BccRecipients = true,
            RecipientOptions = true,
            Subject = true,
            RevokeMessage = true,
            RevokeRecipient = true,
            MessageLog = true,
            Resend = true,
            Reply = true,
            ReplyAll = true,
            Forward = true,
        };

        /// <summary>
        /// Gets the values for a message where only pure metadata is visible.
        /// </summary>
        public static readonly MessagePermissions UnauthenticatedUser = new MessagePermissions()
        {
            Key = false,
            Content = false,
            MessageLog = false,
            Subject = true,
            Recipients = true,
            SenderBranding = true
        };
    }
}
