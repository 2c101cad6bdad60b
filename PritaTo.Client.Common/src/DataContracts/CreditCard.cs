namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes the credit card information associated with an account.
    /// </summary>
    public class CreditCard
    {
        /// <summary>
        /// Gets or sets the name associated with the credit card.
        /// </summary>
        public string CardholderName { get; set; }

        /// <summary>
        /// Gets or sets the type of the credit card.
        /// </summary>
        public CreditCardType CardType { get; set; }

        /// <summary>
        /// Gets or sets the credit card number.
        /// </summary>
        public string CardNumber { get; set; }

        /// <summary>
        /// Gets or sets the numeric month of the card expiration date.
        /// </summary>
        public int CardExpirationMonth { get; set; }

        /// <summary>
        /// Gets or sets the year with the century of the card expiration date.
        /// </summary>
        public int CardExpirationYear { get; set; }
    }
}
