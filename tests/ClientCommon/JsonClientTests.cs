/*
 * Runs PritaToClient against a one-shot HttpListener on the loopback address to check how JSON
 * calls are sent and how replies become results, events or exceptions. Each test opens a listener
 * on a free port and starts ServeOnce on a pool thread to answer a single request with a canned
 * status and body. It then makes one LoginUser call. The first test also reads back what the
 * client sent; the other two only check the exception that comes out.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.MessageContracts;
using Xunit;

namespace PritaTo.Tests.ClientCommon
{
    public class JsonClientTests
    {
        /// <summary>
        /// Answers one request with the given status and body, and hands back the request body.
        /// </summary>
        private static Task<string> ServeOnce(HttpListener listener, int status, string body)
        {
            return Task.Run(() =>
            {
                var context = listener.GetContext();
                string request;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // Putting the URL path ahead of the body lets the first test check the
                    // endpoint and the JSON payload in one string.
                    request = context.Request.Url.AbsolutePath + " " + reader.ReadToEnd();
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                return request;
            });
        }

        private static HttpListener Listen(out Uri url)
        {
            // Binding to port 0 makes the system pick a free port; the TCP listener is stopped at
            // once so HttpListener can take that same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            url = new Uri("http://127.0.0.1:" + port + "/");
            var listener = new HttpListener();
            listener.Prefixes.Add(url.ToString());
            listener.Start();
            return listener;
        }

        [Fact]
        public void NewSessionInResponseRaisesSessionUpdatedAndCredentialsAreSent()
        {
            Uri url;
            using (var listener = Listen(out url))
            {
                // The reply carries a NewSession; the test requires its Username and Ticket to
                // reach the SessionUpdated handler, with the Ticket text arriving as the bytes 1,
                // 2, 3 asserted below.
                var served = ServeOnce(listener, 200, "{\"ExpiredAuthenticationMethods\":[],\"NewSession\":{\"Ticket\":\"AQID\",\"Username\":\"alice@example.org\",\"ExpiresOn\":\"2099-01-01T00:00:00Z\",\"AuthenticationMethods\":[\"Password\"]}}");
                var client = new PritaToClient(url, "alice@example.org", "tests");
                // The password set here must appear in the request body next to the username given
                // to the constructor.
                client.UsePassword("secret");
                Session updated = null;
                client.SessionUpdated += (sender, session) => updated = session;

                LoginUserResponse response = client.Users.LoginUser(new LoginUserRequest { ReturnExpiredAuthenticationMethods = true });

                Assert.NotNull(response);
                Assert.Equal("alice@example.org", updated.Username);
                Assert.Equal(new byte[] { 1, 2, 3 }, updated.Ticket);
                // Result blocks until ServeOnce has answered, so the captured request is complete
                // before it is inspected.
                var request = served.Result;
                Assert.StartsWith("/API.json/Users/LoginUser ", request);
                Assert.Contains("\"Username\":\"alice@example.org\"", request);
                Assert.Contains("\"Password\":\"secret\"", request);
            }
        }

        [Fact]
        public void NotAuthorizedFaultBecomesTypedFaultException()
        {
            Uri url;
            using (var listener = Listen(out url))
            {
                // The served task is not awaited; a 401 status with a Fault of FaultType
                // NotAuthorized must surface as FaultException of NotAuthorizedFault carrying the
                // fault's Message.
                ServeOnce(listener, 401, "{\"Fault\":{\"FaultType\":\"NotAuthorized\",\"Message\":\"Wrong password.\",\"Detail\":{\"ReasonCode\":\"NotEnoughFactors\"}}}");
                var client = new PritaToClient(url, "alice@example.org", "tests");

                // The cast to object lets the lambda bind to the Func<object> overload of
                // Assert.Throws.
                var fault = Assert.Throws<FaultException<NotAuthorizedFault>>(() => (object)client.Users.LoginUser(new LoginUserRequest()));

                Assert.Equal("Wrong password.", fault.Message);
            }
        }

        [Fact]
        public void NonJsonErrorBodyBecomesCommunicationException()
        {
            Uri url;
            using (var listener = Listen(out url))
            {
                ServeOnce(listener, 500, "<html>oops</html>");
                var client = new PritaToClient(url, "alice@example.org", "tests");

                // Assert.Throws matches the exact type, so a subclass such as FaultException would
                // fail here; an HTML error body must give a plain CommunicationException.
                Assert.Throws<CommunicationException>(() => (object)client.Users.LoginUser(new LoginUserRequest()));
            }
        }
    }
}
