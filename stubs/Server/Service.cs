// Stand-in for the vendor's web service: the JSON API at /API.json/<Contract>/<Method>, with
// users, sessions, drafts, messages, pickup IDs and storage objects kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.MessageContracts;

namespace PritaTo.Server
{
    /// <summary>
    /// A fault as the client reads it: a non-2xx status with {"Fault":{FaultType, Message, Detail}}.
    /// </summary>
    class ServiceFault : Exception
    {
        public readonly int Status;
        public readonly string FaultType;
        public readonly object Detail;

        public ServiceFault(int status, string faultType, string message, object detail = null) : base(message)
        {
            Status = status;
            FaultType = faultType;
            Detail = detail;
        }

        public static ServiceFault NotAuthorized(NotAuthorizedReason reason, string message)
        {
            return new ServiceFault(401, "NotAuthorized", message, new NotAuthorizedFault { ReasonCode = reason, ReasonMessage = message });
        }

        public static ServiceFault Invalid(string parameter, string message, ValidationReason reason)
        {
            var detail = new ValidationFault();
            detail.Errors.Add(new ValidationError(parameter, message, reason));
            return new ServiceFault(400, "Validation", message, detail);
        }
    }

    class UserEntry
    {
        public string Email, Password, IdentityProvider, DisplayName;
        public bool PasswordExpired, TrialEnded;
    }

    class Rcpt
    {
        public Recipient Recipient;
        public string PickupID;
        public RecipientAuthMethod Method;
        public bool Opened;
    }

    /// <summary>
    /// A draft or message: its metadata (with the key), package bytes and, once sent, its recipients' pickup IDs.
    /// </summary>
    class Item
    {
        public string ID, Sender, SenderPickupID;
        public Message Message;
        public byte[] Package;
        public bool IsDraft, Revoked;
        public DateTime Created = DateTime.UtcNow;
        public DateTime? Sent;
        public List<Rcpt> Rcpts = new List<Rcpt>();
        public List<string> Log = new List<string>();
    }

    class StorageObject
    {
        public string Owner;
        public List<byte[]> Segments = new List<byte[]>();
    }

    partial class Service
    {
        const int ChunkSize = 256 * 1024;
        static readonly TimeSpan SessionLifetime = TimeSpan.FromHours(12);
        static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();
        static readonly MessagePolicy Policy = DefaultPolicy();

        readonly object _lock = new object();
        readonly byte[] _signingKey = RandomBytes(32);
        readonly Dictionary<string, UserEntry> _users = new Dictionary<string, UserEntry>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Session> _transfers = new Dictionary<string, Session>();
        readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        readonly Dictionary<string, Tuple<Item, Rcpt>> _pickups = new Dictionary<string, Tuple<Item, Rcpt>>();
        readonly Dictionary<string, StorageObject> _storage = new Dictionary<string, StorageObject>();
        readonly Dictionary<string, Tuple<Rcpt, string>> _phoneCodes = new Dictionary<string, Tuple<Rcpt, string>>();
        string _base;

        public int LoadUsers(string path)
        {
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var f = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
                _users[f[0]] = new UserEntry
                {
                    Email = f[0],
                    Password = f[1] == "-" ? null : f[1].Substring(f[1].IndexOf(':') + 1),
                    PasswordExpired = f[1].StartsWith("expired:"),
                    TrialEnded = f[1].StartsWith("trial-ended:"),
                    IdentityProvider = f.Length > 2 && f[2] != "-" ? f[2] : null,
                    DisplayName = f.Length > 3 ? f[3] : f[0]
                };
            }
            return _users.Count;
        }

