namespace PritaTo.Client.Common.OAuth2Client
{
    /// <summary>
    /// How this client identifies itself to the token service, and where the authorization grant comes back
    /// (a path appended to the service URL).
    /// </summary>
    public static class OAuth2ClientConstants
    {
        public const string ClientID = "pritato-client";

        public const string AuthorizationGrantResponseUrlPath = "/oauth2/callback";
    }
}
