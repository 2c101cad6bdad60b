/*
 * Writes a list of PropertyDefinitionBase policies to the organization with ID, the same type that
 * GetOrganizationPolicyResponse returns.
 */
using System.Collections.Generic;
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common.MessageContracts
{
    public class SetOrganizationPolicyRequest : BaseRequest
    {
        public string ID { get; set; }

        public List<PropertyDefinitionBase> PoliciesToSet { get; set; }
    }

    public class SetOrganizationPolicyResponse : BaseResponse
    {

    }
}
