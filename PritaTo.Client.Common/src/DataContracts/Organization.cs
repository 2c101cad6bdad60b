namespace PritaTo.Client.Common.DataContracts
{
    using System;

    /// <summary>
    /// Describes a group of <see cref="User"/> objects that share common attributes or policies.
    /// </summary>
    public class Organization : Party
    {
        /// <summary>
        /// Gets the display name of the organization.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets a value indicating whether the name of the organization is hidden.
        /// </summary>
        public bool HideName { get; set; }

        /// <summary>
        /// Gets the expiration date and time of the subscription of the organization.
        /// </summary>
        /// <value>The expiration date and time of the organization.</value>
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets the parent tenant identifier.
        /// </summary>
        public string Parent { get; set; }
    }
}
