/*
 * Requests one Download by ObjectID; the request also sends an EmailAddress, a Product and an
 * OutlookVersion string along with it.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetDownloadRequest : BaseRequest
    {
        public string ObjectID { get; set; }

        public string EmailAddress { get; set; }

        public Product Product { get; set; }

        public string OutlookVersion { get; set; }
    }

    public class GetDownloadResponse : BaseResponse
    {
        public Download Download { get; set; }
    }
}
