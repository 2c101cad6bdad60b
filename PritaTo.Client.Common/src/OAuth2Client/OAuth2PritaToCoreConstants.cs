namespace PritaTo.Client.Common.OAuth2Client
{
    /// <summary>
    /// Paths of the service's OAuth 2.0 endpoints, appended to the service URL.
    /// </summary>
    public static class OAuth2PritaToCoreConstants
    {
        public const string AuthorizationRequestEndpointPath = "/oauth2/authorize";

        public const string TokenRequestEndpointPath = "/oauth2/token";
    }
}
