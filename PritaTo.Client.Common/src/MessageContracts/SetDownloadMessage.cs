/*
 * Sets the download for an ObjectID and Product, along with a FileName; the response carries no
 * members of its own.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.MessageContracts
{
    public class SetDownloadRequest : BaseRequest
    {
        public string ObjectID { get; set; }
        
        public Product Product { get; set; }

        public string FileName{ get; set; }
    }

    public class SetDownloadResponse : BaseResponse
    {

    }
}
