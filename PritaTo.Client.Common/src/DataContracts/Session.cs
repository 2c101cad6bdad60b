namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Linq;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes the authentication steps completed and parameters needed to maintain a session.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Gets the ticket to authenticate the Client with the service on a subsequent request.
        /// </summary>
        public byte[] Ticket { get; set; }

        /// <summary>
        /// Gets user name of the authenticated user.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets a timestamp of when the session is no longer valid.
        /// </summary>
        public DateTime ExpiresOn { get; set; }

        /// <summary>
        /// Gets a value indicating whether the session should be maintained on the logged-in device after Windows
        /// has been logged out or the machine restarted.
        /// </summary>
        public bool Persistent { get; set; }

        /// <summary>
        /// Gets the authentication methods completed by a new session whether they were persisted
        /// from the previous session or completed in the request.
        /// </summary>
        public AuthenticationMethod[] AuthenticationMethods { get; set; }

        /// <summary>
        /// Gets a list of messages IDs for which downloads have been authorized, if pickup authorization's in place.
        /// </summary>
        public string[] AuthorizedPickupIDs { get; set; }

        /// <summary>
        /// Gets the roles of the authenticated user.
        /// </summary>
        public UserRole[] Roles { get; set; }
    }
}
