/*
 * Session transfer: a WebAction and a PickupID go out, and a Token string with a WebUrl Uri comes
 * back, which is ResolveWebUrlResponse's shape plus the token.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System;

namespace PritaTo.Client.Common.MessageContracts
{
    public class TransferSessionRequest : BaseRequest
    {
        public WebAction Action { get; set; }

        public string PickupID { get; set; }
    }

    public class TransferSessionResponse : BaseResponse
    {
        public string Token { get; set; }

        public Uri WebUrl { get; set; }
    }
}
