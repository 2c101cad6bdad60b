using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.Tests.Support;
using Xunit;

namespace PritaTo.Tests.Server
{
    [Collection("Server")]
    public class StandInServerTests
    {
        private readonly StandInServer _server;

        public StandInServerTests(StandInServer server)
        {
            _server = server;
        }

        [Fact]
        public void SignedInUserSavesDraftAndGetsItBackWithItsPackage()
        {
            _server.SignIn("alice@example.org", "alice-secret");
            var package = new byte[] { 83, 76, 83, 68, 1, 2, 3 };
            using (var client = new PritaToClientWrapper())
            {
                SaveDraftResponse saved = client.Messages.SaveDraft(new SaveDraftRequest
                {
                    Message = new Message { Subject = "Draft subject", Recipients = { new Recipient { EmailAddress = "bob@example.org" } } },
                    Package = package
                });
                GetMessageResponse read = client.Messages.GetMessage(new GetMessageRequest { PickupID = saved.ID, ReturnPackage = true });

                Assert.Matches("^[A-Za-z0-9]+$", saved.ID);
                Assert.Equal("Draft subject", read.Message.Subject);
                Assert.Equal("alice@example.org", read.Message.From.EmailAddress);
                Assert.Equal(package, read.Package);
            }
        }

        [Fact]
        public void WrongPasswordAndUnknownSessionAreNotAuthorized()
        {
            Assert.Throws<FaultException<NotAuthorizedFault>>(() => _server.SignIn("alice@example.org", "wrong"));

            var unknown = new Session { Ticket = new byte[] { 1, 2, 3 }, Username = "alice@example.org", ExpiresOn = DateTime.UtcNow.AddHours(1) };
            using (var client = new PritaToClientWrapper(new Uri(_server.Url), unknown, false))
            {
                Assert.Throws<FaultException<NotAuthorizedFault>>(() => (object)client.Users.TransferSession(new TransferSessionRequest()));
            }
        }

        [Fact]
        public void StorageObjectUploadedInChunksReadsBackWhole()
        {
            _server.SignIn("alice@example.org", "alice-secret");
            var data = Enumerable.Range(0, 700 * 1024).Select(i => (byte)(i * 7)).ToArray();
            using (var client = new PritaToClientWrapper())
            {
                string objectId;
                using (var writer = new RemoteStorageWriterStream(client))
                {
                    writer.Write(data, 0, data.Length);
                    writer.Flush();
                    objectId = writer.ObjectID;
                }
                var read = new MemoryStream();
                using (var reader = new RemoteStorageReaderStream(client, objectId))
                {
                    reader.CopyTo(read);
                }

                Assert.Equal(data, read.ToArray());
            }
        }
    }
}
