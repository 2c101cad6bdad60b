/*
 * Fetches a saved draft by ID, returning its Message and raw Package bytes, the same two members
 * that SaveDraftRequest sends.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetDraftRequest : BaseRequest
    {
        public string ID { get; set; }
    }

    public class GetDraftResponse : BaseResponse
    {
        public Message Message { get; set; }

        public byte[] Package { get; set; }
    }
}
