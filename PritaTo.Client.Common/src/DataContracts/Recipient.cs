namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes an email address to which a <see cref="Message"/> has been addressed.
    /// </summary>
    public class Recipient
    {
        /// <summary>
        /// Gets the type of recipient to which the address applies.
        /// </summary>
        public RecipientType RecipientType { get; set; }

        /// <summary>
        /// Gets the email address of the recipient.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets the display name, or real name, of the recipient as provided to an online environment or indicated by the sending client.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets a value indicating whether the sender wants to be notified when the recipient picks up the message.
        /// </summary>
        /// <remarks>
        /// <para>May be omitted to use the value from the Active Message Policy of the system</para>
        /// </remarks>
        public bool? NotifyOnReceipt { get; set; }

        /// <summary>
        /// Gets the length of time a message must be left unread in order for a notification
        /// to be triggered stating that the message hasn't been picked up by recipient.
        /// </summary>
        /// <remarks>
        /// <para>May be omitted to use the value from the Active Message Policy of the system</para>
        /// </remarks>
        public TimeSpan? NotifyOnNonReceipt { get; set; }

        /// <summary>
        /// Gets or sets the method set in which the recipient may provide authentication in order to decrypt the message.
        /// </summary>
        [Deprecated("Use RequiredAuth collection instead.")]
        public RecipientAuthMethod? RequiredAuthMethod { get; set; }

        /// <summary>
        /// Gets or sets the shared secret the recipient may use in order to decrypt the message.
        /// </summary>
        [Deprecated("Use RequiredAuth collection instead.")]
        public PasswordAuth SharedSecret { get; set; }

        /// <summary>
        /// Gets or sets the phone number it that can be used to receive a decryption code in order to decrypt the message.
        /// </summary>
        [Deprecated("Use RequiredAuth collection instead.")]
        public PhoneNumber PhoneNumber { get; set; }
        
        /// <summary>
        /// Gets the list of authentication methods and associated credentials this recpient requires in order to open the message.
        /// </summary>
        public List<RecipientAuth> AuthMethods { get; set; }

        /// <summary>
        /// Gets the security status of this recipient.
        /// </summary>
        public RecipientStatus Status { get; set; }

        /// <summary>
        /// Gets the date and time of the security status of this recipient.
        /// </summary>
        public DateTime? StatusDateTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether email address of the recipient is to be added into the Cache.
        /// </summary>
        public bool AddToCache { get; set; }
    }
}
