/*
 * Collects the authorization request settings and turns them into one redirect URL with an escaped
 * query string.
 */
namespace PritaTo.Client.Common.OAuth2Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Builds the URL that sends the browser to an OAuth 2.0 authorization endpoint.
    /// </summary>
    public class OAuth2ClientAuthorizationRequest
    {
        public OAuth2ClientAuthorizationRequest()
        {
            this.Scope = new List<string>();
            this.ExtraParameters = new Dictionary<string, string>();
        }

        public string AuthorizeEndpointUrl { get; set; }

        public string ClientID { get; set; }

        public OAuth2ResponseType ResponseType { get; set; }

        public string State { get; set; }

        public ICollection<string> Scope { get; private set; }

        public IDictionary<string, string> ExtraParameters { get; private set; }

        /// <summary>
        /// Returns AuthorizeEndpointUrl with client_id, response_type, state, scope (space separated) and
        /// the extra parameters in its query string.
        /// </summary>
        public string GetAuthorizationRedirectUrl()
        {
            if (string.IsNullOrEmpty(this.AuthorizeEndpointUrl))
                throw new OAuth2ClientException("AuthorizeEndpointUrl must be set.");
            // Code is the only response type accepted; any other value throws.
            if (this.ResponseType != OAuth2ResponseType.Code)
                throw new OAuth2ClientException("ResponseType must be set.");

            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("client_id", this.ClientID));
            parameters.Add(new KeyValuePair<string, string>("response_type", "code"));
            // An empty state, or an empty scope list, leaves that parameter out.
            if (!string.IsNullOrEmpty(this.State))
                parameters.Add(new KeyValuePair<string, string>("state", this.State));
            if (this.Scope.Count > 0)
                parameters.Add(new KeyValuePair<string, string>("scope", string.Join(" ", this.Scope)));
            // Extra parameters go last and are not checked against the names above, so a repeated
            // name appears twice.
            parameters.AddRange(this.ExtraParameters);

            StringBuilder url = new StringBuilder(this.AuthorizeEndpointUrl);
            // Uses & when the endpoint already has a query: "/authorize?x=1" gives
            // "/authorize?x=1&client_id=...".
            url.Append(this.AuthorizeEndpointUrl.Contains("?") ? '&' : '?');
            // Keys and values are percent-escaped, and a null value becomes empty, so scope "a b"
            // is sent as "a%20b" and a null ClientID as "client_id=".
            url.Append(string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? ""))));
            return url.ToString();
        }
    }
}
