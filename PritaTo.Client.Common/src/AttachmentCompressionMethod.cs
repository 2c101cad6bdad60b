/*
 * Lists the attachment compression choices, stored as a short: none, or zlib.
 */
namespace PritaTo.Client.Common
{
    public enum AttachmentCompressionMethod : short
    {
        NONE = 0,
        ZLIB = 1
    }
}
