/*
 * Adds no members; the request carries only what BaseRequest defines.
 */
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetActivityLogRequest : BaseRequest
    {
    }
}
