namespace PritaTo.Client.Common.OAuth2Client
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;

    /// <summary>
    /// Makes and checks the OAuth 2.0 "state" value: a hash of random entropy (kept by the client) and
    /// optional data, so a redirect not started by this client is rejected.
    /// </summary>
    public class OAuth2ClientAntiForgeryHelper
    {
        /// <summary>
        /// The random value to keep for <see cref="IsValid"/>; never sent.
        /// </summary>
        public string Entropy { get; private set; }

        /// <summary>
        /// The value to send as "state".
        /// </summary>
        public string Hash { get; private set; }

        public void Generate(object data)
        {
            byte[] random = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(random);
            }

            this.Entropy = Convert.ToBase64String(random);
            this.Hash = ComputeHash(this.Entropy, data);
        }

        public bool IsValid(string entropy, string state, object data)
        {
            if (string.IsNullOrEmpty(entropy) || string.IsNullOrEmpty(state))
            {
                return false;
            }

            return string.Equals(ComputeHash(entropy, data), state, StringComparison.Ordinal);
        }

        private static string ComputeHash(string entropy, object data)
        {
            byte[] input = Encoding.UTF8.GetBytes(entropy + JsonConvert.SerializeObject(data));
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(input)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
