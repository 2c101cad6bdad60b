/*
 * Parameterless request for available downloads; the response returns them as a list of Download
 * objects.
 */
using System.Collections.Generic;
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetAvailableDownloadsRequest: BaseRequest
    {
    }

    public class GetAvailableDownloadsResponse: BaseResponse
    {
        public List<Download> Downloads { get; set; }
    }
}
