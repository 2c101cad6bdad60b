/*
 * Updates the messages listed by PickupIDs; Unread is nullable, so it may be left out of the
 * update.
 */
using PritaTo.Client.Common.DataContracts;
using System.Collections.Generic;

namespace PritaTo.Client.Common.MessageContracts
{
    public class UpdateMessagesRequest : BaseRequest
    {
        public List<string> PickupIDs { get; set; }

        public bool? Unread { get; set; }
    }

    public class UpdateMessagesResponse : BaseResponse
    {
    }
}
