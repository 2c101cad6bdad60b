namespace PritaTo.Client.Common.DataContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Base class for either a <see cref="User"/> or <see cref="Organization"/> instance.
    /// </summary>
    [KnownType(typeof(User))]
    [KnownType(typeof(Organization))]
    public abstract class Party
    {
        /// <summary>
        /// Gets the unique ID of the party.
        /// </summary>
        public string ID { get; set; }
    }
}
