using System.Runtime.Serialization;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.Faults {
	/// <summary>
	/// Detail sent by the service with a "License" fault, which JsonClient turns into
	/// FaultException&lt;LicenseFault&gt;.
	/// </summary>
	[DataContract]
	public class LicenseFault {
		/// <summary>
		/// Gets or sets a value that describes the reason-code of the fault.
		/// </summary>
		[DataMember]
		public InvalidLicenseReason ReasonCode { get; set; }

		/// <summary>
		/// Gets or sets a message that describes the reason of the fault.
		/// </summary>
		[DataMember]
		public string ReasonMessage { get; set; }
		
		/// <summary>
		/// The ID that was missing (EG: if it wasn't found, this is the missing ID)
		/// </summary>
		[DataMember]
		public string LicenseID { get; set; }
	}
}
