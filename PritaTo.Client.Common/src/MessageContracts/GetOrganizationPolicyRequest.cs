/*
 * The request names an organization ID, a ResolveInheritance flag and a PoliciesToGet name list;
 * the response returns a list of PropertyDefinitionBase policies.
 */
using PritaTo.Client.Common.DataContracts;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetOrganizationPolicyRequest : BaseRequest
    {
        public string ID { get; set; }

        public bool ResolveInheritance { get; set; }

        public List<string> PoliciesToGet { get; set; }
    }

    public class GetOrganizationPolicyResponse : BaseResponse
    {
        public List<PropertyDefinitionBase> Policies { get; set; }
    }
}
