/*
 * Assigning Account.Current should store the account in PritaToState.CurrentUser.Session as Base64
 * text of DPAPI-encrypted bytes. Account.Current should read the same ticket back, and
 * ClearSession should sign it out. The stored session value is put back afterwards so later tests
 * start from the state this one found.
 */
using System;
using System.Security.Cryptography;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using Xunit;

namespace PritaTo.Tests.ClientCommon
{
    public class SettingsAndStateTests
    {
        [Fact]
        public void SignedInAccountIsStoredEncryptedAndReadBack()
        {
            // Saved so the finally block can restore the shared session value that this test
            // overwrites.
            var before = PritaToState.CurrentUser.Session;
            try
            {
                Account.Current = new Account
                {
                    EmailAddress = "alice@example.org",
                    Username = "alice@example.org",
                    Session = new Session { Ticket = new byte[] { 9, 8, 7 }, Username = "alice@example.org", ExpiresOn = DateTime.UtcNow.AddHours(1), AuthenticationMethods = new[] { AuthenticationMethod.Password } }
                };

                var stored = Convert.FromBase64String(PritaToState.CurrentUser.Session);
                // Read as UTF-16 text, the stored bytes must not show the account name, but they
                // must contain the full address once DPAPI decrypts them under the current-user
                // scope.
                Assert.DoesNotContain("alice", System.Text.Encoding.Unicode.GetString(stored));
                Assert.Contains("alice@example.org", System.Text.Encoding.Unicode.GetString(DPAPI.Decrypt(stored, DataProtectionScope.CurrentUser)));
                Assert.True(Account.Current.IsSignedIn);
                Assert.Equal(new byte[] { 9, 8, 7 }, Account.Current.Session.Ticket);

                // Clearing the session must also turn IsSignedIn false on the same Account.Current
                // instance.
                Account.ClearSession();
                Assert.False(Account.Current.IsSignedIn);
            }
            finally
            {
                PritaToState.CurrentUser.Session = before;
            }
        }
    }
}
