/*
 * Looks up a Party by its string ID and returns it in the response's Party property.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetPartyRequest : BaseRequest
    {
        public string ID { get; set; }
    }

    public class GetPartyResponse : BaseResponse
    {
        public Party Party { get; set; }
    }
}
