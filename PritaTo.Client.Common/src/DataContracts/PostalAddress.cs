namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes a physical address of a user or organization.
    /// </summary>
    public class PostalAddress
    {
        /// <summary>
        /// Gets or sets the street address line.
        /// </summary>
        public string Line1 { get; set; }

        /// <summary>
        /// Gets or sets the apartment, floor, or building line.
        /// </summary>
        public string Line2 { get; set; }

        /// <summary>
        /// Gets or sets the city component.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the state, territory, or province component.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets the country component.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets the ISO postal code or zip code.
        /// </summary>
        public string PostalCode { get; set; }
    }
}
