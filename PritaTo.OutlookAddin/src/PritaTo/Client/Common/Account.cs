using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace PritaTo.Client.Common
{
    [DataContract]
    public class Account
    {
        public Account()
        {
            // Every new account starts on the web service URL from the current user's settings;
            // this throws if that setting is not an absolute URI.
            ServerUrl = new Uri(PritaToSettings.CurrentUser.WebServiceUrl);
            EmailAddress = "";
            Username = "";
            Session = null;
        }

        #region Serializable Elements (DataMember)
        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public Uri ServerUrl { get; set; }

        [DataMember]
        public DataContracts.Session Session { get; set; }
        #endregion

        #region Non-Serializable Elements (IgnoreDataMember)


        /// <summary>
        /// Gets the account state.
        /// </summary>
        /// <value>The state.</value>
        [IgnoreDataMember]
        public PritaToState State 
        { 
            get
            {
                return PritaToState.CurrentUser;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the account is signed in.
        /// </summary>
        /// <remarks>True when at least one authentication factor is present, and the session is not expired.</remarks>
        [IgnoreDataMember]
        public bool IsSignedIn
        {
            get
            {
                // Signed in needs a session, at least one authentication factor and an expiry
                // still in the future; the expiry is compared in UTC.
                return this.Session != null 
                    && AuthenticationMask.ComputeNumFactors(this.Session.AuthenticationMethods) > 0
                    && this.Session.ExpiresOn > DateTime.UtcNow;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets or sets the <see cref="Account"/> currently active for the logged-in Windows User.
        /// </summary>
        public static Account Current
        {
            get
            {
                // Any failure (bad Base64, a decrypt error from another Windows user's data,
                // malformed JSON) yields a fresh empty Account instead of an exception, so callers
                // never get null.
                try
                {
                    if (!string.IsNullOrEmpty(PritaTo.Client.Common.PritaToState.CurrentUser.Session))
                    {
                        var encryptedJson = Convert.FromBase64String(PritaTo.Client.Common.PritaToState.CurrentUser.Session);
                        // DPAPI with CurrentUser scope: only the same Windows user can decrypt the
                        // stored session.
                        var json = DPAPI.Decrypt(encryptedJson, DataProtectionScope.CurrentUser);
                        // Text is UTF-16 (Encoding.Unicode); the setter must use the same encoding
                        // or reads fall back to an empty Account.
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<Account>
                            (System.Text.Encoding.Unicode.GetString(json),
                            Client.JsonWebServiceHelper.SerializerSettings);
                    }
                    else
                    {
                        return new Account();
                    }

                }
                catch
                {
                    return new Account();
                }
            }
            set 
            {
                // Assigning null clears the stored session rather than serializing a null account.
                if (value == null)
                {
                    PritaTo.Client.Common.PritaToState.CurrentUser.Session = "";
                }
                else
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(value, Client.JsonWebServiceHelper.SerializerSettings);
                    var encryptedJson = DPAPI.Encrypt(System.Text.Encoding.Unicode.GetBytes(json), DataProtectionScope.CurrentUser);
                    PritaTo.Client.Common.PritaToState.CurrentUser.Session = Convert.ToBase64String(encryptedJson);
                }
            }
        }

        /// <summary>
        /// Sets the local Session to null.
        /// </summary>
        /// <remarks>The session does not become invalidated at the web service; if the session encryption key is present, the session can be automatically reestablished.
        /// The intended purpose of this method is for use on computers where multiple Windows users share the same Outlook identity (typically VDI deploments)</remarks>
        public static void ClearSession()
        {
            // Only the local copy is removed; the server-side session stays valid.
            Account.Current = null;
        }



        /// <summary>
        /// Gets or sets the <see cref="Account"/> recently used Usernames (Outlook addin account management screen).
        /// </summary>
        public static IEnumerable<string> RecentlyUsedUsernames
        {
            get
            {
                // Usernames are stored as one ';'-separated string, so a username containing ';'
                // is split into two on read. Empty entries are dropped.
                return PritaTo.Client.Common.PritaToState.CurrentUser.UsernameMRU.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            }
            set
            {
                string mru = String.Join(";", value);
                PritaTo.Client.Common.PritaToState.CurrentUser.UsernameMRU = mru;
            }
        }

        /// <summary>
        /// Clear the MRU usernames
        /// </summary>
        public static void ClearRecentlyUsedUsernames()
        {
            PritaTo.Client.Common.PritaToState.CurrentUser.UsernameMRU = "";
        }

        /// <summary>
        /// Gets the most recently used username.
        /// </summary>
        /// <value>The most recently used username.</value>
        public static string LastUsedUsername
        {
            // Empty string when no usernames are stored.
            get { return RecentlyUsedUsernames.FirstOrDefault() ?? string.Empty; }
            set
            {
                // Moves the value to the front without duplicates. Example: stored "b;a;c", set
                // "a" gives "a;b;c".
                var usernames = RecentlyUsedUsernames.ToList();

                if (usernames.Contains(value))
                {
                    usernames.Remove(value);
                }

                usernames.Insert(0, value);

                RecentlyUsedUsernames = usernames;
            }
        }

        public static bool IsLab
        {
            get
            {
                // Any server URL other than this exact string, compared case-sensitively and
                // without normalization, counts as lab.
                if (Account.Current.ServerUrl.OriginalString != @"https://ws.securemail.example")
                {
                    return true;
                }
                return false;
            }
        }



        /// <summary>
        /// Whether this is the first ever run of clienth
        /// </summary>
        /// <value><c>true</c> if this instance isfirstrun; otherwise, <c>false</c>.</value>
        public static bool IsWinClientFirstRun
        {
            get
            {
                return PritaTo.Client.Common.PritaToState.CurrentUser.IsWinClientFirstRun;
            }
            set
            {
                PritaTo.Client.Common.PritaToState.CurrentUser.IsWinClientFirstRun = value;
            }
        }
        #endregion
    }
}
