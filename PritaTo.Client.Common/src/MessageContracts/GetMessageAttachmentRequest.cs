/*
 * Attachment fetch: PickupID and a zero-or-more integer Index pick the attachment, RecipientAuth
 * carries recipient credentials, and ReturnDownloadUrl is sent as a flag.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetMessageAttachmentRequest : BaseRequest
    {
        public string PickupID { get; set; }

        public int Index { get; set; }

        public bool ReturnDownloadUrl { get; set; }

        public AuthInfo RecipientAuth { get; set; }
    }

    /// <summary>
    /// File name, size, MIME type and download URL are all marked as message headers, not as body
    /// members.
    /// </summary>
    public class GetMessageAttachmentResponse : BaseResponse
    {
        [MessageHeader()]
        public string FileName { get; set; }

        [MessageHeader()]
        public long FileSize { get; set; }

        [MessageHeader()]
        public string MimeType { get; set; }

        [MessageHeader()]
        public string DownloadUrl { get; set; }
    }
}
