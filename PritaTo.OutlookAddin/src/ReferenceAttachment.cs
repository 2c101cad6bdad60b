/*
 * Stands in for large or remote files in an Outlook message by attaching empty placeholder files
 * whose real details travel in a protected MAPI property. CreateFromFile and CreateFromRemote fill
 * a ReferenceAttachmentModel from a local file or a remote attachment and pass it to Create.
 * Create encrypts the model's JSON with DPAPI for the current user and sets the result on the
 * placeholder attachment. Get reverses this for one attachment, and GetAll collects the model of
 * every attachment that has one.
 */
namespace PritaTo.OutlookAddin {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;
    using System.IO;
    using Newtonsoft.Json;
    using PritaTo.Client.Common;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Office = Microsoft.Office.Core;
    using PritaTo.Client.Common.DataContracts;
    using PritaTo.OutlookAddin.Models;

    /// <summary>
    /// Thrown by Get when an attachment's protected data decrypts to nothing or when its local file
    /// no longer exists.
    /// </summary>
    [Serializable()]
    class ReferenceAttachmentInvalidException : ApplicationException {
        public ReferenceAttachmentInvalidException() : base() { }
        public ReferenceAttachmentInvalidException(string message) : base(message) { }
        public ReferenceAttachmentInvalidException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected ReferenceAttachmentInvalidException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    static class ReferenceAttachment {

        public static Outlook.Attachment CreateFromFile(string fullPath, Outlook._MailItem mailItem) {
            var model = new ReferenceAttachmentModel() {
                LocalPath = fullPath,
                Name = Path.GetFileName(fullPath)
            };

            var info = new FileInfo(fullPath);

            // A missing file throws before any attachment is created.
            if (!info.Exists) {
                throw new IOException("File could not be found: " + fullPath);
            }
            model.Size = info.Length;

            return Create(model, mailItem);
        }

        public static Outlook.Attachment CreateFromRemote(Attachment ptAttach, Outlook._MailItem mailItem) {
            // Only attachments stored remotely can be referenced this way; any other transfer
            // method throws ArgumentException.
            if (ptAttach.TransferMethod != PritaTo.Client.Common.Enums.AttachmentTransferMethod.Remote) {
                throw new ArgumentException("ptAttach must be a remote attachment.");
            }

            var model = new ReferenceAttachmentModel() {
                Name=ptAttach.Name,
                Size=ptAttach.Size,
                RemoteStorageObjectID=ptAttach.StorageObjectID,
                RemoteEncryptionKey=ptAttach.EncryptionKey,
                RemoteEncryptionScheme=ptAttach.EncryptionScheme,
                CID=ptAttach.CID
            };
            return Create(model, mailItem);    
        }

        private static Outlook.Attachment Create(ReferenceAttachmentModel attachmentModel, Outlook._MailItem mailItem) {
            // The entropy is the UTF-16 bytes of "refAATT", and Get must pass the same bytes. With
            // CurrentUser scope, only the same Windows user can decrypt the value.
            var raAttach = DPAPI.EncryptString(
                JsonConvert.SerializeObject(attachmentModel),
                DataProtectionScope.CurrentUser, 
                Encoding.Unicode.GetBytes("refAATT"));

            using (TempFileManager tempFileMgr = new TempFileManager()) {
                string tempDirPath;
                // Random eight-character folder names are drawn until one does not exist yet, so
                // each placeholder gets its own folder and the same file name can be reused
                // without a clash.
                do {
                    tempDirPath = Path.Combine(Path.GetTempPath(), GenerateID(8));
                } while (Directory.Exists(tempDirPath));

                Directory.CreateDirectory(tempDirPath);
                tempFileMgr.AddDirectory(tempDirPath);

                var fileName = MailItemHelper.MakeSafeAttachmentFileName(attachmentModel.Name) 
                    + " [" + StringFormatters.DisplayFileSize(attachmentModel.Size) + "]";
                // The placeholder is an empty file whose name carries the size, for example
                // "report.pdf [2 MB].PritaTo_Large_File".
                var placeholderPath = Path.Combine(tempDirPath, fileName) + ".PritaTo_Large_File";

                // The using block closes the new zero-length file at once so that Outlook can read
                // it when attaching.
                using (var fs = File.Create(placeholderPath)) { }
                tempFileMgr.AddFile(placeholderPath);

                // The attachment is added and its property is set inside the using block, before
                // the temporary file manager is disposed.
                Outlook.Attachment olAttach = mailItem.Attachments.Add(placeholderPath);
                var accessor = new MapiPropertyAccessor(olAttach);
                accessor.SetProperty(MapiProps.Attachment.ReferenceAttachmentProtected, raAttach);
                return olAttach;
            }
        }

       
        public static ReferenceAttachmentModel Get(Outlook.Attachment olAttach) {
            string raAttach;
            try {   
                MapiPropertyAccessor accessor = new MapiPropertyAccessor(olAttach);

                raAttach = accessor.GetProperty(MapiProps.Attachment.ReferenceAttachmentProtected);

                // An empty property gives null just like a read failure, so ordinary attachments
                // never reach decryption.
                if (string.IsNullOrEmpty(raAttach)) {
                    return null;
                }
            }
            catch {
                // Likely not a reference attachment
                return null;
            }

            var jsonData = DPAPI.DecryptString(raAttach, DataProtectionScope.CurrentUser,
                Encoding.Unicode.GetBytes("refAATT"));

            // Null or empty decrypted text marks the attachment as invalid rather than ordinary,
            // so callers get an exception that names it.
            if (string.IsNullOrEmpty(jsonData)) {
                throw new ReferenceAttachmentInvalidException("The reference attachment '" + olAttach.DisplayName + "' is invalid.  Please remove it before sending this message.");
            }

            var model = JsonConvert.DeserializeObject<ReferenceAttachmentModel>(jsonData);
      
            // Only models made from local files are checked, because remote models carry no
            // LocalPath.
            if (!String.IsNullOrEmpty(model.LocalPath) &&  !File.Exists(model.LocalPath)) {
                throw new ReferenceAttachmentInvalidException("The reference attachment '" + olAttach.DisplayName + "' could not be found. Please remove it before sending this message.");
            }
            return model;
        }

        public static ICollection<ReferenceAttachmentModel> GetAll(Outlook._MailItem MailItem) {

            var ret = new List<ReferenceAttachmentModel>();

            // Exceptions that Get throws for invalid attachments are not caught here, so one bad
            // attachment stops the whole collection.
            foreach (Outlook.Attachment olAttach in MailItem.Attachments.AsList()) {
                var ra = Get(olAttach);
                if (ra != null)
                    ret.Add(ra);
            }

            return ret;
        }

        private static string GenerateID(int length, bool numericOnly = false) {
            using (var rz = new RNGCryptoServiceProvider()) {
                var bytes = new byte[length];
                rz.GetBytes(bytes);

                string result = "";
                foreach (var b in bytes) {
                    // Each random byte is reduced mod 62 (mod 10 when numericOnly) and mapped to
                    // 0-9, then a-z, then A-Z. For example, byte 200 gives 200 % 62 = 14, and 14 -
                    // 10 = 4 places past 'a' gives 'e'.
                    byte bNew = (byte)(b % (numericOnly ? 10 : 10 + 26 + 26));

                    if (bNew < 10) {
                        result += ((char)(48 + bNew)).ToString();
                    }
                    else if (bNew < 36) {
                        result += ((char)(97 + (bNew - 10))).ToString();
                    }
                    else if (bNew < 62) {
                        result += ((char)(65 + (bNew - 10 - 26))).ToString();
                    }
                    else {
                        result += "_";
                    }
                }
                return result;
            }
        }

    }
}
