/*
 * Asks for the downloads assigned for one Product; the response lists them as AssignedDownload
 * entries and has no other payload of its own.
 */
using System.Collections.Generic;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetAssignedDownloadsRequest : BaseRequest
    {
        public Product Product { get; set; }
    }

    public class GetAssignedDownloadsResponse : BaseResponse
    {
        public List<AssignedDownload> AssignedDownloads { get; set; }
    }
}
