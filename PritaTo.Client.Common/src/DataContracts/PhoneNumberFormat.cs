namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes the formatting requirements phone numbers must comply with.
    /// </summary>
    public class PhoneNumberFormat
    {
        /// <summary>
        /// Gets or sets the human-readable country name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the country code associate with this format.
        /// </summary>
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets or sets the minimum length phone number string associated with the country code.
        /// </summary>
        public int MinLength { get; set; }

        /// <summary>
        /// Gets or sets the maximum length phone number string associated with the country code.
        /// </summary>
        public int MaxLength { get; set; }
    }
}
