/*
 * Create-user pair: the request sends one User and the response returns one User.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class CreateUserRequest : BaseRequest
    {
        public User User { get; set; }
    }

    public class CreateUserResponse : BaseResponse
    {
        public User User { get; set; }
    }
}
