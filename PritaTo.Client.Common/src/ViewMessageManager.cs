/*
 * Fetches a message by pickup ID and feeds it to a view interface. PickupMessage must run first.
 * It stores the server response and, when the recipient needs no further authentication, the
 * encrypted package, taken from the server or from MessagePackageCache. ProcessResponse then uses
 * that state to decrypt the body before pushing each part of the message to the UI and prompting
 * for any authentication still required.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.MessageContracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace PritaTo.Client.Common
{
    public class ViewMessageManager : IDisposable
    {
        private IViewMessageUI _ui;
        private string _pickupId;
        private GetMessageResponse _getMessageResponse;
        /// <summary>
        /// Shared by all instances and guarded by locking the dictionary itself. Each entry holds
        /// the lock object for one pickup ID while a pickup is in progress.
        /// </summary>
        private static Dictionary<string, object> _getMessageLocks = new Dictionary<string, object>();
        private byte[] _package;

        public ViewMessageManager(IViewMessageUI ui)
        {
            _ui = ui;
        }

        public string PickupID
        {
            get { return _pickupId; }
        }

        /// <summary>
        /// Throws until PickupMessage has stored a response; the serializer is built from that
        /// response's message.
        /// </summary>
        public SecureMessageSerializer GetSerializer()
        {
            if (_getMessageResponse == null)
            {
                throw new InvalidOperationException("Message metadata is not loaded.");
            }
            return new SecureMessageSerializer(_getMessageResponse.Message, null, null);
        }

        public void Dispose()
        {
            _ui = null;
            _getMessageResponse = null;
        }

        public Stream GetEncryptedStream()
        {
            if (_package == null)
            {
                throw new InvalidOperationException("Message is not loaded.");
            }
            // Each call wraps the stored package bytes in a new stream positioned at the start, so
            // every decode reads from the beginning.
            return new MemoryStream(_package);
        }

        public GetMessageResponse PickupMessage(string pickupId, string password = null, AuthInfo recipientAuth = null, bool privateComputer = false)
        {
            _pickupId = pickupId;
            object pickupLock;
            lock (_getMessageLocks)
            {
                // The first caller for an ID creates its lock object and concurrent callers reuse
                // it, so their GetMessage calls below run one at a time.
                if (!_getMessageLocks.TryGetValue(pickupId, out pickupLock))
                {
                    pickupLock = new object();
                    _getMessageLocks.Add(pickupId, pickupLock);
                }
            }
            try
            {
                using (var svc = _ui.NewService())
                {
                    var req = new GetMessageRequest();
                    req.PickupID = pickupId;
                    // The server is asked to omit the package when a cached copy exists.
                    if (MessagePackageCache.Instance.ContainsPackage(pickupId))
                    {
                        req.ReturnPackage = false;
                    }
                    else
                    {
                        req.ReturnPackage = true;
                    }
                    req.ReturnContent = false;
                    req.ReturnSenderBranding = false;
                    req.RecipientAuth = recipientAuth;
                    if (password != null)
                    {
                        svc.UsePassword(password);
                    }
                    // Private-computer mode is set only when a password or recipient credentials
                    // are supplied.
                    if (recipientAuth != null || password != null)
                    {
                        svc.IsPrivateComputer = privateComputer;
                    }
                    lock (pickupLock)
                    {
                        _getMessageResponse = svc.Messages.GetMessage(req);
                    }

                    // When the recipient still has to authenticate, no package is stored or
                    // loaded. The response is returned so ProcessResponse can prompt for that
                    // method.
                    if (!_getMessageResponse.Recipient.RequiredAuthMethod.HasValue)
                    {
                        // Cache it
                        if (_getMessageResponse.Package != null)
                        {
                            MessagePackageCache.Instance.StorePackage(pickupId, _getMessageResponse.Package);
                            _package = _getMessageResponse.Package;
                        }
                        else
                        {
                            // The server left the package out, so it has to come from the cache.
                            // If the cache no longer holds it, the message cannot be shown.
                            _package = MessagePackageCache.Instance.GetPackage(pickupId);
                            if (_package == null)
                            {
                                throw new FaultException("Message cannot be viewed.");
                            }
                        }
                    }
                    return _getMessageResponse;
                }
            }
            finally
            {
                // Runs on success or failure, so the dictionary does not keep a lock for every ID
                // ever requested.
                lock (_getMessageLocks)
                {
                    if (_getMessageLocks.ContainsKey(pickupId))
                    {
                        _getMessageLocks.Remove(pickupId);
                    }
                }
            }
        }

        public void ProcessResponse(GetMessageResponse resp)
        {
            // if message is encrypted, decrypt the body
            if (resp.Message.EncryptionScheme != null
                && resp.Message.EncryptionScheme.Value != Enums.EncryptionScheme.None)
            {
                // The package format is copied from the stored message onto this response, and the
                // serializer is pointed at this response's message. The stored package is then
                // decoded into it, so the body shown below is the decrypted one.
                var serializer = GetSerializer();
                resp.Message.PackageFormat = serializer.Message.PackageFormat;
                serializer.Message = resp.Message;
                serializer.DecodeBody(GetEncryptedStream());
            }
            // A missing permission set counts as no permissions.
            MessagePermissions permissions = (resp.Permissions != null) ? resp.Permissions : MessagePermissions.None;

            _ui.ShowMessage(resp.Message);

            if (resp.Message.From != null)
            {
                _ui.ShowSender(resp.Message.From, resp.Message.SenderAuthenticationMethods);
            }

            if (resp.Recipient != null)
            {
                // The recipient is shown only for messages whose status is Valid.
                if (resp.Message.Status == Enums.MessageStatus.Valid)
                {
                    _ui.ShowRecipient(resp.Recipient, resp.RecipientOrganization);
                }
            }

            if (!String.IsNullOrEmpty(resp.Message.Subject))
            {
                _ui.ShowSubject(resp.Message.Subject);
            }

            if (resp.Message.Recipients != null)
            {
                _ui.ShowRecipients(resp.Message.Recipients);
            }

            if (resp.Message.Sent != null)
            {
                _ui.ShowMessageDateTime(resp.Message.Sent.Value);
            }

            if (!String.IsNullOrEmpty(resp.Message.Body))
            {
                _ui.ShowMessageBody(resp.Message.Body, resp.Message.BodyFormat == Enums.ContentFormat.Html, resp.Message.Attachments);
            }

            if (resp.Message.Attachments != null)
            {
                _ui.ShowAttachments(resp.Message.Attachments);
            }

            _ui.ShowPermissions(resp.Message, permissions);

            // Prompts are raised only for Valid messages. None needs no prompt, each known method
            // opens its own prompt, and an unknown method throws a ValidationFault before the
            // status is shown.
            if (resp.Message.Status != null)
            {
                if (resp.Message.Status.Value == Enums.MessageStatus.Valid)
                {
                    if (resp.Recipient.RequiredAuthMethod != null)
                    {
                        switch (resp.Recipient.RequiredAuthMethod.Value)
                        {
                            case Enums.RecipientAuthMethod.None:
                                break;
                            case Enums.RecipientAuthMethod.RegisteredCredential:
                                _ui.PromptForLogin();
                                break;
                            case Enums.RecipientAuthMethod.SharedSecret:
                                _ui.PromptForSharedSecret(resp.Recipient.SharedSecret.Question);
                                break;
                            case Enums.RecipientAuthMethod.Phone:
                                _ui.PromptForPhoneVerification(resp.Recipient.PhoneNumber, resp.Message.ID);
                                break;
                            case Enums.RecipientAuthMethod.IdentityProvider:
                                _ui.PromptForSSOLogin();
                                break;
                            default:
                                throw ValidationFault.New("RequiredAuthMethod", "Unsupported recipient authentication method.", Enums.ValidationReason.Incompatible);
                        }
                    }
                }
            }

            _ui.ShowMessageStatus(resp.Message);
        }
    }
}
