using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.Faults {
	/// <summary>
	/// For more information on the <see cref="NotAuthorizedFault"/> class
	/// see the related class members.
	/// </summary>
	[CompilerGeneratedAttribute()]
	[DataContractAttribute(Name="NotAuthorized", Namespace="http://contracts.example/Contract", IsReference=true)]
	[DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	public class NotAuthorizedFault : object {
		
		/// <summary>
		/// Gets or sets a value that describes the reason-code of the fault.
		/// </summary>
		[DataMemberAttribute()]
		public NotAuthorizedReason ReasonCode { get; set; }

		/// <summary>
		/// Gets or sets a message that describes the reason of the fault.
		/// </summary>
		[DataMemberAttribute()]
		public string ReasonMessage { get; set; }

		/// <summary>
		/// Set to minimum amount of factors to unlock login. This does NOT count verified computers.
		/// </summary>
		[DataMemberAttribute()]
		public int? NumFactorsNeeded { get; set; }
	}
	
	/// <summary>
	/// For more information on the <see cref="PhoneVerificationFault"/> class
	/// see the related class members.
	/// </summary>
	[CompilerGeneratedAttribute()]
	[DataContractAttribute(Name="DeliveryVerificationRequired", Namespace="http://contracts.example/Contract", IsReference=true)]
	[DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	public class PhoneVerificationFault : object {
	}
    
	/// <summary>
	/// For more information on the <see cref="ValidationFault"/> class
	/// see the related class members.
	/// </summary>
	[CompilerGeneratedAttribute()]
	[DataContractAttribute(Name="Validation", Namespace="http://contracts.example/Contract", IsReference=true)]
	[DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
	public class ValidationFault : object {

		/// <summary>
		/// Gets or sets the validation errors of the fault.
		/// </summary>
		[DataMemberAttribute()]
		public List<ValidationError> Errors { get; set; }

		public ValidationFault() {
			Errors = new List<ValidationError>();
		}

		protected ValidationFault(string parameter, string message, ValidationReason reason) {
			Errors = new List<ValidationError>();
			Errors.Add(new ValidationError(parameter, message, reason));
		}

		public static FaultException<ValidationFault> New(string parameter, string message, ValidationReason reason) {
			return new FaultException<ValidationFault>(new ValidationFault(parameter, message, reason), message);
		}
	}
}
