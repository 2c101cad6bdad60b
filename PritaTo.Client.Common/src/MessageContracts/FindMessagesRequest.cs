/*
 * Message search: the request takes a list of SearchCriterion values over MessageSearchField plus
 * pagination, and the response returns the messages found, a TotalResults count and an
 * UnreadCount.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;

namespace PritaTo.Client.Common.MessageContracts
{
    public class FindMessagesRequest : BaseRequest
    {
        public List<SearchCriterion<MessageSearchField>> Criteria { get; set; }

        public SearchPagination Pagination { get; set; }
    }

    public class FindMessagesResponse : BaseResponse
    {
        public List<Message> Results { get; set; }

        public int TotalResults { get; set; }

        public int UnreadCount { get; set; }
    }
}
