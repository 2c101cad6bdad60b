namespace PritaTo.Client.Common.DataContracts
{
    using System.Collections.Generic;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes the requirements for valid phone numbers.
    /// </summary>
    public class PhoneNumberPolicy
    {
        /// <summary>
        /// Gets the methods by which a phone number can be verified. At least one must by supported.
        /// </summary>
        public List<PhoneVerificationMethod> VerificationMethods { get; set; }
    }
}