        /// <summary>
        /// Finds the request type by the method name (FooRequest) and answers with its FooResponse.
        /// </summary>
        public string Call(string contract, string method, string json, string baseUrl)
        {
            var requestType = typeof(BaseRequest).Assembly.GetType(typeof(BaseRequest).Namespace + "." + method + "Request", false);
            if (requestType == null || !typeof(BaseRequest).IsAssignableFrom(requestType))
                throw new ServiceFault(404, "NotFound", "Unknown method " + contract + "/" + method + ".");

            BaseRequest request;
            try
            {
                request = (BaseRequest)(JsonConvert.DeserializeObject(json, requestType, JsonWebServiceHelper.SerializerSettings) ?? Activator.CreateInstance(requestType));
            }
            catch (JsonException ex)
            {
                throw ServiceFault.Invalid("Request", ex.Message, ValidationReason.InvalidValue);
            }

            lock (_lock)
            {
                _base = baseUrl;
                return Program.ToJson(Dispatch(contract + "/" + method, request));
            }
        }

        BaseResponse Dispatch(string name, BaseRequest r)
        {
            switch (name)
            {
                case "IdentityProviders/GetIdentityProvider": return GetIdentityProvider((GetIdentityProviderRequest)r);
                case "Users/LoginUser": return LoginUser((LoginUserRequest)r);
                case "Users/TransferSession": return TransferSession((TransferSessionRequest)r);
                case "Users/ResolveWebUrl": return new ResolveWebUrlResponse { WebUrl = WebUrl(((ResolveWebUrlRequest)r).Action, "email", ((ResolveWebUrlRequest)r).EmailAddress) };
                case "Users/ReportError": return ReportError((ReportErrorRequest)r);
                case "Users/GetRegistration": return GetRegistration((GetRegistrationRequest)r);
                case "Users/VerifyPhoneBegin": return VerifyPhoneBegin((VerifyPhoneBeginRequest)r);
                case "Messages/ResolveMessagePolicy": return new ResolveMessagePolicyResponse { MessagePolicy = Policy, Contacts = new List<Contact>() };
                case "MessagePolicies/FindMessagePolicy": RequireCaller(r); return new FindMessagePolicyResponse { Results = new List<MessagePolicy> { Policy } };
                case "Messages/PutStorageObject": return PutStorageObject((PutStorageObjectRequest)r);
                case "Messages/GetStorageObject": return GetStorageObject((GetStorageObjectRequest)r);
                case "Messages/SaveDraft": return SaveDraft((SaveDraftRequest)r);
                case "Messages/CreateMessage": return CreateMessage((CreateMessageRequest)r);
                case "Messages/SendMessage": return SendMessage((SendMessageRequest)r);
                case "Messages/GetMessage": return GetMessage((GetMessageRequest)r);
                case "Messages/ReportMessageActivity": return ReportMessageActivity((ReportMessageActivityRequest)r);
                case "Downloads/GetDownload": return GetDownload((GetDownloadRequest)r);
                default: throw new ServiceFault(404, "NotFound", "Unknown method " + name + ".");
            }
        }

        GetIdentityProviderResponse GetIdentityProvider(GetIdentityProviderRequest r)
        {
            UserEntry u;
            bool sso = r.Username != null && _users.TryGetValue(r.Username, out u) && u.IdentityProvider != null;
            return new GetIdentityProviderResponse { IdentityProvider = sso ? new IdentityProvider { ID = _users[r.Username].IdentityProvider } : null };
        }

        LoginUserResponse LoginUser(LoginUserRequest r)
        {
            var response = new LoginUserResponse { ExpiredAuthenticationMethods = new List<AuthenticationMethod>() };
            var session = FindSession(r.AuthInfo);
            if (session == null)
            {
                bool hasPassword = r.AuthInfo?.Password != null;
                var user = hasPassword ? Caller(r) : null;
                if (user == null)
                {
                    throw hasPassword
                        ? ServiceFault.NotAuthorized(NotAuthorizedReason.NoMatch, "The email address or password is incorrect.")
                        : ServiceFault.NotAuthorized(NotAuthorizedReason.NotEnoughFactors, "Please sign in.");
                }
                session = NewSession(user, RandomBytes(32), AuthenticationMethod.Password, r.AuthInfo.PrivateComputer == true);
                response.NewSession = session;
            }
            response.User = ToUser(_users[session.Username]);
            if (r.ReturnExpiredAuthenticationMethods && _users[session.Username].PasswordExpired)
                response.ExpiredAuthenticationMethods.Add(AuthenticationMethod.Password);
            response.AuthenticationLevel = session.AuthenticationMethods.Length;
            return response;
        }

