/*
 * User search pair. The request carries both UserCriteria over UserField and an EmailAddress, plus
 * pagination; ReturnDetails and the PropertiesToReturn name list go along with them, and the
 * response returns the User list with a TotalResults count.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;

namespace PritaTo.Client.Common.MessageContracts
{
    public class FindUserRequest : BaseRequest
    {
        public SearchCriteria<UserField> UserCriteria { get; set; }

        public string EmailAddress { get; set; }

        public SearchPagination Pagination { get; set; }

        public bool ReturnDetails { get; set; }

        public List<string> PropertiesToReturn { get; set; }
    }

    public class FindUserResponse : BaseResponse
    {
        public List<User> Results { get; set; }

        public int TotalResults { get; set; }
    }
}
