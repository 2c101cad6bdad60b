/*
 * Describes an attachment by its name, size, CID and local path, plus the remote storage object ID
 * with its encryption key and scheme.
 */
using PritaTo.Client.Common.Enums;

namespace PritaTo.OutlookAddin.Models
{
    public class ReferenceAttachmentModel
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string CID { get; set; }
        public string LocalPath { get; set; }
        public string RemoteStorageObjectID { get; set; }
        public byte[] RemoteEncryptionKey { get; set; }
        public EncryptionScheme RemoteEncryptionScheme { get; set; }
    }
}
