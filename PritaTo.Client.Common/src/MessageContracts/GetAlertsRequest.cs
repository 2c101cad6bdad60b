/*
 * Empty request and response; the only place for alerts in the response is the inherited Alerts
 * list.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetAlertsRequest : BaseRequest
    {
    }

    public class GetAlertsResponse : BaseResponse
    {
    }
}