        TransferSessionResponse TransferSession(TransferSessionRequest r)
        {
            var session = FindSession(r.AuthInfo);
            if (session == null)
                throw ServiceFault.NotAuthorized(NotAuthorizedReason.NotEnoughFactors, "Please sign in.");
            var token = NewId(32);
            _transfers[token] = session;
            var url = WebUrl(r.Action, "t", token).OriginalString + (string.IsNullOrEmpty(r.PickupID) ? "" : "&id=" + Uri.EscapeDataString(r.PickupID));
            return new TransferSessionResponse { Token = token, WebUrl = new Uri(url) };
        }

        ReportErrorResponse ReportError(ReportErrorRequest r)
        {
            Console.WriteLine("Error report from {0}: {1}", r.EmailAddress ?? "(unknown)", r.Detail);
            return new ReportErrorResponse();
        }

        GetRegistrationResponse GetRegistration(GetRegistrationRequest r)
        {
            var session = FindSession(r.AuthInfo);
            if (session == null)
                throw ServiceFault.NotAuthorized(NotAuthorizedReason.NotEnoughFactors, "Please sign in.");
            var user = _users[session.Username];
            return new GetRegistrationResponse
            {
                User = (r.ReturnParts & RegistrationParts.User) != 0 ? ToUser(user) : null,
                HasPassword = user.Password != null,
                NewSession = session
            };
        }

        VerifyPhoneBeginResponse VerifyPhoneBegin(VerifyPhoneBeginRequest r)
        {
            Item item;
            if (r.MessageID == null || !_items.TryGetValue(r.MessageID, out item))
                throw ServiceFault.Invalid("MessageID", "No message has this ID.", ValidationReason.NoMatch);
            var rc = item.Rcpts.Where(x => x.Method == RecipientAuthMethod.Phone)
                .OrderByDescending(x => r.PhoneNumber != null && x.Recipient.PhoneNumber.ToString() == r.PhoneNumber.ToString())
                .FirstOrDefault();
            if (rc == null)
                throw ServiceFault.Invalid("MessageID", "No recipient of this message verifies by phone.", ValidationReason.NoMatch);
            var reference = NewId(24);
            var code = (BitConverter.ToUInt32(RandomBytes(4), 0) % 1000000).ToString("D6");
            _phoneCodes[reference] = Tuple.Create(rc, code);
            Console.WriteLine("Verification code for {0} ({1}): {2}", rc.Recipient.PhoneNumber, rc.Recipient.EmailAddress, code);
            return new VerifyPhoneBeginResponse { VerificationReference = reference, ResolvedPhoneNumber = rc.Recipient.PhoneNumber };
        }

        PutStorageObjectResponse PutStorageObject(PutStorageObjectRequest r)
        {
            var user = RequireCaller(r);
            var id = r.AppendToStorageObjectID;
            StorageObject storage;
            if (string.IsNullOrEmpty(id))
            {
                id = NewId(24);
                _storage[id] = storage = new StorageObject { Owner = user.Email };
            }
            else if (!_storage.TryGetValue(id, out storage) || storage.Owner != user.Email)
            {
                throw ServiceFault.Invalid("AppendToStorageObjectID", "No such storage object.", ValidationReason.NoMatch);
            }
            storage.Segments.Add(null);
            int n = storage.Segments.Count - 1;
            return new PutStorageObjectResponse { StorageObjectID = id, UploadUrl = StorageUrl("PUT", id, n), UploadVerb = "PUT", SegmentIndex = n, ChunkSize = ChunkSize };
        }

