/*
 * Message policy lookup: the request holds FindMessagePolicyCriteria and a Resolve flag, and the
 * response returns a list of matching MessagePolicy objects.
 */
using System.Collections.Generic;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using Newtonsoft.Json;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class FindMessagePolicyRequest : BaseRequest
    {
        public FindMessagePolicyCriteria Criteria { get; set; }

        public bool Resolve { get; set; }
    }

    public class FindMessagePolicyResponse : BaseResponse
    {
        public List<MessagePolicy> Results { get; set; }
    }
}
