/*
 * Organization search by free-text Query with pagination; the response returns a list of
 * Organization results and a separate TotalResults count.
 */
using PritaTo.Client.Common.DataContracts;
using System.Collections.Generic;

namespace PritaTo.Client.Common.MessageContracts
{
    public class FindOrganizationRequest : BaseRequest
    {
        public string Query { get; set; }

        public SearchPagination Pagination { get; set; }
    }

    public class FindOrganizationResponse : BaseResponse
    {
        public List<Organization> Results { get; set; }

        public int TotalResults { get; set; }
    }
}
