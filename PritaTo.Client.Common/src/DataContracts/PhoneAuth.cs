namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a method by which an intended user must provide phone verification in order to authenticate.
    /// </summary>
    public class PhoneAuth
    {
        /// <summary>
        /// Gets the reference token corresponding with a <see cref="PhoneAuth"/> intended to be verified.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Gets the code sent for the <see cref="Reference"/> to validate that a user has control
        /// over a phone number.
        /// </summary>
        public string Code { get; set; }
    }
}
