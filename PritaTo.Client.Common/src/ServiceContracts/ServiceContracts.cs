/*
 * Declares the WCF service contracts a client uses to call a SOAP service, grouped into address
 * book, downloads, messages, organizations, parties, reports and users contracts. Each operation
 * takes one request object from the MessageContracts namespace and returns one response object, so
 * a client channel built from these interfaces sends a request and waits for the reply. With no
 * Action set, WCF derives each operation's SOAP action from the shared namespace, the interface
 * name and the method name, so renaming an interface or method changes what goes on the wire.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

using PritaTo.Client.Common.MessageContracts;

namespace PritaTo.Client.Common.ServiceContracts
{
  /// <summary>
  /// Every contract in this file uses the same namespace; changing it on one interface changes its
  /// wire names and breaks matching with the service.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IAddressBook
  {
    /// <summary>
    /// The derived action here is the contract namespace followed by IAddressBook/GetContact, so
    /// the service must use the same interface and operation names for the call to match.
    /// </summary>
    [OperationContract]
    GetContactResponse GetContact(GetContactRequest request);

    [OperationContract]
    FindContactsResponse FindContacts(FindContactsRequest request);

    [OperationContract]
    DeleteContactResponse DeleteContact(DeleteContactRequest request);
  }

  /// <summary>
  /// IDownloads declares no fault contracts, so a fault from any of its operations reaches the
  /// caller as an untyped FaultException rather than one carrying a typed detail.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IDownloads
  {
    [OperationContract]
    GetDownloadResponse GetDownload(GetDownloadRequest request);

    [OperationContract]
    SetDownloadResponse SetDownload(SetDownloadRequest request);

    [OperationContract]
    GetAvailableDownloadsResponse GetAvailableDownloads(GetAvailableDownloadsRequest request);

    [OperationContract]
    GetAssignedDownloadsResponse GetAssignedDownloads(GetAssignedDownloadsRequest request);
  }

  /// <summary>
  /// In this contract only SaveDraft and GetDraft declare faults; every other operation here
  /// surfaces service faults only as an untyped FaultException.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IMessages
  {
    [OperationContract]
    CreateMessageResponse CreateMessage(CreateMessageRequest request);

    [OperationContract]
    SendMessageResponse SendMessage(SendMessageRequest request);

    [OperationContract]
    RevokeMessageResponse RevokeMessage(RevokeMessageRequest request);

    [OperationContract]
    ForwardToPickupMessageResponse ForwardToPickupMessage(ForwardToPickupMessageRequest request);

    [OperationContract]
    GetMessageResponse GetMessage(GetMessageRequest request);

    [OperationContract]
    ResolveMessagePolicyResponse ResolveMessagePolicy(ResolveMessagePolicyRequest request);

    [OperationContract]
    NotifySenderRecipientNeedsHelpResponse NotifySenderRecipientNeedsHelp(NotifySenderRecipientNeedsHelpRequest request);

    [OperationContract]
    FindMessagesResponse FindMessages(FindMessagesRequest request);

    [OperationContract]
    UpdateMessagesResponse UpdateMessages(UpdateMessagesRequest request);

    [OperationContract]
    PutStorageObjectResponse PutStorageObject(PutStorageObjectRequest request);

    [OperationContract]
    GetStorageObjectResponse GetStorageObject(GetStorageObjectRequest request);

    [OperationContract]
    GetMessageAttachmentResponse GetMessageAttachment(GetMessageAttachmentRequest request);

    [OperationContract]
    ReportMessageActivityResponse ReportMessageActivity(ReportMessageActivityRequest request);

    /// <summary>
    /// A ValidationFault or NotAuthorizedFault from the service arrives as a typed fault only for
    /// operations that declare it, as this one does.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(Faults.ValidationFault))]
    [FaultContract(typeof(Faults.NotAuthorizedFault))]
    SaveDraftResponse SaveDraft(SaveDraftRequest request);

    /// <summary>
    /// Declares the same two faults as SaveDraft, so a caller can catch FaultException of
    /// ValidationFault or NotAuthorizedFault around either draft call; a fault type dropped from
    /// this list would arrive untyped instead.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(Faults.ValidationFault))]
    [FaultContract(typeof(Faults.NotAuthorizedFault))]
    GetDraftResponse GetDraft(GetDraftRequest request);
  }

  /// <summary>
  /// Kept alongside IParties with the same shared operations and message types, so a change to a
  /// shared request or response affects both contracts.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  [Deprecated("Use IParties interface instead - this is here only for backward-capatibility.")]
  public interface IOrganizations
  {
    /// <summary>
    /// Because the contract name is part of each derived action, this operation is sent as
    /// IOrganizations/CreateOrganization, while the IParties version is sent as
    /// IParties/CreateOrganization. A service that answers only one of these names rejects calls
    /// made through the other contract.
    /// </summary>
    [OperationContract]
    CreateOrganizationResponse CreateOrganization(CreateOrganizationRequest request);

    [OperationContract]
    GetOrganizationPolicyResponse GetOrganizationPolicy(GetOrganizationPolicyRequest request);

    [OperationContract]
    FindOrganizationResponse FindOrganization(FindOrganizationRequest request);

    [OperationContract]
    GetActivityLogResponse GetActivityLog(GetActivityLogRequest request);

    [OperationContract]
    MoveResponse Move(MoveRequest request);

    [OperationContract]
    SendTestNotificationResponse SendTestNotification(SendTestNotificationRequest request);
  }

  /// <summary>
  /// Covers every IOrganizations operation and adds organization update, policy, page and version
  /// calls.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IParties
  {
    [OperationContract]
    CreateOrganizationResponse CreateOrganization(CreateOrganizationRequest request);

    [OperationContract]
    UpdateOrganizationResponse UpdateOrganization(UpdateOrganizationRequest request);

    [OperationContract]
    GetOrganizationPolicyResponse GetOrganizationPolicy(GetOrganizationPolicyRequest request);

    [OperationContract]
    FindOrganizationResponse FindOrganization(FindOrganizationRequest request);

    [OperationContract]
    GetActivityLogResponse GetActivityLog(GetActivityLogRequest request);

    [OperationContract]
    MoveResponse Move(MoveRequest request);

    [OperationContract]
    SendTestNotificationResponse SendTestNotification(SendTestNotificationRequest request);

    [OperationContract]
    SetOrganizationPolicyResponse SetOrganizationPolicy(SetOrganizationPolicyRequest request);

    [OperationContract]
    UpdatePageResponse UpdatePage(UpdatePageRequest request);

    [OperationContract]
    GetPageResponse GetPage(GetPageRequest request);

    [OperationContract]
    FindPageResponse FindPage(FindPageRequest request);

    /// <summary>
    /// GetVersion exists only on IParties, as do the update, policy-setting and page operations, so
    /// a caller holding an IOrganizations channel cannot reach any of them.
    /// </summary>
    [OperationContract]
    GetVersionResponse GetVersion(GetVersionRequest request);
  }

  /// <summary>
  /// RunReport follows the same request-reply pattern as the other operations, so a long-running
  /// report keeps the calling thread waiting until the response arrives or the binding's send
  /// timeout expires.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IReports
  {
    [OperationContract]
    RunReportResponse RunReport(RunReportRequest request);
  }

  /// <summary>
  /// Phone verification runs in two calls: VerifyPhoneBegin first, then VerifyPhoneComplete.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IUsers
  {
    /// <summary>
    /// GetParty is declared here on IUsers, not on IParties, so a caller needs an IUsers channel to
    /// use it.
    /// </summary>
    [OperationContract]
    GetUserResponse GetUser(GetUserRequest request);

    [OperationContract]
    GetPartyResponse GetParty(GetPartyRequest request);

    [OperationContract]
    CreateUserResponse CreateUser(CreateUserRequest request);

    [OperationContract]
    GetRegistrationResponse GetRegistration(GetRegistrationRequest request);

    [OperationContract]
    UpdateRegistrationResponse UpdateRegistration(UpdateRegistrationRequest request);

    [OperationContract]
    LoginUserResponse LoginUser(LoginUserRequest request);

    [OperationContract]
    VerifyPhoneBeginResponse VerifyPhoneBegin(VerifyPhoneBeginRequest request);

    /// <summary>
    /// The contract does not enforce the two-step order; a call sent without an earlier
    /// VerifyPhoneBegin still goes out, and how it fails depends on the service.
    /// </summary>
    [OperationContract]
    VerifyPhoneCompleteResponse VerifyPhoneComplete(VerifyPhoneCompleteRequest request);

    [OperationContract]
    InviteUserResponse InviteUser(InviteUserRequest request);

    [OperationContract]
    DeclineInvitationResponse DeclineInvitation(DeclineInvitationRequest request);

    [OperationContract]
    TransferSessionResponse TransferSession(TransferSessionRequest request);

    [OperationContract]
    ResolveWebUrlResponse ResolveWebUrl(ResolveWebUrlRequest request);

    [OperationContract]
    FindUserResponse FindUser(FindUserRequest request);

    [OperationContract]
    ReportErrorResponse ReportError(ReportErrorRequest request);

    [OperationContract]
    GetUsageResponse GetUsage(GetUsageRequest request);

    /// <summary>
    /// No operation in IUsers declares a fault contract, so a failure from GetAlerts, or from any
    /// other user operation, arrives as an untyped FaultException.
    /// </summary>
    [OperationContract]
    GetAlertsResponse GetAlerts(GetAlertsRequest request);
  }
}
