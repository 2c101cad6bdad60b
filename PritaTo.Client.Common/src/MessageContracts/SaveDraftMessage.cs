/*
 * Saves a draft Message together with its byte Package and returns the draft's ID as a string.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class SaveDraftRequest : BaseRequest
    {
        public Message Message { get; set; }

        public byte[] Package { get; set; }
    }

    public class SaveDraftResponse : BaseResponse
    {
        public string ID { get; set; }
    }
}
