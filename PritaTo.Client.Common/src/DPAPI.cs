using System;
using System.Security.Cryptography;
using System.Text;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Windows data protection (ProtectedData) for secrets kept on disk or in the registry.
    /// </summary>
    public static class DPAPI
    {
        public static byte[] Encrypt(byte[] data, DataProtectionScope scope)
        {
            return ProtectedData.Protect(data, null, scope);
        }

        public static byte[] Decrypt(byte[] encryptedData, DataProtectionScope scope)
        {
            return ProtectedData.Unprotect(encryptedData, null, scope);
        }

        /// <summary>
        /// Protects UTF-8 text with the given entropy and returns it as Base64.
        /// </summary>
        public static string EncryptString(string text, DataProtectionScope scope, byte[] entropy)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), entropy, scope));
        }

        /// <summary>
        /// Reverses <see cref="EncryptString"/>; the entropy must be the same.
        /// </summary>
        public static string DecryptString(string encryptedText, DataProtectionScope scope, byte[] entropy)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), entropy, scope));
        }
    }
}
