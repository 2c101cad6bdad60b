namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes an email address of a <see cref="Recipient"/> on a message.
    /// </summary>
    public class EmailAddress
    {
        /// <summary>
        /// Gets or sets the email address of the recipient.
        /// </summary>
        public string Address;

        /// <summary>
        /// Gets or sets the display name provided along with the email address.
        /// </summary>
        public string Name;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailAddress"/> class.
        /// </summary>
        public EmailAddress()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailAddress"/> class.
        /// </summary>
        /// <param name="address">The email address of the recipient.</param>
        public EmailAddress(string address)
        {
            // Name stays null here; only the two-argument constructor sets it.
            this.Address = address;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailAddress"/> class.
        /// </summary>
        /// <param name="address">The email address of the recipient.</param>
        /// <param name="name">The display name provided along with the email address.</param>
        public EmailAddress(string address, string name)
        {
            // Address and Name are public fields, not properties, so serializers and binders that
            // only look at properties will skip them.
            this.Address = address;
            this.Name = name;
        }
    }
}
