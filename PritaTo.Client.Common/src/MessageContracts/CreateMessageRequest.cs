/*
 * Request and response pair for creating a message; each carries one Message on top of the shared
 * base members.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class CreateMessageRequest : BaseRequest
    {
        public Message Message { get; set; }
    }

    public class CreateMessageResponse : BaseResponse
    {
        public Message Message { get; set; }
    }
}
