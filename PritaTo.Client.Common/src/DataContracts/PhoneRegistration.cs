namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes a phone number or number to associate with an account and whether they're linked.
    /// </summary>
    public class PhoneRegistration
    {
        /// <summary>
        /// Gets or sets a value indicating whether the phone number is the primary number of an object.
        /// </summary>
        public bool Primary { get; set; }

        /// <summary>
        /// Gets or sets the phone number to associate.
        /// </summary>
        public PhoneNumber PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the verification code, if applicable, to prove that the user has control of <see cref="PhoneNumber"/>.
        /// </summary>
        public PhoneAuth PhoneVerification { get; set; }
    }
}
