/*
 * Fetches one User by Username, passing a list of property names in PropertiesToReturn; the
 * response wraps the resulting User.
 */
using PritaTo.Client.Common.DataContracts;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetUserRequest : BaseRequest
    {
        public string Username { get; set; }

        public List<string> PropertiesToReturn { get; set; }
    }

    public class GetUserResponse : BaseResponse
    {
        public User User { get; set; }
    }
}
