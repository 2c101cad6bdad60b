/*
 * Looks up a single Contact by EmailAddress and returns it in the response's Contact property.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetContactRequest : BaseRequest
    {
        public string EmailAddress { get; set; }
    }

    public class GetContactResponse : BaseResponse
    {
        public Contact Contact { get; set; }
    }
}
