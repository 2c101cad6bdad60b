namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes the billing information for an organization's account.
    /// </summary>
    public class BillingInformation
    {
        /// <summary>
        /// Gets or sets the name associated with an organization's account.
        /// </summary>
        public string OrganizationName { get; set; }

        /// <summary>
        /// Gets or sets the credit card information associated with an organization's account.
        /// </summary>
        public CreditCard CreditCard { get; set; }

        /// <summary>
        /// Gets or sets the address associated with an organization's account.
        /// </summary>
        public PostalAddress BillingAddress { get; set; }

        /// <summary>
        /// Gets or sets the phone number associated with an organization's account.
        /// </summary>
        public string BillingPhone { get; set; }
    }
}
