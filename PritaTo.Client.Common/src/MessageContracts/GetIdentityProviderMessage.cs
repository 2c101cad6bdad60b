/*
 * Looks up the IdentityProvider for a Username; the request carries only that name and the
 * response only the provider.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetIdentityProviderRequest : BaseRequest
    {
        public string Username { get; set; }
    }

    public class GetIdentityProviderResponse : BaseResponse
    {
        public IdentityProvider IdentityProvider { get; set; }
    }
}
