namespace PritaTo.Client.Common.DataContracts
{
    using System.Linq;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a user proving knowledge of a secret security answer or password.
    /// </summary>
    public class PasswordAuth
    {
        /// <summary>
        /// Gets the user-supplied password security question.
        /// </summary>
        public string Question { get; set; }

        /// <summary>
        /// Gets the hashing scheme used with the plaintext <see cref="Password"/> to derive <see cref="Hash"/>.
        /// </summary>
        public PasswordHashType HashType;

        /// <summary>
        /// Gets the plaintext password or answer.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets the transformed password/answer derived from <see cref="Password"/> based on <see cref="HashType"/>.
        /// </summary>
        public byte[] Hash;
    }
}
