/*
 * Records an ActivityLogAction against the message with PickupID; AttachmentIndex is a nullable
 * integer, so a request may be sent without one.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class ReportMessageActivityRequest : BaseRequest
    {
        public string PickupID { get; set; }

        public int? AttachmentIndex { get; set; }

        public ActivityLogAction Action { get; set; }
    }

    public class ReportMessageActivityResponse : BaseResponse
    {
    }
}
