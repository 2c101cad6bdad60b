// Stand-in for the vendor's web service, for machines without it: an HttpListener on
// 127.0.0.1:<port> serving the JSON API (Service.cs), signed storage upload/download URLs,
// the OAuth2 authorize and token endpoints single sign-on uses, and plain HTML pages at the
// web URLs it hands out. Usage: PritaToServer.exe <port> [<usersfile>]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.OAuth2Client;

namespace PritaTo.Server
{
    static class Program
    {
        /// <summary>
        /// Sends PropertyDefinition values through their typed members only (DefaultValue, not DefaultValueBase).
        /// </summary>
        class WireContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member.DeclaringType == typeof(PropertyDefinitionBase) && member.Name.EndsWith("Base"))
                    property.Ignored = true;
                return property;
            }
        }

        static readonly IContractResolver Resolver = new WireContractResolver();

        public static string ToJson(object value)
        {
            var settings = JsonWebServiceHelper.SerializerSettings;
            settings.ContractResolver = Resolver;
            return JsonConvert.SerializeObject(value, Formatting.None, settings);
        }

        static void Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: PritaToServer.exe <port> [<usersfile>]");
                Environment.Exit(2);
                return;
            }
            var service = new Service();
            var usersFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt");
            int users = service.LoadUsers(usersFile);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("PritaToServer: http://127.0.0.1:{0}/ with {1} users from {2}", port, users, usersFile);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(service, context));
            }
        }

        static void Handle(Service service, HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            var baseUrl = "http://" + request.Url.Authority;
            bool api = path.StartsWith("/API.json/");
            string contentType = "text/html; charset=utf-8";
            byte[] output;
            try
            {
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                var query = ParseForm(request.Url.Query.TrimStart('?'));

                if (api && request.HttpMethod == "POST")
                {
                    var parts = path.Substring(10).Split('/');
                    contentType = "application/json; charset=utf-8";
                    output = Encoding.UTF8.GetBytes(service.Call(parts[0], parts.Length > 1 ? parts[1] : "", Encoding.UTF8.GetString(body), baseUrl));
                }
                else if (path.StartsWith("/blob/"))
                {
                    contentType = "application/octet-stream";
                    output = service.Storage(request.HttpMethod, path, query["sig"], body);
                }
                else if (path == OAuth2PritaToCoreConstants.AuthorizationRequestEndpointPath)
                {
                    string redirect;
                    output = Encoding.UTF8.GetBytes(service.Authorize(query, baseUrl, out redirect) ?? "");
                    if (redirect != null)
                    {
                        response.StatusCode = 302;
                        response.RedirectLocation = redirect;
                    }
                }
                else if (path == OAuth2PritaToCoreConstants.TokenRequestEndpointPath && request.HttpMethod == "POST")
                {
                    int status;
                    contentType = "application/json; charset=utf-8";
                    output = Encoding.UTF8.GetBytes(service.Token(ParseForm(Encoding.UTF8.GetString(body)), out status));
                    response.StatusCode = status;
                }
                else if (path == OAuth2ClientConstants.AuthorizationGrantResponseUrlPath)
                {
                    output = Encoding.UTF8.GetBytes(Service.Page("Signed in", "<p>You are signed in. You can close this window.</p>"));
                }
                else if (path.StartsWith("/web/"))
                {
                    bool post = request.HttpMethod == "POST";
                    output = Encoding.UTF8.GetBytes(service.Web(path.Substring(5), query, post));
                }
                else
                {
                    throw new ServiceFault(404, "NotFound", "Not found: " + path);
                }
            }
            catch (Exception ex)
            {
                var fault = ex as ServiceFault ?? new ServiceFault(500, "Internal", ex.Message);
                if (!(ex is ServiceFault))
                    Console.WriteLine(ex);
                response.StatusCode = fault.Status;
                if (api)
                {
                    contentType = "application/json; charset=utf-8";
                    output = Encoding.UTF8.GetBytes(ToJson(new { Fault = new { fault.FaultType, fault.Message, fault.Detail } }));
                }
                else
                {
                    output = Encoding.UTF8.GetBytes(Service.Page("Error " + fault.Status, "<p>" + WebUtility.HtmlEncode(fault.Message) + "</p>"));
                }
            }
            Console.WriteLine("{0:HH:mm:ss} {1} {2} {3}", DateTime.Now, request.HttpMethod, request.Url.PathAndQuery, response.StatusCode);
            try
            {
                response.ContentType = contentType;
                response.ContentLength64 = output.Length;
                response.OutputStream.Write(output, 0, output.Length);
                response.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Response failed: " + ex.Message);
            }
        }

        static NameValueCollection ParseForm(string text)
        {
            var result = new NameValueCollection();
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                Func<string, string> decode = s => Uri.UnescapeDataString(s.Replace('+', ' '));
                result[decode(eq < 0 ? pair : pair.Substring(0, eq))] = decode(eq < 0 ? "" : pair.Substring(eq + 1));
            }
            return result;
        }
    }

    partial class Service
    {
        readonly Dictionary<string, Tuple<UserEntry, DateTime>> _grants = new Dictionary<string, Tuple<UserEntry, DateTime>>();

        /// <summary>
        /// PUT stores segment n of a storage object, GET returns it; both need the URL's signature.
        /// </summary>
        public byte[] Storage(string verb, string path, string sig, byte[] body)
        {
            var parts = path.Split('/');
            StorageObject storage;
            int n;
            lock (_lock)
            {
                if (parts.Length != 4 || !_storage.TryGetValue(parts[2], out storage) || !int.TryParse(parts[3], out n) || n < 0 || n >= storage.Segments.Count)
                    throw new ServiceFault(404, "NotFound", "No such storage segment.");
                if (sig != Sign(verb + " " + parts[2] + "/" + n))
                    throw new ServiceFault(403, "NotAuthorized", "The signature of this URL is not valid.");
                if (verb == "PUT")
                {
                    storage.Segments[n] = body;
                    return new byte[0];
                }
                if (storage.Segments[n] == null)
                    throw new ServiceFault(404, "NotFound", "This segment has not been uploaded.");
                return storage.Segments[n];
            }
        }

        /// <summary>
        /// The identity provider's side of the authorization endpoint: it trusts login_hint for a user of
        /// that provider (asking for it when missing) and redirects to the client's callback with a code.
        /// </summary>
        public string Authorize(NameValueCollection q, string baseUrl, out string redirect)
        {
            redirect = null;
            lock (_lock)
            {
                if (q["client_id"] != OAuth2ClientConstants.ClientID || q["response_type"] != "code")
                    throw new ServiceFault(400, "Validation", "Unknown client_id or response_type.");
                UserEntry user;
                var hint = q["login_hint"];
                if (string.IsNullOrEmpty(hint) || !_users.TryGetValue(hint, out user) || user.IdentityProvider == null
                    || (q["pritato_idp_hint"] != null && q["pritato_idp_hint"] != user.IdentityProvider))
                {
                    var hidden = string.Concat(q.AllKeys.Where(k => k != "login_hint").Select(k => "<input type=\"hidden\" name=\"" + Html(k) + "\" value=\"" + Html(q[k]) + "\">"));
                    return Page("Sign in", (string.IsNullOrEmpty(hint) ? "" : "<p>" + Html(hint) + " is not a user of this identity provider.</p>")
                        + "<form method=\"get\">" + hidden + "Email address: <input name=\"login_hint\"> <button type=\"submit\">Sign in</button></form>");
                }
                var code = NewId(32);
                _grants[code] = Tuple.Create(user, DateTime.UtcNow.AddMinutes(5));
                redirect = baseUrl + OAuth2ClientConstants.AuthorizationGrantResponseUrlPath + "?code=" + code + "&state=" + Uri.EscapeDataString(q["state"] ?? "");
                return null;
            }
        }

        /// <summary>
        /// Exchanges a code for an access token; the token's ASCII bytes are the session ticket.
        /// </summary>
        public string Token(NameValueCollection form, out int status)
        {
            lock (_lock)
            {
                Tuple<UserEntry, DateTime> grant;
                var code = form["code"] ?? "";
                string error = form["grant_type"] != "authorization_code" ? "unsupported_grant_type"
                    : form["client_id"] != OAuth2ClientConstants.ClientID ? "invalid_client"
                    : !_grants.TryGetValue(code, out grant) || grant.Item2 < DateTime.UtcNow ? "invalid_grant" : null;
                if (error != null)
                {
                    status = 400;
                    return JsonConvert.SerializeObject(new Dictionary<string, string> { { "error", error } });
                }
                var user = _grants[code].Item1;
                _grants.Remove(code);
                var token = NewId(40);
                NewSession(user, Encoding.ASCII.GetBytes(token), AuthenticationMethod.IdentityProviderAssertion, true);
                status = 200;
                return JsonConvert.SerializeObject(new Dictionary<string, object> { { "access_token", token }, { "token_type", "Bearer" }, { "expires_in", (int)SessionLifetime.TotalSeconds } });
            }
        }

        /// <summary>
        /// The web app's pages, opened with a TransferSession token (t) and a draft or pickup ID (id).
        /// </summary>
        public string Web(string action, NameValueCollection q, bool post)
        {
            lock (_lock)
            {
                Session session = null;
                var t = q["t"];
                if (t != null && (!_transfers.TryGetValue(t, out session) || session.ExpiresOn <= DateTime.UtcNow))
                    throw new ServiceFault(401, "NotAuthorized", "This link has expired. Open it again from PritaTo.");
                var user = session == null ? null : _users[session.Username];
                Rcpt rc;
                var item = q["id"] == null ? null : Find(q["id"], out rc);
                var self = "/web/" + action + "?t=" + Uri.EscapeDataString(t ?? "") + "&id=" + Uri.EscapeDataString(q["id"] ?? "");

                switch (action)
                {
                    case "ComposeDraft":
                        if (item == null && user != null)
                            return Page("New message", "<p>From " + Html(user.Email) + "</p>");
                        RequireSender(item, user);
                        if (post && item.IsDraft)
                            Send(item);
                        return item.IsDraft
                            ? Page("Draft", Describe(item) + "<form method=\"post\" action=\"" + Html(self) + "\"><button type=\"submit\">Send</button></form>")
                            : Page("Message sent", Describe(item) + "<ul>" + string.Concat(item.Rcpts.Select(x => "<li>" + Html(x.Recipient.EmailAddress)
                                + ": <a href=\"/web/ViewMessage?id=" + x.PickupID + "\">" + x.PickupID + "</a></li>")) + "</ul>");
                    case "Revoke":
                        RequireSender(item, user);
                        if (post && !item.Revoked)
                        {
                            item.Revoked = true;
                            item.Log.Add(DateTime.UtcNow.ToString("u") + " revoked by " + user.Email);
                        }
                        return Page("Revoke", Describe(item) + (item.Revoked ? "" : "<form method=\"post\" action=\"" + Html(self) + "\"><button type=\"submit\">Revoke</button></form>"));
                    case "ViewMessageLog":
                        RequireSender(item, user);
                        return Page("Message log", Describe(item) + "<ul>" + string.Concat(item.Log.Select(l => "<li>" + Html(l) + "</li>")) + "</ul>");
                    case "ViewMessage":
                    case "Print":
                        if (item == null)
                            throw ServiceFault.Invalid("id", "No message given.", ValidationReason.MissingValue);
                        return Page(item.Message.Subject, Describe(item) + "<p>Open this message in PritaTo to read it.</p>");
                    case "Inbox":
                    case "Sent":
                        if (user == null)
                            throw new ServiceFault(401, "NotAuthorized", "Please sign in.");
                        var rows = action == "Sent"
                            ? _items.Values.Where(i => i.Sent != null && Same(i.Sender, user.Email)).Select(i => Tuple.Create(i, i.SenderPickupID))
                            : _items.Values.SelectMany(i => i.Rcpts.Where(x => Same(x.Recipient.EmailAddress, user.Email)).Select(x => Tuple.Create(i, x.PickupID)));
                        return Page(action, "<table><tr><th>Sent</th><th>From</th><th>To</th><th>Subject</th><th>Status</th><th>Pickup ID</th></tr>"
                            + string.Concat(rows.OrderByDescending(x => x.Item1.Sent).Select(x => "<tr><td>" + x.Item1.Sent.Value.ToString("u") + "</td><td>" + Html(x.Item1.Sender)
                                + "</td><td>" + Html(string.Join(", ", x.Item1.Rcpts.Select(c => c.Recipient.EmailAddress))) + "</td><td>" + Html(x.Item1.Message.Subject)
                                + "</td><td>" + StatusOf(x.Item1) + "</td><td><a href=\"/web/ViewMessage?id=" + x.Item2 + "\">" + x.Item2 + "</a></td></tr>")) + "</table>");
                    case "EditProfile":
                        if (user == null)
                            throw new ServiceFault(401, "NotAuthorized", "Please sign in.");
                        return Page("Profile", "<p>Name: " + Html(user.DisplayName) + "<br>Email address: " + Html(user.Email)
                            + "<br>Sign-in: " + (user.IdentityProvider != null ? "single sign-on (" + Html(user.IdentityProvider) + ")" : "password") + "</p>");
                    default:
                        return Page(action, "<p>" + Html(action) + (user != null ? " for " + Html(user.Email) : q["email"] != null ? " for " + Html(q["email"]) : "") + "</p>");
                }
            }
        }

        static void RequireSender(Item item, UserEntry user)
        {
            if (item == null)
                throw ServiceFault.Invalid("id", "No message given.", ValidationReason.MissingValue);
            if (user == null || !Same(user.Email, item.Sender))
                throw new ServiceFault(403, "NotAuthorized", "Only the sender may do this.");
        }

        static string Describe(Item item)
        {
            var m = item.Message;
            return "<p>From: " + Html(item.Sender)
                + "<br>To: " + Html(string.Join(", ", (m.Recipients ?? new List<Recipient>()).Select(x => x.EmailAddress)))
                + "<br>Subject: " + Html(m.Subject)
                + "<br>" + (item.Sent != null ? "Sent: " + item.Sent.Value.ToString("u") + "<br>Status: " + StatusOf(item) : "Saved: " + item.Created.ToString("u"))
                + "<br>Attachments: " + (m.Attachments?.Count ?? 0)
                + "<br>Encrypted package: " + (item.Package?.Length ?? 0) + " bytes</p>";
        }

        public static string Page(string title, string body)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + Html(title) + "</title></head><body><h1>"
                + Html(title) + "</h1>" + body + "</body></html>";
        }
    }
}
