namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// A collection of policies detailing billing units and rates per item.
    /// </summary>
    public class PricingPolicy
    {
        /// <summary>
        /// Gets the amount of money per unit of timespan message data transfer.
        /// </summary>
        public PropertyDefinition<decimal> BaseUnit { get; set; }
    }
}
