using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts {
	/// <summary>
	/// Unwrapped, so every property travels as its own SOAP header instead of inside a wrapper
	/// element.
	/// </summary>
	[MessageContract(IsWrapped=false)]	
	public class PutStorageObjectRequest : BaseRequest {

		/// <summary>
		/// ID of a partially uploaded StorageObject version that is still empty to append to,
		/// or null if this upload is for a new StorageObject.
		/// </summary>
		[MessageHeader]
		public string AppendToStorageObjectID { get; set; }

		/// <summary>
		/// Full length specified. Server can decide to NAK it. Client can do best guess if streaming output.
		/// Client can choose to use entire file size, or ChunkSize * total number of chunks that are expected to be uploaded.
		/// </summary>
		[MessageHeader]
		public long TotalSize { get; set; }
	}

	/// <summary>
	/// Unwrapped like the request; each property is its own message header, which lets chunked
	/// upload state travel with every segment.
	/// </summary>
	[MessageContract(IsWrapped = false)]
	public class PutStorageObjectResponse : BaseResponse {

		/// <summary>
		/// StorageID identifying the appended to StorageObject version
		/// Empty string until 100% uploaded.
		/// </summary>
		[MessageHeader]
		public string StorageObjectID { get; set; }

		#region Where and how to upload chunk to

		/// <summary>
		/// The URL that the next chunk should be uploaded to, using the access method
		/// specified in UploadVerb.
		/// May be null is in Error Response, or transfer is already completed.
		/// </summary>
		[MessageHeader]
		public string UploadUrl { get; set; }

		/// <summary>
		/// Only provided if an upload is specified. null to keep same as request.
		/// </summary>
		[MessageHeader]
		public string UploadVerb { get; set; }

		/// <summary>
		/// The segment number to upload next. 0 indexed. Will increment by 1 on next request to match. 
		/// </summary>
		[MessageHeader]
		public int SegmentIndex { get; set; }

		/// <summary>
		/// Set at initial communication with web service. Middleware should handle chunking.
		/// </summary>
		[MessageHeader]
		public int ChunkSize { get; set; }

		#endregion

	}

}
