/*
 * Reports an error: the request sends an EmailAddress and a free-text Detail, and the response
 * holds only the base members.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class ReportErrorRequest : BaseRequest
    {
        public string EmailAddress { get; set; }

        public string Detail { get; set; }
    }

    public class ReportErrorResponse : BaseResponse
    {
    }
}
