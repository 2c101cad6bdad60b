/*
 * Invitation request: an Invitation goes in the Message property with a DeliveryResponsibility, a
 * NotifySender flag and SignUpInformation prefill; the response is empty.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class InviteUserRequest : BaseRequest
    {
        public Invitation Message { get; set; }

        public DeliveryResponsibility DeliveryResponsibility { get; set; }

        public bool NotifySender { get; set; }

        public SignUpInformation Prefill { get; set; }

        /// <summary>
        /// The only request member of its own that is marked as a message header.
        /// </summary>
        [MessageHeader()]
        public string AffiliateCode { get; set; }
    }

    public class InviteUserResponse : BaseResponse
    {
    }
}
