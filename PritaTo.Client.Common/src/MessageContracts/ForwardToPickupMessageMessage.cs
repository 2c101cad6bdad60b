/*
 * Forwards a Message to the given EmailAddress; both travel in the request, and the response holds
 * only the base members.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class ForwardToPickupMessageRequest : BaseRequest
    {
        public string EmailAddress { get; set; }

        public Message Message { get; set; }
    }

    public class ForwardToPickupMessageResponse : BaseResponse
    {
    }
}
