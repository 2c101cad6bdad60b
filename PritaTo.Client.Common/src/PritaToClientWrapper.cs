/*
 * Wraps the generated service client so every instance sends the configured user agent. It can
 * also copy session renewals reported by the server into Account.Current. Each constructor rejects
 * a missing user agent, and with updateSession true it subscribes to SessionUpdated. UpdateSession
 * replaces the current account with one built from the new session and checks that the session
 * persisted. On any failure it logs and clears the stored session.
 */
using PritaTo.Client.Common.Client;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.MessageContracts;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PritaTo.Client.Common
{
    public class PritaToClientWrapper : PritaToClient
    {
        /// <summary>
        /// Must be set before any wrapper is built; every constructor throws
        /// InvalidOperationException when it is null or empty.
        /// </summary>
        public static String ClientUserAgent { get; set; }

        /// <summary>
        /// Talks to the signed-in account's server with its stored session.
        /// </summary>
        public PritaToClientWrapper(Boolean updateSession = true)
            : this(Account.Current.ServerUrl, Account.Current.Session, updateSession)
        {
        }

        public PritaToClientWrapper(Uri serverUrl, String username, Boolean updateSession = true)
            : base(serverUrl, username, ClientUserAgent)
        {
            // This check runs after the base constructor, which has already received the missing
            // value.
            if (String.IsNullOrEmpty(ClientUserAgent))
            {
                throw new InvalidOperationException("Must set PritaToServiceWrapper.UserAgent.");
            }

            // Passing false, as the identity-provider lookup does, keeps server responses from
            // overwriting the signed-in account.
            if (updateSession)
            {
                this.SessionUpdated += PritaToServiceWrapper_SessionUpdated;
            }
        }

        public PritaToClientWrapper(Uri serverUrl, Session session, Boolean updateSession = true)
            : base(serverUrl, session, ClientUserAgent)
        {
            if (String.IsNullOrEmpty(ClientUserAgent))
            {
                throw new InvalidOperationException("Must set PritaToServiceWrapper.UserAgent.");
            }

            if (updateSession)
            {
                this.SessionUpdated += PritaToServiceWrapper_SessionUpdated;
            }
        }

        private void PritaToServiceWrapper_SessionUpdated(Object sender, Session newSession)
        {
            UpdateSession(newSession);
        }

        public void UpdateSession(Session newSession)
        {
            // A null session is logged and the existing account is left as it is.
            if (newSession == null)
            {
                ErrorHandling.Log("Session update skipped: the response carried no new session.", true);
                return;
            }

            try
            {
                // The new session is saved as part of Current; see Account.Current.
                Account.Current = new Account()
                {
                    EmailAddress = newSession.Username,
                    Username = newSession.Username,
                    Session = newSession,
                    ServerUrl = this.ServerUrl
                };

                // Reads the persisted state back, so a write that did not stick is treated as a
                // failure.
                if (String.IsNullOrEmpty(PritaToState.CurrentUser.Session))
                {
                    throw new InvalidOperationException("The session was written but did not persist.");
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, false);
                // Clearing the session on any failure avoids keeping a half-updated account.
                Account.ClearSession();
            }
        }
    }
}
