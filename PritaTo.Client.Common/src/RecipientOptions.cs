/*
 * Defines bit flags for recipient options, each a distinct power of two, so they combine with
 * bitwise OR and are tested with AND. For example, 1 | 4 = 5 sets AuthenticationRequiredOnOpen and
 * ReturnReceiptRequested.
 */
namespace PritaTo.Client.Common
{
    internal class RecipientOptions
    {
        public static int AuthenticationRequiredOnOpen = 1;
        public static int HideMessageSubject = 2;
        public static int ReturnReceiptRequested = 4;
        public static int IsFileArchive = 256; // 0x00000100
        public static int IsLargeAttachment = 512; // 0x00000200
        public static int IsLargeAttachmentReference = 1024; // 0x00000400
        public static int MobileEnrollment = 2048; // 0x00000800
        public static int IsEncrypted = 65536; // 0x00010000
        public static int IsDraft = 131072; // 0x00020000

        public RecipientOptions()
        {
        }
    }
}
