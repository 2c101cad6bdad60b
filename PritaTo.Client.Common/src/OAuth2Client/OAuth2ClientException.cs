namespace PritaTo.Client.Common.OAuth2Client
{
    using System;

    /// <summary>
    /// An OAuth 2.0 error: an error reply from the server, or a reply the client cannot use.
    /// </summary>
    [Serializable]
    public class OAuth2ClientException : Exception
    {
        public OAuth2ClientException(string message) : base(message)
        {
        }
    }
}
