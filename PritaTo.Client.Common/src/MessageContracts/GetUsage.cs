/*
 * Asks for the Usage of one Username; the response returns its send count and that count's limit.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetUsageRequest : BaseRequest
    {
        public string Username { get; set; }
    }

    public class GetUsageResponse : BaseResponse
    {
        public Usage Usage { get; set; }
    }
}
