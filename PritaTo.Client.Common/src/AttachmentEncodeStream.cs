using System.IO;
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Reading yields the encrypted form of the inner (plain) attachment stream, padded to whole
    /// 16-byte blocks as <see cref="SecureMessageSerializer.GetEncryptedSize"/> expects.
    /// </summary>
    public class AttachmentEncodeStream : AttachmentCryptoStream
    {
        public AttachmentEncodeStream(Stream inner, bool leaveOpen, Attachment attachment)
            : base(inner, leaveOpen, attachment, true, -1, -1)
        {
        }
    }
}
