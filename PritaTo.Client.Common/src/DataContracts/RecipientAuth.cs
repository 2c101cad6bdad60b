namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a method by which an intended <see cref="Recipient"/> must provide authentication in order
    /// to view the contents of a <see cref="Message"/>.
    /// </summary>
    public class RecipientAuth
    {
        /// <summary>
        /// Gets the method used to authenticate the recipient.
        /// </summary>
        /// <remarks>
        /// <para>May be omitted or null if <see cref="PhoneNumber"/> or <see cref="SharedSecret"/> is set.</para>
        /// </remarks>
        public RecipientAuthMethod? Method { get; set; }

        /// <summary>
        /// Gets the shared secret credentials for a <see cref="Recipient"/>.
        /// </summary>
        public PasswordAuth SharedSecret { get; set; }

        /// <summary>
        /// Gets the phone number credentials for a <see cref="Recipient"/>
        /// </summary>
        public PhoneNumber PhoneNumber { get; set; }
    }
}
