/*
 * Checks SecureMessageSerializer by encoding a message into a package and decoding it with a
 * second serializer that knows only the format, scheme and key. Each test encodes the body, then
 * the header, and joins header bytes followed by body bytes with StreamHelper.Combine. The first
 * test reads the header, body and an embedded attachment back from the same stream. The second
 * inverts the package's last byte and expects header decoding to fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using Xunit;

namespace PritaTo.Tests.ClientCommon
{
    public class SecureMessageSerializerTests
    {
        [Fact]
        public void DraftPackageReadsBackBodyRecipientsAndEmbeddedAttachment()
        {
            var file = Path.GetTempFileName();
            // As its own text says, the content length is not a multiple of sixteen, so it does
            // not fill whole 16-byte AES blocks.
            var content = Encoding.UTF8.GetBytes("attachment content that is not a multiple of sixteen");
            File.WriteAllBytes(file, content);
            var key = SecureMessageSerializer.GenerateEncryptionKey(EncryptionScheme.AES);
            var message = new Message
            {
                ID = "1234",
                Subject = "Quarterly report",
                Body = "<p>Hello Bob</p>",
                From = new User { EmailAddress = "alice@example.org" },
                Recipients = new List<Recipient> { new Recipient { RecipientType = RecipientType.To, EmailAddress = "bob@example.org" } },
                EncryptionScheme = EncryptionScheme.AES,
                EncryptionKey = key,
                Attachments = new List<Attachment>
                {
                    new Attachment { Name = "report.txt", Size = content.Length, StorageObjectID = "file://" + file, EncryptionScheme = EncryptionScheme.None, TransferMethod = AttachmentTransferMethod.Embedded }
                }
            };
            var resolver = new ClientStorageResolver(null);
            var writer = new SecureMessageSerializer(message, new ClientContext { ServerUrl = new Uri("http://127.0.0.1/") }, resolver) { SerializeAsDraft = true };
            var body = new MemoryStream();
            writer.EncodeBody(body);
            var header = new MemoryStream();
            writer.EncodeHeader(header);
            var package = new MemoryStream(StreamHelper.Combine(header.ToArray(), body.ToArray()));

            // Only the format, scheme and key are given here; subject, body, recipients and
            // attachment name must all come from the package.
            var received = new Message { PackageFormat = PackageFormat.SENDIT, EncryptionScheme = EncryptionScheme.AES, EncryptionKey = key };
            var reader = new SecureMessageSerializer(received, null, resolver) { SerializeAsDraft = true };
            // Header, body and attachment are decoded one after another from the same stream, with
            // no rewinding between the calls.
            reader.DecodeHeader(package, true);
            reader.DecodeBody(package);
            var attachment = new MemoryStream();
            reader.DecodeAttachment(0, package, attachment);

            Assert.Equal("Quarterly report", received.Subject);
            Assert.Equal("<p>Hello Bob</p>", received.Body);
            Assert.Equal("bob@example.org", Assert.Single(received.Recipients).EmailAddress);
            Assert.Equal("report.txt", received.Attachments[0].Name);
            Assert.Equal(content, attachment.ToArray());
        }

        [Fact]
        public void TamperedPackageFailsIntegrityCheck()
        {
            var key = SecureMessageSerializer.GenerateEncryptionKey(EncryptionScheme.AES);
            var message = new Message { ID = "1", Subject = "s", Body = "b", From = new User { EmailAddress = "alice@example.org" }, Recipients = new List<Recipient>(), EncryptionScheme = EncryptionScheme.AES, EncryptionKey = key };
            var writer = new SecureMessageSerializer(message, new ClientContext(), null) { SerializeAsDraft = true };
            var body = new MemoryStream();
            writer.EncodeBody(body);
            var header = new MemoryStream();
            writer.EncodeHeader(header);
            var bytes = StreamHelper.Combine(header.ToArray(), body.ToArray());
            // XOR with 0xff inverts every bit of the package's last byte.
            bytes[bytes.Length - 1] ^= 0xff;

            var reader = new SecureMessageSerializer(new Message { PackageFormat = PackageFormat.SENDIT, EncryptionScheme = EncryptionScheme.AES, EncryptionKey = key }, null, null);
            // The failure is required already at DecodeHeader, before any body decoding; ThrowsAny
            // accepts an exception of any type.
            Assert.ThrowsAny<Exception>(() => reader.DecodeHeader(new MemoryStream(bytes), true));
        }
    }
}
