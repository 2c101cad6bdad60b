/*
 * Request and response pair for creating an organization, each wrapping a single Organization over
 * the base request or response members.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class CreateOrganizationRequest : BaseRequest
    {
        public Organization Organization { get; set; }
    }

    public class CreateOrganizationResponse : BaseResponse
    {
        public Organization Organization { get; set; }
    }
}
