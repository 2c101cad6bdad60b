/*
 * Base classes that every request and response class in these files derives from. Requests carry
 * AuthInfo, Version and ClientInfo, and responses carry Alerts and NewSession; all five are marked
 * as both message headers and JSON properties, while ApiVersion is marked only for JSON.
 */
using PritaTo.Client.Common.DataContracts;
using System.Collections.Generic;
using System.ServiceModel;
using Newtonsoft.Json;

namespace PritaTo.Client.Common.MessageContracts
{
    public class BaseRequest
    {
        [MessageHeader(), JsonProperty]
        public AuthInfo AuthInfo { get; set; }

        [MessageHeader(), JsonProperty]
        public Version Version { get; set; }

        [MessageHeader(), JsonProperty]
        public ClientInfo ClientInfo { get; set; }
    }

    public class BaseResponse
    {
        [MessageHeader(), JsonProperty]
        public List<Alert> Alerts { get; set; }

        [MessageHeader(), JsonProperty]
        public Session NewSession { get; set; }

        [JsonProperty]
        public string ApiVersion { get; set; }
    }
}
