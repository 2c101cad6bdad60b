/*
 * Empty pair; the only data carried is the inherited base members, including ApiVersion.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetVersionRequest : BaseRequest
    {

    }

    public class GetVersionResponse : BaseResponse
    {

    }
}
