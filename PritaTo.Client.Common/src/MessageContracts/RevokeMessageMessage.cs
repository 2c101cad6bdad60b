/*
 * Revokes the message with PickupID for the given RecipientEmailAddress; the response carries only
 * the base members.
 */
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common.MessageContracts
{
    public class RevokeMessageRequest : BaseRequest
    {
        public string PickupID { get; set; }

        public string RecipientEmailAddress { get; set; }
    }

    public class RevokeMessageResponse : BaseResponse
    {
    }
}
