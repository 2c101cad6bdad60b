/*
 * Maps a WebAction and an EmailAddress to a web address, which comes back as a System.Uri in
 * WebUrl.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System;

namespace PritaTo.Client.Common.MessageContracts
{
    public class ResolveWebUrlRequest : BaseRequest
    {
        public WebAction Action { get; set; }

        public string EmailAddress { get; set; }
    }

    public class ResolveWebUrlResponse : BaseResponse
    {
        public Uri WebUrl { get; set; }
    }
}
