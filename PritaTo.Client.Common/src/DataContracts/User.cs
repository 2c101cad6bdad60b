namespace PritaTo.Client.Common.DataContracts
{
    /// <summary>
    /// Describes a person with an account, or a recipient known only by email address.
    /// </summary>
    public class User : Party
    {
        /// <summary>
        /// Gets the email address of the user.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets the display name of the user.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the name the user signs in with.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets the organization the user belongs to, if any.
        /// </summary>
        public Organization Organization { get; set; }
    }
}
