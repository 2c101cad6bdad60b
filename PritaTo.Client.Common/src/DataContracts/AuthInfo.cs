namespace PritaTo.Client.Common.DataContracts
{
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes information about a <see cref="User"/>, which if valid can establish a <see cref="Session"/> with the service.
    /// </summary>
    public class AuthInfo
    {
        /// <summary>
        /// Gets a value indicating whether this device is private and the user can maintain a session after logging out of Windows.
        /// </summary>
        public bool? PrivateComputer { get; set; }

        /// <summary>
        /// Gets the email address of the user to authenticate.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets credentials for authenticating a user with a password.
        /// </summary>
        public PasswordAuth Password { get; set; }

        /// <summary>
        /// Gets credentials for authenticating an application via HTTP Basic Authentication.
        /// </summary>
        /// <remarks>
        /// <para>This shall always be sent in the Authorization header instead of in the <see cref="AuthInfo"/> object.</para> 
        /// </remarks>
        public string APIKey { get; set; }

        /// <summary>
        /// Gets the user account to impersonate under the authenticating context.
        /// </summary>
        public string ImpersonateUsername { get; set; }

        /// <summary>
        /// Gets credentials for authenticating a user by phone verification.
        /// </summary>
        public PhoneAuth PhoneVerification { get; set; }
        
        /// <summary>
        /// Gets information about a session with the service.
        /// </summary>
        public Session Session { get; set; }

        /// <summary>
        /// Gets a SAML 2.0 assertion that validates the identity of the principal.
        /// </summary>
        public string SingleSignOnToken { get; set; }
    }
}