        GetStorageObjectResponse GetStorageObject(GetStorageObjectRequest r)
        {
            var user = Caller(r);
            var id = r.StorageObjectID;
            StorageObject storage;
            if (id == null || !_storage.TryGetValue(id, out storage))
                throw ServiceFault.Invalid("StorageObjectID", "No such storage object.", ValidationReason.NoMatch);
            bool opened = _items.Values.Any(i => i.Message.Attachments != null && i.Message.Attachments.Any(a => a.StorageObjectID == id) && i.Rcpts.Any(x => x.Opened));
            if (!opened && (user == null || user.Email != storage.Owner))
                throw ServiceFault.NotAuthorized(NotAuthorizedReason.NotPermitted, "You may not read this storage object.");
            var response = new GetStorageObjectResponse { DownloadUrls = new List<string>() };
            for (int n = 0; n < storage.Segments.Count; n++)
            {
                if (storage.Segments[n] != null)
                {
                    response.DownloadUrls.Add(StorageUrl("GET", id, n));
                    response.TotalSize += storage.Segments[n].Length;
                }
            }
            return response;
        }

        SaveDraftResponse SaveDraft(SaveDraftRequest r)
        {
            var item = NewItem(r, r.Message);
            item.IsDraft = true;
            item.Package = r.Package;
            item.Log.Add(DateTime.UtcNow.ToString("u") + " draft saved by " + item.Sender);
            return new SaveDraftResponse { ID = item.ID };
        }

        /// <summary>
        /// Recipients with no account cannot sign in to read: each is named in one validation fault,
        /// so the sender chooses another way for them to verify.
        /// </summary>
        CreateMessageResponse CreateMessage(CreateMessageRequest r)
        {
            var detail = new ValidationFault();
            foreach (var rec in r.Message?.Recipients ?? new List<Recipient>())
                if ((rec.RequiredAuthMethod ?? Policy.RecipientAuthMethod.DefaultValue) == RecipientAuthMethod.RegisteredCredential && rec.EmailAddress != null && !_users.ContainsKey(rec.EmailAddress))
                    detail.Errors.Add(new ValidationError("Recipients/" + rec.EmailAddress + "/RequiredAuthMethod", rec.EmailAddress + " has no account to sign in with: choose a shared secret or phone verification.", ValidationReason.InvalidValue));
            if (detail.Errors.Count > 0)
                throw new ServiceFault(400, "Validation", detail.Errors[0].Message, detail);
            var item = NewItem(r, r.Message);
            item.SenderPickupID = NewPickup(item, null);
            item.Log.Add(DateTime.UtcNow.ToString("u") + " created by " + item.Sender);
            return new CreateMessageResponse { Message = View(item, item.SenderPickupID, null, true) };
        }

        SendMessageResponse SendMessage(SendMessageRequest r)
        {
            var user = RequireCaller(r);
            Item item;
            if (r.Message?.ID == null || !_items.TryGetValue(r.Message.ID, out item) || item.Sender != user.Email || item.Sent != null)
            {
                item = NewItem(r, r.Message);
            }
            else
            {
                r.Message.SenderAuthenticationMethods = item.Message.SenderAuthenticationMethods;
                r.Message.From = item.Message.From;
                item.Message = r.Message;
            }
            item.Package = r.Message.PackageBody;
            r.Message.PackageBody = null;
            Send(item);

            var response = new SendMessageResponse { Message = View(item, item.SenderPickupID, null, true), Notifications = new List<Notification>() };
            foreach (var rc in item.Rcpts)
            {
                var n = Notify(item, rc.PickupID, item.Message.Subject, _users[item.Sender].DisplayName + " sent you a secure message.");
                n.To.Add(new EmailAddress(rc.Recipient.EmailAddress, rc.Recipient.DisplayName));
                response.Notifications.Add(n);
            }
            var sent = Notify(item, item.SenderPickupID, "Sent: " + item.Message.Subject, "You sent this secure message.");
            foreach (var rc in item.Rcpts)
            {
                var list = rc.Recipient.RecipientType == RecipientType.Cc ? sent.Cc : rc.Recipient.RecipientType == RecipientType.Bcc ? sent.Bcc : sent.To;
                list.Add(new EmailAddress(rc.Recipient.EmailAddress, rc.Recipient.DisplayName));
            }
            response.NotificationForSender = sent;
            return response;
        }

