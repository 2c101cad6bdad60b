/*
 * Contact search: a free-text Query with pagination goes out, and a list of Contact results comes
 * back with a TotalResults count reported separately from that list.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class FindContactsRequest : BaseRequest
    {
        public string Query { get; set; }

        public SearchPagination Pagination { get; set; }
    }

    public class FindContactsResponse : BaseResponse
    {
        public List<Contact> Results { get; set; }

        public int TotalResults { get; set; }
    }
}
