namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a message sent out of band to a <see cref="User"/>.
    /// </summary>
    public class Alert
    {
        /// <summary>
        /// Gets the ID identifying the alert.
        /// </summary>
        public AlertID AlertID { get; set; }

        /// <summary>
        /// Gets the importance of the alert.
        /// </summary>
        public AlertLevel Level { get; set; }

        /// <summary>
        /// Gets the localized content of the alert.
        /// </summary>
        public string Message { get; set; }
    }
}