        GetMessageResponse GetMessage(GetMessageRequest r)
        {
            Rcpt rc;
            var item = Find(r.PickupID, out rc);
            var session = FindSession(r.AuthInfo);
            var user = Caller(r);
            bool isSender = user != null && Same(user.Email, item.Sender);
            if (rc == null && !isSender)
            {
                rc = user == null ? null : item.Rcpts.FirstOrDefault(x => Same(x.Recipient.EmailAddress, user.Email));
                if (rc == null)
                    throw ServiceFault.NotAuthorized(NotAuthorizedReason.NotPermitted, "You are not a recipient of this message.");
            }

            var recipient = new Recipient
            {
                RecipientType = rc?.Recipient.RecipientType ?? RecipientType.Sender,
                EmailAddress = rc?.Recipient.EmailAddress ?? item.Sender,
                DisplayName = rc != null ? rc.Recipient.DisplayName : _users[item.Sender].DisplayName
            };
            var pickupId = rc?.PickupID ?? r.PickupID;
            var response = new GetMessageResponse { Recipient = recipient, Message = View(item, pickupId, rc, false), Permissions = MessagePermissions.UnauthenticatedUser };
            if (response.Message.Status != MessageStatus.Valid)
            {
                recipient.RequiredAuthMethod = RecipientAuthMethod.Inaccessible;
                return response;
            }
            if (!isSender && !Authorized(rc, user, session, r.RecipientAuth))
            {
                recipient.RequiredAuthMethod = rc.Method;
                recipient.SharedSecret = rc.Method == RecipientAuthMethod.SharedSecret ? new PasswordAuth { Question = rc.Recipient.SharedSecret.Question } : null;
                recipient.PhoneNumber = rc.Method == RecipientAuthMethod.Phone ? rc.Recipient.PhoneNumber : null;
                return response;
            }

            if (rc != null && !rc.Opened)
            {
                rc.Opened = true;
                item.Log.Add(DateTime.UtcNow.ToString("u") + " opened by " + rc.Recipient.EmailAddress);
            }
            response.Message = View(item, pickupId, rc, true);
            response.Permissions = isSender ? MessagePermissions.All : new MessagePermissions { Key = true, Content = true, Subject = true, Recipients = true, Reply = true, ReplyAll = true, Forward = true };
            response.Package = r.ReturnPackage ? item.Package : null;
            return response;
        }

        ReportMessageActivityResponse ReportMessageActivity(ReportMessageActivityRequest r)
        {
            Rcpt rc;
            var item = Find(r.PickupID, out rc);
            var user = Caller(r);
            item.Log.Add(DateTime.UtcNow.ToString("u") + " " + r.Action + (r.AttachmentIndex != null ? " (attachment " + r.AttachmentIndex + ")" : "")
                + " by " + (user?.Email ?? rc?.Recipient.EmailAddress ?? "unknown"));
            return new ReportMessageActivityResponse();
        }

        GetDownloadResponse GetDownload(GetDownloadRequest r)
        {
            var fileName = "PritaTo-" + r.Product + "-Setup.exe";
            return new GetDownloadResponse
            {
                Download = new Download { FileName = fileName, Version = new PritaTo.Client.Common.DataContracts.Version(0, 0, 0, 0), DownloadUrl = new Uri(_base + "/downloads/" + fileName) }
            };
        }

        Session FindSession(AuthInfo auth)
        {
            Session s;
            if (auth?.Session?.Ticket != null && _sessions.TryGetValue(Convert.ToBase64String(auth.Session.Ticket), out s) && s.ExpiresOn > DateTime.UtcNow)
                return s;
            return null;
        }

