using System.Collections.Generic;
using System.Runtime.Serialization;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common.MessageContracts {

	#region User Management / Auth Messages

	/// <summary>
	/// Response to login a User. API
	/// </summary>
	[DataContract]
	public class LoginUserResponse : BaseResponse {
		/// <summary>
		/// Authentication Level achieved
		/// </summary>
		[DataMember]
		public int AuthenticationLevel { get; set; }
		/// <summary>
		/// Authentication methods whose validity has lapsed, reported alongside the level that was
		/// still reached.
		/// </summary>
		[DataMember]
		public List<AuthenticationMethod> ExpiredAuthenticationMethods { get; set; }
		/// <summary>
		/// The User that was logged in
		/// </summary>
		[DataMember]
		public User User { get; set; }
	}

	/// <summary>
	/// Request to update a user's registration or get their roles. If only PickupID is specified, this will
	/// simply return the user's roles instead of creating or modifying the user's registration.
	/// </summary>
	[DataContract]
	public class UpdateRegistrationRequest :BaseRequest {
		/// <summary>
		/// Identifies the user; when it is the only field given, the service returns the user's
		/// roles and changes nothing.
		/// </summary>
		[DataMember]
		public string PickupID { get; set; }
		/// <summary>
		/// Login name to register or change.
		/// </summary>
		[DataMember]
		public string Username { get; set; }
		/// <summary>
		/// Agreement to the service-wide terms.
		/// </summary>
		[DataMember]
		public bool AgreesToGlobalTerms { get; set; }
		/// <summary>
		/// Agreement to the organization's own terms, kept separate from the global terms.
		/// </summary>
		[DataMember]
		public bool AgreesToOrganizationTerms { get; set; }
		/// <summary>
		/// Given name to set on the registration.
		/// </summary>
		[DataMember]
		public string FirstName { get; set; }
		/// <summary>
		/// Middle initial to set on the registration.
		/// </summary>
		[DataMember]
		public string MiddleInitial { get; set; }
		/// <summary>
		/// Family name to set on the registration.
		/// </summary>
		[DataMember]
		public string LastName { get; set; }
		/// <summary>
		/// Replaces the user's password when set.
		/// </summary>
		[DataMember]
		public PasswordAuth NewPassword { get; set; }
		/// <summary>
		/// Phones to register for the user.
		/// </summary>
		[DataMember]
		public List<PhoneRegistration> PhonesToAdd { get; set; }
		/// <summary>
		/// Phones to remove, given as integer identifiers rather than full numbers.
		/// </summary>
		[DataMember]
		public List<int> PhonesToDelete { get; set; }
		/// <summary>
		/// Nullable, so an unset plan can be told apart from a chosen one.
		/// </summary>
		[DataMember]
		public PlanType? Plan { get; set; }
		/// <summary>
		/// Billing details that go with the chosen plan.
		/// </summary>
		[DataMember]
		public BillingInformation BillingInformation { get; set; }

		/// <summary>
		/// When set to true and entered by an authority user, this allows the user registration to exist
		/// in violation of the email requirement set in the user policy.
		/// </summary>
		[DataMember]
		public bool OverridePolicyRequirements { get; set; }

		/// <summary>
		/// When set to true and entered by an authority user, this prevents notifications informing
		/// the user's about changes from going out.
		/// </summary>
		[DataMember]
		public bool PreventUpdateNotification { get; set; }

		/// <summary>
		/// Only valid for authority users. Roles to add to the user account. Pass role UUIDs.
		/// Add and remove roles at the same time is not allowed.
		/// </summary>
		[DataMember]
		public List<string> RolesToAdd { get; set; }

		/// <summary>
		/// Only valid for authority users. Roles to remove from the user account. Pass role UUIDs.
		/// Passing Authority role cannot be removed.
		/// Add and remove roles at the same time is not allowed.
		/// </summary>
		[DataMember]
		public List<string> RolesToRemove { get; set; }

		/// <summary>
		/// Only valid for authority users. This sets whether the user can log in and send messages.
		/// </summary>
		[DataMember]
		public bool? IsActive { get; set; }
	}

	/// <summary>
	/// Returns the user as it stands after the registration update or role lookup.
	/// </summary>
	[DataContract]
	public class UpdateRegistrationResponse : BaseResponse {
		[DataMember]
		public User User { get; set; }
	}

	/// <summary>
	/// Starts phone verification by sending a code; finish it with VerifyPhoneCompleteRequest.
	/// </summary>
	[DataContract]
	public class VerifyPhoneBeginRequest : BaseRequest {
		/// <summary>
		/// Phone Number to send verification code to. Can be null if MessageID is as MessageID sets this.
		/// </summary>
		[DataMember]
		public PhoneNumber PhoneNumber { get; set; }
		/// <summary>
		/// Method to verify, defaults to sms if not specified. No voice is coming soon.
		/// </summary>
		[DataMember]
		public PhoneVerificationMethod Method { get; set; }

		/// <summary>
		/// All verification requests that do NOT have a valid UserID must have this request allow it.
		/// Allows caller to verify phone numbers that do not belong to registered users.
		/// </summary>
		[DataMember]
		public bool AllowNonRegistered { get; set; }

		/// <summary>
		/// The MessageID to be resolved for the phone and sent to. This forces phone number to be resolved using
		/// notification list, overriding any specified phone number.
		/// </summary>
		[DataMember]
		public string MessageID { get; set; }

	}

	/// <summary>
	/// Carries what the caller needs to finish verification with VerifyPhoneCompleteRequest.
	/// </summary>
	[DataContract]
	public class VerifyPhoneBeginResponse : BaseResponse {
		/// <summary>
		/// Reference to verification for future completion. Some methods may not include. 
		/// For example, eMail sends a link to the phone.
		/// </summary>
		[DataMember]
		public string VerificationReference { get; set; }

		/// <summary>
		/// The phone number this was sent to.
		/// </summary>
		[DataMember]
		public PhoneNumber ResolvedPhoneNumber { get; set; }

	}
	/// <summary>
	/// Finishes verification, using the reference from the begin response together with the code
	/// the user received.
	/// </summary>
	[DataContract]
	public class VerifyPhoneCompleteRequest : BaseRequest {
		/// <summary>
		/// Reference and code pair for the verification being completed.
		/// </summary>
		[DataMember]
		public PhoneAuth PhoneVerification { get; set; }

	}
	/// <summary>
	/// Reports how far the verification has progressed.
	/// </summary>
	[DataContract]
	public class VerifyPhoneCompleteResponse : BaseResponse {
		/// <summary>
		/// Status of current verification
		/// </summary>
		[DataMember]
		public PhoneVerificationStatus Status { get; set; }

	}
	#endregion
	#region Messaging

	/// <summary>
	/// Send message (request) API
	/// </summary>
	[DataContract]
	public class SendMessageRequest : BaseRequest {
		/// <summary>
		/// The message to send
		/// </summary>
		[DataMember]
		public Message Message { get; set; }
		/// <summary>
		/// The method to use to notify recipients
		/// </summary>
		[DataMember]
		public DeliveryResponsibility DeliveryResponsibility { get; set; }

		/// <summary>
		/// When this specified, a MessageReceipt is immediately generated and returned to the sender
		/// so they know the message has been delivered to all recipients.
		/// </summary>
		[DataMember]
		public bool DeliverSenderNotification { get; set; }
	}

	/// <summary>
	/// Send message (response) API
	/// </summary>
	[DataContract]
	public class SendMessageResponse : BaseResponse {
		/// <summary>
		/// Notifications generated for each recipient
		/// </summary>
		[DataMember]
		public List<Notification> Notifications { get; set; }
		/// <summary>
		/// MessageReciept deleted to the sender when it's been successfully delivered
		/// to all recipients. IE: Notifications all have been successfully delivered.
		/// </summary>
		[DataMember]
		public Notification NotificationForSender { get; set; }
		/// <summary>
		/// Finalized Message with an ID which has been placed into server state
		/// </summary>
		[DataMember]
		public Message Message { get; set; }
	}

	/// <summary>
	/// Request to resolve the Message Policy
	/// </summary>
	[DataContract]
	public class ResolveMessagePolicyRequest : BaseRequest {
		/// <summary>
		/// The message to resolve
		/// </summary>
		[DataMember]
		public Message Message { get; set; }
	}

	/// <summary>
	/// Response to get resolve message policy, returns resolved policy.
	/// </summary>
	[DataContract]
	public class ResolveMessagePolicyResponse : BaseResponse {
		/// <summary>
		/// The policy that governs the message, including requirements, recipient limitations, and
		/// security policy for account.
		/// </summary>
		[DataMember]
		public MessagePolicy MessagePolicy { get; set; }
		/// <summary>
		/// All contacts connected to sender
		/// </summary>
		[DataMember]
		public List<Contact> Contacts { get; set; }
	}

	/// <summary>
	/// Tells the sender of the given message that a recipient asked for help.
	/// </summary>
	[DataContract]
	public class NotifySenderRecipientNeedsHelpRequest : BaseRequest {
		/// <summary>
		/// Message whose sender is to be notified.
		/// </summary>
		[DataMember]
		public string MessageID { get; set; }
	}

	/// <summary>
	/// Has no members of its own; the shared BaseResponse fields are all it carries.
	/// </summary>
	[DataContract]
	public class NotifySenderRecipientNeedsHelpResponse : BaseResponse {
	}

	#endregion
}
