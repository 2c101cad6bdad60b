/*
 * These helpers read a saved draft back from the server as its sender. IdFromComposeUrl takes the
 * draft ID from the compose URL a client opened. Read fetches the message with its package and
 * decodes the header and body as a draft. It returns the serializer and package stream through out
 * parameters, so Attachment can then decode any attachment by index from the same stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.MessageContracts;

namespace PritaTo.Tests.Support
{
    /// <summary>
    /// Reads back, as its sender, a draft the client saved on the stand-in server and decrypts its
    /// package the way the reader does.
    /// </summary>
    public static class Drafts
    {
        public static string IdFromComposeUrl(string[] openedUrls)
        {
            // Single throws unless exactly one opened URL contains the compose-draft path; the
            // result is its id query parameter, or null when that parameter is absent.
            var url = openedUrls.Single(u => u.Contains("/web/ComposeDraft"));
            return HttpUtility.ParseQueryString(new Uri(url).Query)["id"];
        }

        public static Message Read(string draftId, out SecureMessageSerializer serializer, out MemoryStream package)
        {
            using (var client = new PritaToClientWrapper())
            {
                GetMessageResponse response = client.Messages.GetMessage(new GetMessageRequest { PickupID = draftId, ReturnPackage = true });
                var message = response.Message;
                package = new MemoryStream(response.Package);
                // SerializeAsDraft is set before any decode call, so the header and body below are
                // read with it in effect.
                serializer = new SecureMessageSerializer(message, null, new ClientStorageResolver(new PritaToClientWrapper())) { SerializeAsDraft = true };
                serializer.DecodeHeader(package, true);
                serializer.DecodeBody(package);
                return message;
            }
        }

        /// <summary>
        /// Call only after Read, with the serializer and package stream that Read returned.
        /// </summary>
        public static byte[] Attachment(SecureMessageSerializer serializer, MemoryStream package, int index)
        {
            var output = new MemoryStream();
            serializer.DecodeAttachment(index, package, output);
            return output.ToArray();
        }
    }
}
