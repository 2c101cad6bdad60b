using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.OutlookAddin;
using PritaTo.Stubs.OutlookHost;
using PritaTo.Tests.Support;
using Xunit;

namespace PritaTo.Tests.OutlookAddin
{
    /// <summary>
    /// Alice sends bob a secure message; bob's Outlook (the example host) gets its
    /// notification with the pickup header, recognises it and reads it with the add-in.
    /// </summary>
    [Collection("Server")]
    public class ReadTests
    {
        /// <summary>
        /// Property name under which Received stores the raw header block on a mail item before the
        /// add-in's receive step reads the item.
        /// </summary>
        private const string Headers = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";
        /// <summary>
        /// One in-process host application for the recipient, shared by the static constructor and
        /// every item built by Received.
        /// </summary>
        private static readonly OutlookApplication Outlook = new OutlookApplication("bob@example.org");
        /// <summary>
        /// The add-in assembly, reached through a public type so that its other types can be looked
        /// up by name for reflection.
        /// </summary>
        private static readonly Assembly Addin = typeof(Theme).Assembly;
        private readonly StandInServer _server;

        /// <summary>
        /// Runs once, before any test of the class. The wrapper type is looked up by name and
        /// created through Activator with a null first argument and the shared host.
        /// </summary>
        static ReadTests()
        {
            // The add-in reads the Outlook version from ApplicationWrapper.Current and loads its
            // MAPI library before the host's store touches it, as in Outlook.
            Activator.CreateInstance(Addin.GetType("PritaTo.OutlookAddin.ApplicationWrapper"), new object[] { null, Outlook });
            ComposeMessageSettings.GetForItem(new OutlookMailItem(Outlook, null));
        }

        /// <summary>
        /// xUnit injects the collection fixture, so every class in the "Server" collection shares
        /// one server process and its sign-in state.
        /// </summary>
        public ReadTests(StandInServer server)
        {
            _server = server;
        }

        [Fact]
        public void ReceivedMailGetsItsClassFromTheContentClassAndItsPickupIdFromTheHeader()
        {
            Assert.Equal("IPM.Note.Custom.PritaTo", Received("Content-Class: urn:content-class:custom.PritaTo\r\nX-PritaTo-PickupID: <Ab12@pt.example>\r\n").MessageClass);
            Assert.Equal("IPM.Note.Custom.PritaToReadReceipt", Received("Content-Class: urn:content-class:custom.PritaToReadReceipt\r\n").MessageClass);
            // Without a Content-Class header, the class is taken straight from the Exchange
            // organisation header.
            Assert.Equal("IPM.Note.Custom.PritaTo", Received("X-MS-Exchange-Organization-MessageClass: IPM.Note.Custom.PritaTo\r\n").MessageClass);
            // A pickup header alone does not promote the class: with the standard mail content
            // class the item stays IPM.Note.
            Assert.Equal("IPM.Note", Received("Content-Class: urn:content-class:MailItem\r\nX-PritaTo-PickupID: <Ab12@pt.example>\r\n").MessageClass);

            var getPickupId = Addin.GetType("PritaTo.OutlookAddin.MailItemHelper").GetMethod("GetPickupID");
            Assert.Equal("Ab12", getPickupId.Invoke(null, new object[] { Received("X-PritaTo-PickupID: <Ab12@pt.example>\r\n") }));
            // Null both when the header block has no pickup line and when the item never received
            // a header property at all.
            Assert.Null(getPickupId.Invoke(null, new object[] { Received("Subject: no pickup\r\n") }));
            Assert.Null(getPickupId.Invoke(null, new object[] { new OutlookMailItem(Outlook, null) }));
        }

