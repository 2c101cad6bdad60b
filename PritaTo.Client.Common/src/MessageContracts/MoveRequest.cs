/*
 * Moves the item with ID under ParentID; the response adds nothing of its own.
 */
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.Client.Common.MessageContracts
{
    public class MoveRequest : BaseRequest
    {
        public string ID { get; set; }

        public string ParentID { get; set; }
    }

    public class MoveResponse : BaseResponse
    {
    }
}
