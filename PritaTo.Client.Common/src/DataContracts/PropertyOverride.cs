namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// A property whose value can be selectively overridden.
    /// </summary>
    /// <typeparam name="T">The type of value held by the property.</typeparam>
    public class PropertyOverride<T>
    {
        /// <summary>
        /// Gets or sets the value of the override.
        /// </summary>
        public T Value { get; set; }

    }
}
