/*
 * Fetches one MessagePolicy by ID, with Resolve passed as a flag; the response holds just that
 * policy.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetMessagePolicyRequest : BaseRequest
    {
        public string ID { get; set; }

        public bool Resolve { get; set; }
    }

    public class GetMessagePolicyResponse : BaseResponse
    {
        public MessagePolicy MessagePolicy { get; set; }
    }
}
