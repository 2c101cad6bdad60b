namespace PritaTo.Client.Common.DataContracts
{
    using System.Linq;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes an email message from an organization notifying a user of an upcoming account registration with them.
    /// </summary>
    public class Invitation : Message
    {
        /// <summary>
        /// Gets or sets the organization to which the recipient is invited.
        /// </summary>
        public Organization TargetOrganization { get; set; }

        /// <summary>
        /// Gets or sets the registration status of the invited recipient.
        /// </summary>
        public InvitationStatus InvitationStatus { get; set; }
    }
}
