/*
 * Page lookup by SearchCriteria over PageField, returning the matching Page list; unlike the other
 * searches here, it carries no pagination or total.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class FindPageRequest : BaseRequest
    {
        public SearchCriteria<PageField> Criteria { get; set; }
    }

    public class FindPageResponse : BaseResponse
    {
        public List<Page> Results { get; set; }
    }
}