        /// <summary>
        /// The caller by session ticket, else by username and password; null when anonymous.
        /// </summary>
        UserEntry Caller(BaseRequest r)
        {
            var s = FindSession(r.AuthInfo);
            if (s != null)
                return _users[s.Username];
            UserEntry u;
            if (r.AuthInfo?.Username != null && r.AuthInfo.Password != null && _users.TryGetValue(r.AuthInfo.Username, out u)
                && u.Password != null && u.Password == r.AuthInfo.Password.Password)
            {
                return u;
            }
            return null;
        }

        UserEntry RequireCaller(BaseRequest r)
        {
            var u = Caller(r);
            if (u == null)
                throw ServiceFault.NotAuthorized(NotAuthorizedReason.NotEnoughFactors, "Please sign in.");
            return u;
        }

        Session NewSession(UserEntry u, byte[] ticket, AuthenticationMethod method, bool persistent)
        {
            var s = new Session
            {
                Ticket = ticket,
                Username = u.Email,
                ExpiresOn = DateTime.UtcNow + SessionLifetime,
                Persistent = persistent,
                AuthenticationMethods = new[] { method },
                Roles = new UserRole[0]
            };
            _sessions[Convert.ToBase64String(ticket)] = s;
            return s;
        }

        static User ToUser(UserEntry u)
        {
            var domain = u.Email.Substring(u.Email.IndexOf('@') + 1);
            return new User { ID = u.Email, Username = u.Email, EmailAddress = u.Email, DisplayName = u.DisplayName, Organization = new Organization { ID = domain, Name = domain } };
        }

        Uri WebUrl(WebAction action, string key, string value)
        {
            return new Uri(_base + "/web/" + action + (value == null ? "" : "?" + key + "=" + Uri.EscapeDataString(value)));
        }

        Item NewItem(BaseRequest r, Message message)
        {
            var user = RequireCaller(r);
            if (user.TrialEnded)
                throw new ServiceFault(402, "License", "Your trial has ended.", new LicenseFault { ReasonCode = InvalidLicenseReason.TrialExpired, ReasonMessage = "Your trial has ended." });
            if (message == null)
                throw ServiceFault.Invalid("Message", "A message is required.", ValidationReason.MissingValue);
            var item = new Item { ID = NewId(20), Sender = user.Email, Message = message };
            message.ID = item.ID;
            message.From = ToUser(user);
            message.SenderAuthenticationMethods = (FindSession(r.AuthInfo)?.AuthenticationMethods ?? new[] { AuthenticationMethod.Password }).ToList();
            _items[item.ID] = item;
            return item;
        }

        string NewPickup(Item item, Rcpt rc)
        {
            var id = NewId(20);
            _pickups[id] = Tuple.Create(item, rc);
            return id;
        }

        /// <summary>
        /// Turns a draft or created message into a sent one: one pickup ID per recipient.
        /// </summary>
        void Send(Item item)
        {
            var recipients = item.Message.Recipients ?? new List<Recipient>();
            foreach (var rec in recipients)
            {
                var method = rec.RequiredAuthMethod ?? Policy.RecipientAuthMethod.DefaultValue;
                if (string.IsNullOrEmpty(rec.EmailAddress))
                    throw ServiceFault.Invalid("Recipients", "Every recipient needs an email address.", ValidationReason.MissingValue);
                if (method == RecipientAuthMethod.SharedSecret && string.IsNullOrEmpty(rec.SharedSecret?.Password))
                    throw ServiceFault.Invalid("SharedSecret", "A shared secret needs a question and an answer.", ValidationReason.MissingValue);
                if (method == RecipientAuthMethod.Phone && rec.PhoneNumber == null)
                    throw ServiceFault.Invalid("PhoneNumber", "Phone verification needs a phone number.", ValidationReason.MissingValue);
            }
            item.IsDraft = false;
            item.Sent = DateTime.UtcNow;
            item.SenderPickupID = item.SenderPickupID ?? NewPickup(item, null);
            foreach (var rec in recipients)
            {
                var rc = new Rcpt { Recipient = rec, Method = rec.RequiredAuthMethod ?? Policy.RecipientAuthMethod.DefaultValue };
                rc.PickupID = NewPickup(item, rc);
                item.Rcpts.Add(rc);
                // The notice the service would mail, as the example Outlook host delivers it.
                Console.WriteLine("Notice to {0}: deliver {1} \"{2}\" \"Content-Class:urn:content-class:custom.PritaTo\" \"X-PritaTo-PickupID:<{3}@{4}>\"",
                    rec.EmailAddress, item.Sender, item.Message.Subject, rc.PickupID, new Uri(_base).Host);
            }
            item.Log.Add(item.Sent.Value.ToString("u") + " sent by " + item.Sender + " to " + string.Join(", ", recipients.Select(x => x.EmailAddress)));
        }

