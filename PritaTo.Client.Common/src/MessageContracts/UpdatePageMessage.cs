/*
 * Saves a Page and returns the resulting PageID string in the response.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class UpdatePageRequest : BaseRequest
    {
        public Page Page { get; set; }
    }

    public class UpdatePageResponse : BaseResponse
    {
        public string PageID { get; set; }
    }
}
