/*
 * Sends an updated Organization; the response returns nothing beyond the base members.
 */
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common.MessageContracts
{
    public class UpdateOrganizationRequest : BaseRequest
    {
        public Organization Organization { get; set; }
    }

    public class UpdateOrganizationResponse : BaseResponse
    {
    }
}