        Notification Notify(Item item, string pickupId, string subject, string text)
        {
            var from = _users[item.Sender];
            var url = _base + "/web/ViewMessage?id=" + pickupId;
            return new Notification
            {
                From = new EmailAddress(from.Email, from.DisplayName),
                Subject = subject,
                PickupID = pickupId,
                NotificationType = NotificationType.ProtectedMessage,
                BodyHtml = "<p>" + Html(text) + "</p><p><a href=\"" + url + "\">Open the message</a></p>"
            };
        }

        Item Find(string id, out Rcpt rc)
        {
            Tuple<Item, Rcpt> found;
            Item item;
            rc = null;
            if (id != null && _pickups.TryGetValue(id, out found))
            {
                rc = found.Item2;
                return found.Item1;
            }
            if (id != null && _items.TryGetValue(id, out item))
                return item;
            throw ServiceFault.Invalid("PickupID", "No message has this pickup ID.", ValidationReason.NoMatch);
        }

        static MessageStatus StatusOf(Item item)
        {
            if (item.Revoked)
                return MessageStatus.Revoked;
            // No expiration, or zero, means the message never expires.
            if (item.Sent != null && item.Message.Expiration > TimeSpan.Zero && item.Sent.Value + item.Message.Expiration.Value < DateTime.UtcNow)
                return MessageStatus.Expired;
            return MessageStatus.Valid;
        }

        /// <summary>
        /// The message as a reader sees it: no secrets of other recipients, Bcc only for the sender;
        /// the key and package format only when full.
        /// </summary>
        Message View(Item item, string pickupId, Rcpt viewer, bool full)
        {
            var m = item.Message;
            return new Message
            {
                ID = item.ID,
                PickupID = pickupId,
                From = m.From,
                Subject = m.Subject,
                Sent = item.Sent ?? item.Created,
                Expiration = m.Expiration,
                Status = StatusOf(item),
                MessageType = m.MessageType,
                SenderAuthenticationMethods = m.SenderAuthenticationMethods,
                Recipients = (m.Recipients ?? new List<Recipient>())
                    .Where(x => viewer == null || x.RecipientType != RecipientType.Bcc || x == viewer.Recipient)
                    .Select(x => new Recipient { RecipientType = x.RecipientType, EmailAddress = x.EmailAddress, DisplayName = x.DisplayName }).ToList(),
                Attachments = full ? m.Attachments : new List<Attachment>(),
                BodyFormat = full ? m.BodyFormat : null,
                PackageFormat = full ? (m.PackageFormat ?? PackageFormat.SENDIT) : (PackageFormat?)null,
                EncryptionScheme = full ? m.EncryptionScheme : null,
                EncryptionKey = full ? m.EncryptionKey : null
            };
        }

