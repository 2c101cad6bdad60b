using System.IO;
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Reads exactly the encrypted size of the attachment from the inner stream and yields its
    /// plain content, cut to <see cref="Attachment.Size"/>.
    /// </summary>
    public class AttachmentDecodeStream : AttachmentCryptoStream
    {
        public AttachmentDecodeStream(Stream inner, bool leaveOpen, Attachment attachment)
            : base(inner, leaveOpen, attachment, false,
                   SecureMessageSerializer.GetEncryptedSize(attachment.Size, attachment.EncryptionScheme, attachment.EncryptionKey.Length),
                   attachment.Size)
        {
        }
    }
}
