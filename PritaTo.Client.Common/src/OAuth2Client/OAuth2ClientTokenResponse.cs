namespace PritaTo.Client.Common.OAuth2Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds one reply from an OAuth 2.0 token endpoint: either the tokens or the error fields,
    /// never both.
    /// </summary>
    public class OAuth2ClientTokenResponse
    {
        /// <summary>
        /// An access token which can be used to access restricted resources.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Identifies the type of the token and also any rules it carries.
        /// </summary>
        public string TokenType { get; set; }

        /// <summary>
        /// The time until the <see cref="AccessToken"/> expires.
        /// </summary>
        public TimeSpan ExpiresIn { get; set; }

        /// <summary>
        /// An optional refresh token which can be used to request new access tokens using the same authorization grant.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets a value indicating whether an error was returned in this response.
        /// </summary>
        public bool IsError { get { return !string.IsNullOrEmpty(this.Error); } }

        /// <summary>
        ///  A single ASCII error code.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// A human-readable explanation of the error. It is intended for a developer to understand the error and should not be displayed to endusers.
        /// </summary>
        public string ErrorDescription { get; set; }

        /// <summary>
        /// A URI identifying a human-readable webpage with information about the error.
        /// </summary>
        public string ErrorUri { get; set; }

        /// <summary>
        /// Parses a JSON access token response. If the JSON response contains an error message a new <see cref="OAuth2ClientTokenResponse"/> will be
        /// created and the various error properties populated but an exception will not be thrown.  Any other processing error will result in an 
        /// <see cref="OAuth2ClientException"/> being thrown.
        /// </summary>
        /// <param name="json">The JSON-formatted token response returned from the token endpoint.</param>
        /// <returns>A new <see cref="OAuth2ClientTokenResponse"/> object containing the tokens and additional information returned from the 
        /// token endpoint.</returns>
        /// <exception cref="OAuth2ClientException">If unable to parse the response from the token endpoint.</exception>
        public static OAuth2ClientTokenResponse FromJSON(string json)
        {
            // Parsing runs on a new instance so a failed parse never returns a half-filled object.
            var response = new OAuth2ClientTokenResponse();
            response.ParseJSON(json);
            return response;
        } 

        private void ParseJSON(string json)
        {
            // A JSON null literal deserializes to null here, and is rejected below like any
            // unreadable reply.
            Dictionary<string, object> tokens;
            try
            {
                tokens = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            }
            catch (JsonException)
            {
                throw new OAuth2ClientException("Unable to parse the token endpoint response.");
            }
            if (tokens == null)
                throw new OAuth2ClientException("Unable to parse the token endpoint response.");

            object value;
            // An error field that is present but empty leaves IsError false, and parsing goes on
            // as for a success.
            if (tokens.TryGetValue("error", out value) && value != null)
                this.Error = value.ToString();

            // Error replies return early, so required fields are checked only on success, and an
            // error never throws.
            if (this.IsError)
            {
                if (tokens.TryGetValue("error_description", out value) && value != null)
                    this.ErrorDescription = value.ToString();
                if (tokens.TryGetValue("error_uri", out value) && value != null)
                    this.ErrorUri = value.ToString();
                return;
            }

            // An access token is required and must not be empty.
            if (tokens.TryGetValue("access_token", out value) && value != null)
                this.AccessToken = value.ToString();
            // A missing, null or empty access_token throws.
            if (string.IsNullOrEmpty(this.AccessToken))
                throw new OAuth2ClientException("access_token was not returned in response.");

            // A token type is required and must not be empty.
            if (tokens.TryGetValue("token_type", out value) && value != null)
                this.TokenType = value.ToString();
            // The token type is stored as sent; its value is not checked.
            if (string.IsNullOrEmpty(this.TokenType))
                throw new OAuth2ClientException("token_type was not returned in response.");

            // The expires_in value is optional but if available will be converted to TimeSpan.
            if (tokens.TryGetValue("expires_in", out value) && value != null)
            {
                // Convert.ToInt32 accepts a numeric string or a JSON integer; text that is not a
                // number throws FormatException and values beyond int range throw
                // OverflowException, neither wrapped as OAuth2ClientException. "3600" gives one
                // hour.
                int expiresIn = Convert.ToInt32(value);
                // When expires_in is absent ExpiresIn stays TimeSpan.Zero, which cannot be told
                // apart from an explicit 0.
                this.ExpiresIn = TimeSpan.FromSeconds(expiresIn);
            }

            // The refresh_token is optional but if returned we record it.
            if (tokens.TryGetValue("refresh_token", out value) && value != null)
                this.RefreshToken = value.ToString();
        }

    }
}