        [Fact]
        public void RecipientReadsBodyAndBothAttachmentsAsSentThenPrintsAndReplies()
        {
            // A fresh temp directory holds the attachment sources and a "saved" subfolder; finally
            // deletes it recursively.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var small = Encoding.UTF8.GetBytes("Q3 figures, embedded in the package.");
            // 300 * 1024 random bytes, seeded with 7 so runs are repeatable; the form region is
            // expected to list this file as "chart.bin (300 KB)".
            var large = new byte[300 * 1024];
            new Random(7).NextBytes(large);
            // The small file is embedded in the package and the large one uploaded remotely, so
            // both transfer paths are checked byte for byte after saving.
            var pickupId = Send(new Recipient { RecipientType = RecipientType.To, EmailAddress = "bob@example.org" }, "Figures", "<p>Figures for <b>Q3</b></p>",
                Attach(dir, "figures.txt", small, AttachmentTransferMethod.Embedded), Attach(dir, "chart.bin", large, AttachmentTransferMethod.Remote));
            var reported = 0;
            // Counts server log lines for successful activity reports; the handler runs on the
            // server's output thread and is detached in finally.
            DataReceivedEventHandler count = (sender, e) => { if (e.Data != null && e.Data.Contains("/Messages/ReportMessageActivity 200")) reported++; };
            var saved = Directory.CreateDirectory(Path.Combine(dir, "saved")).FullName;
            _server.SignIn("bob@example.org", "bob-secret");
            _server.OutputReceived += count;
            // Scanning of incoming mail is off for this run; finally sets it to Auto, not to
            // whatever value was there before.
            PritaToSettings.CurrentUser.ScanIncomingMode = PritaToSettings.IncomingScanMode.Disable;
            try
            {
                // The second delivery carries an unknown pickup ID and is opened in the web app
                // first. Each answer is given before the click whose dialog it responds to.
                var lines = RunHost(saved,
                    "deliver", "alice@example.org", "Figures", "Content-Class:urn:content-class:custom.PritaTo", "X-PritaTo-PickupID:<" + pickupId + "@127.0.0.1>",
                    "deliver", "alice@example.org", "Lost", "Content-Class:urn:content-class:custom.PritaTo", "X-PritaTo-PickupID:<nosuch@127.0.0.1>",
                    "select", "2", "click", "View In Web App",
                    "select", "1", "wait", "3000",
                    "answer", "Open", "click", "chart.bin",
                    "answer", "OK", "click", "Save All Attachments...",
                    "click", "FilePrintQuick", "click", "Reply", "quit");

                // At delivery the item is still plain IPM.Note; only on selection does it carry
                // the custom class and show the form region.
                Assert.Contains(lines, l => l.StartsWith("deliver: Inbox 1 \"Figures\"") && l.EndsWith("class IPM.Note"));
                Assert.Contains(lines, l => l.StartsWith("select: Inbox 1 \"Figures\": class IPM.Note.Custom.PritaTo; reading pane: form region"));
                // Exactly one wait line must exist. It must hold the sender's name and address,
                // the recipient, the subject, the raw HTML body and both attachment entries; the
                // small file's size is not checked.
                var shown = lines.Single(l => l.StartsWith("wait: form region shows: "));
                foreach (var part in new[] { "Alice", "<alice@example.org>", "bob@example.org", "Figures", "<p>Figures for <b>Q3</b></p>", "figures.txt (", "chart.bin (300 KB)" })
                    Assert.Contains(part, shown);
                // The save dialog defaults to the host's working directory, so both attachments
                // land in "saved" and must equal the originals.
                Assert.Equal(small, File.ReadAllBytes(Path.Combine(saved, "figures.txt")));
                Assert.Equal(large, File.ReadAllBytes(Path.Combine(saved, "chart.bin")));
                // Opened entries come in script order: the web view of the unknown message, the
                // remote attachment, then the print page from quick print.
                var opened = File.ReadAllLines(Path.Combine(saved, "opened.log"));
                Assert.Contains("/web/ViewMessage?", opened[0]);
                Assert.EndsWith("chart.bin", opened[1]);
                Assert.Contains("/web/Print?", opened[2]);
                Assert.Equal(3, reported);
                // The reply goes to the sender with no attachments carried over. It quotes the
                // sender's display name with HTML-escaped angle brackets and keeps the original
                // HTML body.
                Assert.Contains(lines, l => l.StartsWith("click: Reply; inspector 1 \"RE: Figures\" to alice@example.org, 0 attachment(s): ") && l.Contains("Alice Archer &lt;alice@example.org&gt;") && l.Contains("<p>Figures for <b>Q3</b></p>"));
                // The compose ribbon opened for the reply has its Send Secure toggle pressed.
                Assert.Contains(lines, l => l.StartsWith("click: Microsoft.Outlook.Mail.Compose") && l.Contains("PT_SendProtected[label=Send Secure pressed=True"));
            }
            finally
            {
                _server.OutputReceived -= count;
                PritaToSettings.CurrentUser.ScanIncomingMode = PritaToSettings.IncomingScanMode.Auto;
                Account.ClearSession();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void RecipientWithoutAccountGetsTheSharedSecretChosenInTheSendFormAndOpensOnlyWithTheRightAnswer()
        {
            string notice = null;
            // Keeps the last server log line addressed to the new recipient; its pickup header is
            // later cut out by a regex.
            DataReceivedEventHandler noticed = (sender, e) => { if (e.Data != null && e.Data.StartsWith("Notice to newcomer@elsewhere.example: ")) notice = e.Data; };
            _server.SignIn("alice@example.org", "alice-secret");
            _server.OutputReceived += noticed;
            try
            {
                // The sender composes to an address with no account, and the add-in's send form is
                // answered by choosing a shared secret with a question and the answer "Tiger".
                var sent = ConnectTests.RunHost("compose", "newcomer@elsewhere.example", "Plans", "Meet at noon", "send",
                    "answer", "radioSharedSecret=True", "cbQuestion=Where did we first meet?", "txtAnswer=Tiger", "Send", "wait", "5000", "quit");
                // Cleared so the second host run does not reuse the sender's session.
                Account.ClearSession();
                // The regex takes the pickup header up to the first ">". If no notice line was
                // seen, notice is still null and Regex.Match throws.
                var lines = ConnectTests.RunHost("-account", "newcomer@elsewhere.example",
                    "deliver", "alice@example.org", "Plans", "Content-Class:urn:content-class:custom.PritaTo", Regex.Match(notice, "X-PritaTo-PickupID:<[^>]+>").Value,
                    "select", "1",
                    "answer", "txtAnswer=Lion", "OK", "click", "View message", "click", "Retry",
                    "answer", "txtAnswer=Tiger", "OK", "click", "View message", "quit");

                // The send is held back and the send form opened because the recipient has no
                // account.
                Assert.Contains(sent, l => l.StartsWith("send: \"Plans\" kept back by the add-in; window SendForm") && l.Contains("newcomer@elsewhere.example has no account"));
                Assert.Contains(lines, l => l.StartsWith("deliver: Inbox 1 \"Plans\"") && l.EndsWith("class IPM.Note.Custom.PritaTo"));
                var prompts = lines.Where(l => l.StartsWith("select: form region shows: ") || l.StartsWith("click: form region shows: ")).ToList();
                // Four prompts: the first verification, the wrong-answer message, verification
                // again after Retry, and the body after the right answer.
                Assert.Equal(4, prompts.Count);
                Assert.Contains("Verify your identity to view your secure message.", prompts[0]);
                Assert.Contains("The answer is not correct.", prompts[1]);
                Assert.Contains("Verify your identity to view your secure message.", prompts[2]);
                // The body must not appear before the right answer is given.
                Assert.DoesNotContain(prompts.Take(3), p => p.Contains("Meet at noon"));
                Assert.Contains("Meet at noon", prompts[3]);
            }
            finally
            {
                _server.OutputReceived -= noticed;
                Account.ClearSession();
            }
        }

        [Fact]
        public void ExplorerReadButtonOpensTheSelectedProtectedMailAndTheReplyButtonQuotesIt()
        {
            // No attachments are passed, so the params array is empty and nothing is uploaded.
            var pickupId = Send(new Recipient { RecipientType = RecipientType.To, EmailAddress = "bob@example.org" }, "Report", "<p>Numbers for bob</p>");
            _server.SignIn("bob@example.org", "bob-secret");
            try
            {
                // A plain mail from another sender is delivered and selected first, to compare the
                // explorer button's visibility against the protected mail.
                var lines = RunHost(Path.GetTempPath(),
                    "deliver", "carol@example.org", "Plain", "select", "1",
                    "deliver", "alice@example.org", "Report", "Content-Class:urn:content-class:custom.PritaTo", "X-PritaTo-PickupID:<" + pickupId + "@127.0.0.1>",
                    "select", "2", "click", "btnExplorerReadMessage", "wait", "3000", "click", "btnExplorerReply", "wait", "500", "quit");

                var explorer = lines.Where(l => l.StartsWith("select: Microsoft.Outlook.Explorer")).ToList();
                // The read button is enabled in both cases but visible only while the protected
                // mail is selected.
                Assert.Contains("btnExplorerReadMessage[label=Read PritaTo Message enabled=True visible=False]", explorer[0]);
                Assert.Contains("btnExplorerReadMessage[label=Read PritaTo Message enabled=True visible=True]", explorer[1]);
                Assert.Contains(lines, l => l.StartsWith("click: btnExplorerReadMessage; Microsoft.Outlook.Mail.Read") && l.Contains("btnExplorerReply[enabled=True visible=True]"));
                Assert.Contains(lines, l => l.StartsWith("wait: form region shows: ") && l.Contains("<p>Numbers for bob</p>"));
                Assert.Contains(lines, l => l.StartsWith("click: btnExplorerReply; Microsoft.Outlook.Mail.Compose") && l.Contains("PT_SendProtected[label=Send Secure pressed=True"));
                // The compose page shows the quoted body as text, without its HTML tags.
                Assert.Contains(lines, l => l.StartsWith("wait: page Message shows: ") && l.Contains("Numbers for bob"));
            }
            finally
            {
                Account.ClearSession();
            }
        }

        [Fact]
        public void ProtectedInlineReplyIsRefusedAndAPlainOneSends()
        {
            var pickupId = Send(new Recipient { RecipientType = RecipientType.To, EmailAddress = "bob@example.org" }, "Report", "<p>Numbers for bob</p>");
            _server.SignIn("bob@example.org", "bob-secret");
            try
            {
                // An inline reply to the plain mail is sent; the same action on the protected mail
                // must be refused.
                var lines = RunHost(Path.GetTempPath(),
                    "deliver", "carol@example.org", "Plain", "select", "1", "inline", "reply", "send",
                    "deliver", "alice@example.org", "Report", "Content-Class:urn:content-class:custom.PritaTo", "X-PritaTo-PickupID:<" + pickupId + "@127.0.0.1>",
                    "select", "2", "wait", "3000", "inline", "reply", "send", "quit");

                Assert.Contains(lines, l => l.StartsWith("send: \"RE: Plain\" sent to carol@example.org"));
                // Refusing the protected inline reply shows an error box about encryption options,
                // and the mail is kept back.
                Assert.Contains(lines, l => l.StartsWith("dialog: MessageBoxForm") && l.Contains("error determining the encryption options"));
                Assert.Contains(lines, l => l.StartsWith("send: \"RE: Report\" kept back by the add-in;"));
            }
            finally
            {
                Account.ClearSession();
            }
        }

        /// <summary>
        /// A mail item received with these transport headers, after PrepareReceivedMessageAction.
        /// </summary>
        private static OutlookMailItem Received(string headers)
        {
            var item = new OutlookMailItem(Outlook, null);
            item.PropertyAccessor.SetProperty(Headers, headers);
            // ProcessMessage is static and changes the item in place; the same item is then
            // returned for its class and pickup ID.
            Addin.GetType("PritaTo.OutlookAddin.PrepareReceivedMessageAction").GetMethod("ProcessMessage").Invoke(null, new object[] { item });
            return item;
        }

        /// <summary>
        /// Sends a secure message as alice the way the add-in does: CreateMessage, the remote
        /// attachments encrypted and uploaded, the package built, SendMessage. Returns the
        /// recipient's pickup ID.
        /// </summary>
        private string Send(Recipient recipient, string subject, string body, params PritaTo.Client.Common.DataContracts.Attachment[] attachments)
        {
            // Leaves the sender's session in the shared state that PritaToClientWrapper uses.
            _server.SignIn("alice@example.org", "alice-secret");
            using (var pt = new PritaToClientWrapper())
            {
                var recipients = new List<Recipient> { recipient };
                // Zero: the message never expires.
                CreateMessageResponse created = pt.Messages.CreateMessage(new CreateMessageRequest { Message = new Message { Subject = subject, Recipients = recipients, MessageType = MessageType.Normal, Expiration = TimeSpan.Zero } });
                var resolver = new ClientStorageResolver(pt);
                foreach (var attachment in attachments.Where(a => a.TransferMethod == AttachmentTransferMethod.Remote))
                {
                    using (var source = SecureMessageSerializer.UpdateAndMakeEncryptedAttachmentStream(attachment, resolver))
                    using (var target = new RemoteStorageWriterStream(pt))
                    {
                        StreamHelper.CopyStream(target, source, null);
                        target.Flush();
                        attachment.StorageObjectID = target.ObjectID;
                    }
                }
                var message = created.Message;
                message.Subject = subject;
                message.Body = body;
                message.BodyFormat = ContentFormat.Html;
                message.Recipients = recipients;
                message.EncryptionScheme = EncryptionScheme.AES;
                // A fresh AES key for every message.
                message.EncryptionKey = SecureMessageSerializer.GenerateEncryptionKey(EncryptionScheme.AES);
                message.Attachments = attachments.ToList();
                var serializer = new SecureMessageSerializer(message, new ClientContext { ServerUrl = new Uri(_server.Url) }, resolver);
                var bodyStream = new MemoryStream();
                serializer.EncodeBody(bodyStream);
                var header = new MemoryStream();
                // The package is the encoded header, bound to the pickup ID, followed by the
                // encoded body.
                serializer.EncodeHeader(header, message.PickupID);
                message.PackageBody = StreamHelper.Combine(header.ToArray(), bodyStream.ToArray());
                message.PackageFormat = PackageFormat.SENDIT;
                // The request itself carries no body and only size, storage ID and transfer method
                // for each attachment; names and content travel only in the package.
                message.Body = null;
                message.Attachments = attachments.Select(a => new PritaTo.Client.Common.DataContracts.Attachment { Size = a.Size, StorageObjectID = a.StorageObjectID, TransferMethod = a.TransferMethod }).ToList();
                // The server takes on delivery. Single fails unless exactly one notification comes
                // back, one per recipient here.
                SendMessageResponse sent = pt.Messages.SendMessage(new SendMessageRequest { Message = message, DeliveryResponsibility = DeliveryResponsibility.Server });
                // Cleared so the test's next SignIn starts from an empty session.
                Account.ClearSession();
                return sent.Notifications.Single().PickupID;
            }
        }

        private static PritaTo.Client.Common.DataContracts.Attachment Attach(string dir, string name, byte[] content, AttachmentTransferMethod method)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, content);
            return new PritaTo.Client.Common.DataContracts.Attachment { Name = name, Size = content.Length, ModifiedDateTime = DateTime.UtcNow, StorageObjectID = "file://" + path, EncryptionScheme = EncryptionScheme.None, TransferMethod = method };
        }

        /// <summary>
        /// Runs the example host as bob in dir, where its dialogs save by default; the files and
        /// pages it opens are listed in dir/opened.log.
        /// </summary>
        private static string[] RunHost(string dir, params string[] args)
        {
            // Every argument is wrapped in double quotes after the fixed "-account" option that
            // selects the recipient.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(StandInServer.Root, "stubs/OutlookHost/bin/Debug/net48/OutlookHost.exe") + "\" -account bob@example.org " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = dir
            };
            // The host writes every file and page it opens to this log, one per line.
            start.EnvironmentVariables["PRITATO_BROWSER_LOG"] = Path.Combine(dir, "opened.log");
            using (var process = Process.Start(start))
            {
                // Stdout is read asynchronously before waiting, so a full pipe cannot stall the
                // host while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                Assert.True(process.WaitForExit(120000), "the Outlook host did not finish");
                // Output is split on "\n", empty lines are dropped and a trailing "\r" is trimmed,
                // so matching works with either line ending.
                return output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
            }
        }
    }
}
