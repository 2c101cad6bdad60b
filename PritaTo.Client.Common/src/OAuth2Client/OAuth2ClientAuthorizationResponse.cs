/*
 * Parses the redirect URL's query into a dictionary and turns it into a code and a state, throwing
 * on an error reply or a missing code.
 */
namespace PritaTo.Client.Common.OAuth2Client
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Reads the authorization grant from the URL the authorization endpoint redirected to.
    /// </summary>
    public class OAuth2ClientAuthorizationResponse
    {
        /// <exception cref="OAuth2ClientException">If the URL carries an error, or no code.</exception>
        public OAuth2ClientAuthorizationResponse(string url)
        {
            var query = ParseQuery(url);
            string value;

            // The error check comes first, so an error reply throws even if it also carries a
            // code.
            if (query.TryGetValue("error", out value) && !string.IsNullOrEmpty(value))
            {
                string description;
                query.TryGetValue("error_description", out description);
                throw new OAuth2ClientException("Authorization failed: " + value + (string.IsNullOrEmpty(description) ? "" : " (" + description + ")"));
            }

            query.TryGetValue("code", out value);
            if (string.IsNullOrEmpty(value))
                throw new OAuth2ClientException("code was not returned in response.");
            this.Code = value;

            // State is null when the reply has none; it is stored as received and is not checked
            // here.
            query.TryGetValue("state", out value);
            this.State = value;
        }

        public string Code { get; private set; }

        public string State { get; private set; }

        private static Dictionary<string, string> ParseQuery(string url)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            // A URL without '?' gives an empty dictionary, which ends in the missing-code
            // exception.
            int qmark = url.IndexOf('?');
            if (qmark == -1)
                return result;

            string query = url.Substring(qmark + 1);
            int hash = query.IndexOf('#');
            if (hash != -1)
                query = query.Substring(0, hash);

            // Anything after '#' is already dropped. Keys are case-sensitive, a pair without '='
            // maps to an empty value, and a repeated key keeps its last value.
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq == -1 ? pair : pair.Substring(0, eq);
                string val = eq == -1 ? "" : pair.Substring(eq + 1);
                result[Decode(key)] = Decode(val);
            }
            return result;
        }

        private static string Decode(string s)
        {
            // Turning + into a space before unescaping keeps an escaped plus, so "a+b%2Bc" becomes
            // "a b+c".
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
