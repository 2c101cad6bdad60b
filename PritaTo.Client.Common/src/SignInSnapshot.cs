/*
 * Keeps a session blob, the session expiry and a signature string built from the account's
 * signed-in flag, email and server URL. NeedsRecheck compares a later blob and the current time
 * against the snapshot, and ShowsDifferentlyThan compares the signatures of two snapshots.
 */
using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Immutable snapshot of an account's sign-in state, used to tell when the
    /// session blob or the displayed sign-in details have changed.
    /// </summary>
    public sealed class SignInSnapshot
    {
        /// <summary>
        /// None has a null blob, so any non-null blob passed to its NeedsRecheck differs from it.
        /// Its MinValue expiry turns the expiry check off.
        /// </summary>
        public static readonly SignInSnapshot None = new SignInSnapshot(null, string.Empty, DateTime.MinValue);

        private readonly string _sessionBlob;
        private readonly string _signature;
        private readonly DateTime _expiresOn;

        private SignInSnapshot(string sessionBlob, string signature, DateTime expiresOn)
        {
            _sessionBlob = sessionBlob;
            _signature = signature;
            _expiresOn = expiresOn;
        }

        public string SessionBlob { get { return _sessionBlob; } }
        public string Signature { get { return _signature; } }
        public DateTime ExpiresOn { get { return _expiresOn; } }

        public static SignInSnapshot Take(string sessionBlob, Account account)
        {
            if (account == null)
            {
                return new SignInSnapshot(sessionBlob, string.Empty, DateTime.MinValue);
            }
            bool signedIn = account.IsSignedIn;
            // A signed-out account stores MinValue, which NeedsRecheck treats as no expiry at all.
            DateTime expiresOn = signedIn ? account.Session.ExpiresOn : DateTime.MinValue;
            // For example, a signed-in account gives "True|email|url", and a null ServerUrl leaves
            // nothing after the last bar.
            string signature = signedIn.ToString()
                                 + "|" + account.EmailAddress
                                 + "|" + (account.ServerUrl?.ToString());
            return new SignInSnapshot(sessionBlob, signature, expiresOn);
        }

        public bool NeedsRecheck(string sessionBlob, DateTime utcNow)
        {
            if (!string.Equals(sessionBlob, _sessionBlob, StringComparison.Ordinal))
            {
                return true;
            }
            // A changed blob already returned true above, so this only reports an expiry that is
            // set and has passed.
            return _expiresOn != DateTime.MinValue && _expiresOn <= utcNow;
        }

        public bool ShowsDifferentlyThan(SignInSnapshot other)
        {
            if (other == null) return true;
            return !string.Equals(_signature, other._signature, StringComparison.Ordinal);
        }
    }
}
