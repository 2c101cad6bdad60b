/*
 * Sends a test notification built from a NotificationTemplate and TemplateSegments to the To
 * address list, with Variables as string name and value pairs; the response is empty.
 */
using System.Collections.Generic;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.MessageContracts
{
    public class SendTestNotificationRequest : BaseRequest
    {
        public List<string> To { get; set; }

        public NotificationTemplate Template { get; set; }

        public TemplateSegments Segments { get; set; }

        public Dictionary<string, string> Variables { get; set; }
    }

    public class SendTestNotificationResponse : BaseResponse
    {
    }
}
