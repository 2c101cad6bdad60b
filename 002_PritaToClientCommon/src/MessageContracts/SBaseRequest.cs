using PritaTo.Client.Common.DataContracts;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    /// <summary>
    /// Sign-in, version and client details are marked as message headers on every derived request.
    /// </summary>
    public class BaseRequest
    {
        [MessageHeader()]
        public AuthInfo AuthInfo { get; set; }

        [MessageHeader()]
        public Version Version { get; set; }

        [MessageHeader()]
        public ClientInfo ClientInfo { get; set; }
    }

    public class BaseResponse
    {
        [MessageHeader()]
        public List<Alert> Alerts { get; set; }

        [MessageHeader()]
        public Session NewSession { get; set; }

        /// <summary>
        /// This has no MessageHeader attribute, unlike Alerts and NewSession, so it is not a
        /// header.
        /// </summary>
        public string ApiVersion { get; set; }
    }
}
