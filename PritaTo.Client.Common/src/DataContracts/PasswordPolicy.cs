namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes the requirements for valid password strength.
    /// </summary>
    public class PasswordPolicy
    {
        /// <summary>
        /// Gets the minimum number of characters a password must have.
        /// </summary>
        public int MinimumLength { get; set; }

        /// <summary>
        /// Gets the minimum number of characters in a password that must be a digit.
        /// </summary>
        public int MinimumNumbers { get; set; }

        /// <summary>
        /// Gets the minimum number of characters in a password that must be a letter.
        /// </summary>
        public int MinimumLetters { get; set; }

        /// <summary>
        /// Gets the minimum number of characters in a password that must be a neither numeric nor alphabetic.
        /// </summary>
        public int MinimumNonAlphanumeric { get; set; }
    }
}