        bool Authorized(Rcpt rc, UserEntry user, Session session, AuthInfo answer)
        {
            switch (rc.Method)
            {
                case RecipientAuthMethod.None:
                    return true;
                case RecipientAuthMethod.RegisteredCredential:
                    return user != null && Same(user.Email, rc.Recipient.EmailAddress);
                case RecipientAuthMethod.IdentityProvider:
                    return session != null && Same(session.Username, rc.Recipient.EmailAddress) && session.AuthenticationMethods.Contains(AuthenticationMethod.IdentityProviderAssertion);
                case RecipientAuthMethod.SharedSecret:
                    if (answer?.Password == null)
                        return false;
                    if (!string.Equals((answer.Password.Password ?? "").Trim(), rc.Recipient.SharedSecret.Password.Trim(), StringComparison.OrdinalIgnoreCase))
                        throw ServiceFault.NotAuthorized(NotAuthorizedReason.NoMatch, "The answer is not correct.");
                    return true;
                case RecipientAuthMethod.Phone:
                    Tuple<Rcpt, string> code;
                    if (answer?.PhoneVerification == null)
                        return false;
                    if (!_phoneCodes.TryGetValue(answer.PhoneVerification.Reference ?? "", out code) || code.Item1 != rc || code.Item2 != answer.PhoneVerification.Code)
                        throw ServiceFault.NotAuthorized(NotAuthorizedReason.NoMatch, "The verification code is not correct.");
                    _phoneCodes.Remove(answer.PhoneVerification.Reference);
                    return true;
                default:
                    return false;
            }
        }

        static MessagePolicy DefaultPolicy()
        {
            return new MessagePolicy
            {
                ID = "default",
                Name = "Secure",
                IsDefault = true,
                SortOrder = 0,
                IconID = "LOCKED",
                LabelDefault = new PropertyOverride<string> { Value = "Secure" },
                LabelOutlookAddin = new PropertyOverride<string> { Value = "Send Secure" },
                AllowInlineAttachment = new PropertyDefinition<bool> { DefaultValue = true },
                AllowFileAttachment = new PropertyDefinition<bool> { DefaultValue = true },
                RecipientAuthMethod = new PropertyDefinition<RecipientAuthMethod>
                {
                    DefaultValue = RecipientAuthMethod.RegisteredCredential,
                    Options = new List<RecipientAuthMethod> { RecipientAuthMethod.RegisteredCredential, RecipientAuthMethod.SharedSecret, RecipientAuthMethod.Phone },
                    Adjustable = true,
                    Visible = true
                },
                Question = new PropertyDefinition<string>
                {
                    DefaultValue = "What is the name of our project?",
                    Options = new List<string> { "What is the name of our project?", "Where did we first meet?", "What is the reference on my last invoice?" }
                },
                ReceiptNotification = new PropertyDefinition<bool> { DefaultValue = false, Adjustable = true, Visible = true },
                Expiration = new PropertyDefinition<TimeSpan>
                {
                    DefaultValue = TimeSpan.FromDays(30),
                    Options = new List<TimeSpan> { TimeSpan.FromDays(1), TimeSpan.FromDays(7), TimeSpan.FromDays(30), TimeSpan.FromDays(180) },
                    MinValue = TimeSpan.FromHours(1),
                    MaxValue = TimeSpan.FromDays(180),
                    Adjustable = true,
                    Visible = true
                },
                LargeAttachmentThreshold = new PropertyDefinition<long> { DefaultValue = 5 * 1024 * 1024 },
                MaxAttachmentSize = new PropertyDefinition<long> { DefaultValue = 1024L * 1024 * 1024 },
                UploadChunkSize = new PropertyDefinition<int> { DefaultValue = ChunkSize }
            };
        }

        string StorageUrl(string verb, string id, int n)
        {
            return _base + "/blob/" + id + "/" + n + "?sig=" + Sign(verb + " " + id + "/" + n);
        }

        string Sign(string text)
        {
            using (var hmac = new HMACSHA256(_signingKey))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }

        static byte[] RandomBytes(int n)
        {
            var bytes = new byte[n];
            lock (Rng)
            {
                Rng.GetBytes(bytes);
            }
            return bytes;
        }

        static string NewId(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(RandomBytes(length).Select(b => chars[b % chars.Length]).ToArray());
        }

        static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        static string Html(string s)
        {
            return System.Net.WebUtility.HtmlEncode(s ?? "");
        }

    }
}
