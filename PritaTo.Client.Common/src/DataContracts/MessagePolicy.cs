namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// A collection of policies and settings that define how a <see cref="Message"/> object is constructed.
    /// </summary>
    public class MessagePolicy
    {
        /// <summary>
        /// Gets the unique ID of the policy.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets the name of this policy.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets a value indicating whether this policy template should be copied when an organization is created.
        /// </summary>
        public bool? IsDefault { get; set; }

        /// <summary>
        /// Gets a value indicating the override order of policies.
        /// </summary>
        public int? SortOrder { get; set; }

        /// <summary>
        /// Gets the label for the message policy that is displayed to users.
        /// </summary>
        public PropertyOverride<string> LabelDefault { get; set; }

        /// <summary>
        /// Gets the label for the message policy that is displayed to users of the Outlook add-in specifically.
        /// If clients other than the add-in querry this value, they should use the <see cref="LabelDefault"/> property.
        /// </summary>
        public PropertyOverride<string> LabelOutlookAddin { get; set; }

        /// <summary>
        /// Gets the ID of the icon displayed to users to identify this policy.
        /// </summary>
        public string IconID { get; set; }

        /// <summary>
        /// Gets a value indicating whether a user may compose a message with secure content in the message body.
        /// If not, the message must contain Attachments to be considered valid.
        /// </summary>
        /// <remarks>
        /// <para>A message must not contain Body or Attachments if inlineAttachmentAllowed and fileAttachmentAllowed are both false.</para>
        /// </remarks>
        public PropertyDefinition<bool> AllowInlineAttachment { get; set; }

        /// <summary>
        /// Gets a value indicating whether a user may compose a message with Attachments.
        /// If not, the message must contain secure content in the message body to be considered valid.
        /// </summary>
        /// <remarks>
        /// <para>A message must not contain Body or Attachments if inlineAttachmentAllowed and fileAttachmentAllowed are both false.</para>
        /// </remarks>
        public PropertyDefinition<bool> AllowFileAttachment { get; set; }

        /// <summary>
        /// Gets a value indicating whether a UI client should protect the Subject of a Message
        /// when it is sent to a recipient over standard SMTP.
        /// </summary>
        public PropertyDefinition<bool> EncryptSubject { get; set; }

        /// <summary>
        /// Gets the text a UI will use as the encrypted subject, if present.
        /// </summary>
        public PropertyDefinition<string> EncryptedSubjectText { get; set; }

        /// <summary>
        /// Gets the default authentication method for a <see cref="Recipient"/> object.
        /// </summary>
        public PropertyDefinition<RecipientAuthMethod> RecipientAuthMethod { get; set; }

        /// <summary>
        /// Gets the question a <see cref="Recipient"/> will be asked to make the <see cref="Message"/> visible under Shared-Secret Security.
        /// A <see cref="Recipient"/> should only be asked to provide an answer to the question corresponding to the <see cref="RecipientAuthMethod"/>
        /// of the message.  Ignored if a <see cref="Recipient"/> has a <see cref="RecipientAuthMethod"/> explicitly set.
        /// </summary>
        public PropertyDefinition<string> Question { get; set; }

        /// <summary>
        /// Gets the enforced password policy the <see cref="User"/> is required to abide by when setting 
        /// the <see cref="PasswordAuth.Password"/> for a Message Recipient.  Ignored if a <see cref="Recipient"/> has a 
        /// <see cref="RecipientAuthMethod"/> explicitly set.
        /// </summary>
        public PropertyDefinition<PasswordPolicy> SharedSecretAnswerComplexity { get; set; }

        /// <summary>
        /// Gets the <see cref="TimeSpan"/> the message is resolvable before automatic revocation. Limited to 180 days.
        /// Must be positive or zero - only specify a value of 0 in the context of revocation, otherwise it will be rejected.
        /// </summary>
        public PropertyDefinition<TimeSpan> Expiration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a message with an empty NotifyOnReceipt setting and a NotifyOnNonReceipt timespan
        /// will default to true or false for NotifyOnReceipt.
        /// </summary>
        public PropertyDefinition<bool> ReceiptNotification { get; set; }

        /// <summary>
        /// Gets the size of an attachment in bytes beyond which it will be uploaded to storage instead of sent with the body of the
        /// message.  A zero value will cause all attachments to be transferred this way.
        /// </summary>
        public PropertyDefinition<long> LargeAttachmentThreshold { get; set; }

        /// <summary>
        /// Gets the time after a specified pickup date that message events older than this are retained.
        /// </summary>
        public PropertyDefinition<TimeSpan> PickupRetention { get; set; }

        /// <summary>
        /// Gets the maximum allowed total size in bytes of all Attachments and the message body, including encryption overhead.
        /// </summary>
        public PropertyDefinition<long> MaxAttachmentSize { get; set; }

        /// <summary>
        /// Gets the default size in bytes of upload transaction chunks.  
        /// Clients may transmit chunks smaller or larger than this value depending on technological limitations.
        /// </summary>
        public PropertyDefinition<int> UploadChunkSize { get; set; }

        /// <summary>
        /// Gets the organizations whose users can act as potential message recipients.
        /// </summary>
        public PropertyDefinition<int> PermittedRecipientOrganizations { get; set; }
    }
}
