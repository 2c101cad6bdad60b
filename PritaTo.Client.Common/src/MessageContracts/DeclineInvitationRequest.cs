/*
 * Declines the invitation given by PickupID; the response adds nothing beyond the base members.
 */
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common.MessageContracts
{
    public class DeclineInvitationRequest : BaseRequest
    {
        public string PickupID { get; set; }
    }

    public class DeclineInvitationResponse : BaseResponse
    {
    }
}
