/*
 * Storage object lookup; the ID goes in a header marked MustUnderstand, and the response's
 * DownloadUrls list and TotalSize are headers as well.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetStorageObjectRequest : BaseRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public string StorageObjectID { get; set; }
    }

    public class GetStorageObjectResponse : BaseResponse
    {
        [MessageHeader()]
        public List<string> DownloadUrls { get; set; }

        [MessageHeader]
        public long TotalSize { get; set; }
    }
}
