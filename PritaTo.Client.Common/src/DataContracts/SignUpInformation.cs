namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes an account to be created with the service.
    /// </summary>
    public class SignUpInformation
    {
        /// <summary>
        /// Gets or sets the first name of the user.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name of the user.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets a contact phone number of the user.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the company associated with the user.
        /// </summary>
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the type of service plan for the organization.
        /// </summary>
        public PlanType Plan { get; set; }
    }
}
