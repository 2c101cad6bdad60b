/*
 * Login request whose only member of its own is a flag about returning expired authentication
 * methods.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class LoginUserRequest : BaseRequest
    {
        public bool ReturnExpiredAuthenticationMethods { get; set; }
    }
}
