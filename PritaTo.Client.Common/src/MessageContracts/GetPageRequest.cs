/*
 * Fetches one Page; the request offers both a Url and an ID to identify it, and the response wraps
 * the Page.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;
using System.Xml.Serialization;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetPageRequest : BaseRequest
    {
        public string Url { get; set; }

        public string ID { get; set; }
    }
    public class GetPageResponse : BaseResponse
    {
        public Page Page { get; set; }
    }
}
