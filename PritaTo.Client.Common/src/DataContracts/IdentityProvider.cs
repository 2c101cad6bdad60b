namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes an external identity provider.
    /// </summary>
    public class IdentityProvider
    {
        /// <summary>
        /// Gets or sets the ID of the identity provider.
        /// </summary>
        public string ID { get; set; }
    }
}
