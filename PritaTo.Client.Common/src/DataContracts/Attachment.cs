namespace PritaTo.Client.Common.DataContracts
{
    using System;
    using System.Linq;
    using PritaTo.Client.Common.Enums;

    /// <summary>
    /// Describes a file attached to a <see cref="Message"/> object.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the CID of an attachment. Must be set if the attachment is intended to be referenced in the body of 
        /// the message using the syntax '<c>src=cid:CIDVALUE</c>', where <c>CIDVALUE</c> is the value of this member.
        /// </summary>
        public string CID { get; set; }

        /// <summary>
        /// Gets the decrypted byte size of the attachment content.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets the modification time of the attachment when it was selected by the user.
        /// </summary>
        public DateTime ModifiedDateTime { get; set; }

        /// <summary>
        /// Gets the zero-based index of the attachment in a particular message.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets the ID of the file download from storage.
        /// </summary>
        public string StorageObjectID { get; set; }

        /// <summary>
        /// Gets the encryption key for the attachments in the message.
        /// The key must not be stored or logged anywhere in plaintext form.
        /// </summary>
        public byte[] EncryptionKey { get; set; }

        /// <summary>
        /// Gets the encryption scheme used to protect the attachment.
        /// </summary>
        public EncryptionScheme EncryptionScheme { get; set; }

        /// <summary>
        /// Gets the method used to provide the attachment.
        /// </summary>
        public AttachmentTransferMethod TransferMethod { get; set; }
        
    }
}
