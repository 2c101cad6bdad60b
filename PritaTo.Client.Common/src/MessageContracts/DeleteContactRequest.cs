/*
 * Deletes the contact named by ContactID; the response carries only the inherited alerts, session
 * and API version.
 */
using PritaTo.Client.Common.DataContracts;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class DeleteContactRequest : BaseRequest
    {
        public string ContactID { get; set; }
    }

    public class DeleteContactResponse : BaseResponse
    {
    }
}
