/*
 * Response that wraps a list of ActivityLogEntry items under LogEntries, alongside the base alerts
 * and session.
 */
using PritaTo.Client.Common.DataContracts;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetActivityLogResponse : BaseResponse
    {
        public List<ActivityLogEntry> LogEntries { get; set; }
    }
}
