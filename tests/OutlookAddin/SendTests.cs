/*
 * These tests send from the Outlook host with the add-in against the StandInServer. The
 * constructor signs in the sender and creates a private temp directory for the attachment files,
 * which Dispose deletes with its contents. One test sends a protected and an unprotected message
 * in a single host run and takes the pickup ID from the output. It then signs in as a recipient
 * and decodes the stored package with SecureMessageSerializer, comparing subject, body,
 * recipients, expiration and both attachments byte for byte. The other test attaches a sparse file
 * over the size limit and checks that sending is held back with the fault shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.Tests.Support;
using Xunit;

namespace PritaTo.Tests.OutlookAddin
{
    /// <summary>
    /// In the example host with the stand-in server: a protected message composed,
    /// sent through the server and read back by a recipient; an unprotected one left as it was;
    /// a validation fault shown in the send form.
    /// </summary>
    [Collection("Server")]
    public class SendTests : IDisposable
    {
        private readonly StandInServer _server;
        /// <summary>
        /// A GUID in the name keeps each instance's directory separate, and xUnit builds a new
        /// instance for every test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "SendTests" + Guid.NewGuid().ToString("N"));

        public SendTests(StandInServer server)
        {
            _server = server;
            // Leaves a signed-in session for the sender in the shared state before each test.
            _server.SignIn("alice@example.org", "alice-secret");
            Directory.CreateDirectory(_dir);
        }

        [Fact]
        public void ProtectedMailWithSmallAndLargeFileReachesItsRecipientsAndUnprotectedMailGoesAsItWas()
        {
            var small = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(small, "small notes");
            // Above the add-in's 15 MB threshold, so the file dialog inserts it as a protected reference.
            var large = Path.Combine(_dir, "figures.bin");
            var largeBytes = new byte[16 * 1024 * 1024];
            // A fixed seed fills the 16 MB buffer the same way on every run, and that buffer is
            // later compared with the decoded attachment.
            new Random(9).NextBytes(largeBytes);
            File.WriteAllBytes(large, largeBytes);

            // One host run covers both messages. The first has two recipients, the small
            // attachment, an ExpiryTime option and the large file chosen for the attach dialog;
            // the second turns protection off before sending.
            var lines = ConnectTests.RunHost(
                "compose", "bob@example.org,carol@example.org", "Quarterly report", "Hi Bob", small,
                "option", "ExpiryTime", "2100-01-01", "choose", large, "click", "btnAttachLargeFile", "send",
                "compose", "bob@example.org", "Plain", "Hi", small, "click", "chkDisableMessageProtection", "send", "quit");

            Assert.Contains(lines, l => l.StartsWith("option: ExpiryTime") && l.Contains("ddExpiration[enabled=True visible=True selecteditemindex=3]"));
            // Single fails the test unless exactly one send line exists for this subject.
            var sent = lines.Single(l => l.StartsWith("send: \"Quarterly report\""));
            // The protected message is held back by the add-in instead of going out through
            // Outlook, and its pickup ID is read from the same line.
            Assert.Contains("kept back by the add-in, its inspector closed;", sent);
            // Groups[1] is empty when the pattern does not match, which the NotEmpty check
            // catches.
            var pickupId = Regex.Match(sent, "\"Quarterly report\" IPM.Note.Custom.PritaTo pickup ID (\\w+)").Groups[1].Value;
            Assert.NotEmpty(pickupId);
            // The unprotected message goes through Outlook as a plain IPM.Note with its single
            // attachment.
            Assert.Contains(lines, l => l.StartsWith("send: \"Plain\" sent to bob@example.org with 1 attachment(s) notes.txt;") && l.Contains("\"Plain\" IPM.Note)"));

            // The message is read back under a recipient's session rather than the sender's.
            _server.SignIn("bob@example.org", "bob-secret");
            using (var client = new PritaToClientWrapper())
            {
                // With ReturnPackage set, the response carries the package bytes decoded below.
                GetMessageResponse response = client.Messages.GetMessage(new GetMessageRequest { PickupID = pickupId, ReturnPackage = true });
                Message message = response.Message;
                var package = new MemoryStream(response.Package);
                var serializer = new SecureMessageSerializer(message, null, new ClientStorageResolver(client));
                // The header and then the body are decoded from the same stream, both before any
                // attachment is decoded.
                serializer.DecodeHeader(package, true);
                serializer.DecodeBody(package);

                Assert.Equal("Quarterly report", message.Subject);
                Assert.Contains("Hi Bob", message.Body);
                Assert.Equal(new[] { "bob@example.org", "carol@example.org" }, message.Recipients.Select(r => r.EmailAddress).ToArray());
                Assert.Equal(TimeSpan.FromDays(180), message.Expiration);
                // The small file is embedded in the package, while the large one is stored as a
                // remote reference.
                Assert.Equal(new[] { "notes.txt Embedded", "figures.bin Remote" }, message.Attachments.Select(a => a.Name + " " + a.TransferMethod).ToArray());
                Assert.Equal("small notes", System.Text.Encoding.UTF8.GetString(Decode(serializer, package, 0)));
                // Index 1 is the large file, and its decoded bytes must equal the seeded buffer.
                Assert.Equal(largeBytes, Decode(serializer, package, 1));
            }
        }

        [Fact]
        public void AttachmentsOverThePolicyLimitShowTheSendFormWithTheFault()
        {
            // A sparse file: its size counts, its data is never read.
            var huge = Path.Combine(_dir, "archive.bin");
            using (var stream = File.Create(huge))
            {
                // SetLength makes a file of 1100 MB without writing data, which is over the 1 GB
                // total the policy allows.
                stream.SetLength(1100L * 1024 * 1024);
            }

            var lines = ConnectTests.RunHost("compose", "bob@example.org", "Archive", "Hi Bob", "choose", huge, "click", "btnAttachLargeFile", "send", "quit");

            var sent = lines.Single(l => l.StartsWith("send: \"Archive\""));
            // The add-in holds the message back and opens SendForm, which lists the recipient and
            // the size fault, and nothing reaches Sent Items.
            Assert.Contains("kept back by the add-in; window SendForm", sent);
            Assert.Contains("| bob@example.org |", sent);
            Assert.Contains("Total attachment size must be less than 1 GB.", sent);
            Assert.Contains("Sent Items: 0", sent);
        }

        public void Dispose()
        {
            // The recursive delete removes every file the test wrote.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Writes the attachment at that index into a new MemoryStream and returns its bytes; it
        /// uses the same package stream the header and body were decoded from.
        /// </summary>
        private static byte[] Decode(SecureMessageSerializer serializer, MemoryStream package, int index)
        {
            var output = new MemoryStream();
            serializer.DecodeAttachment(index, package, output);
            return output.ToArray();
        }
    }
}
