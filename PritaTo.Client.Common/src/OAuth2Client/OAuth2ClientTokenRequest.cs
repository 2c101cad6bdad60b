namespace PritaTo.Client.Common.OAuth2Client
{
    using System;

    /// <summary>
    /// Exchanges an authorization code for an access token at an OAuth 2.0 token endpoint.
    /// </summary>
    public class OAuth2ClientTokenRequest
    {
        public string TokenEndpointUrl { get; set; }

        public string ClientID { get; set; }

        /// <summary>
        /// POSTs grant_type=authorization_code, code and client_id as a form to the token endpoint.
        /// </summary>
        /// <exception cref="OAuth2ClientException">If the endpoint returns an error or an unusable reply.</exception>
        public OAuth2ClientTokenResponse ExchangeGrantForAccessToken(string code)
        {
            string form = "grant_type=authorization_code"
                + "&code=" + Uri.EscapeDataString(code ?? "")
                + "&client_id=" + Uri.EscapeDataString(this.ClientID ?? "");

            var request = new WebRequestHelper(this.TokenEndpointUrl);
            request.RequestContentType = "application/x-www-form-urlencoded";
            string json = request.Post(form);

            OAuth2ClientTokenResponse response = OAuth2ClientTokenResponse.FromJSON(json);
            if (response.IsError)
            {
                throw new OAuth2ClientException("Token request failed: " + response.Error
                    + (string.IsNullOrEmpty(response.ErrorDescription) ? "" : " (" + response.ErrorDescription + ")"));
            }
            return response;
        }
    }
}
