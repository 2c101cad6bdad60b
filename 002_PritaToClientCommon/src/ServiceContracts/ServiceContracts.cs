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
    GetContactResponse GetContact(GetContactRequest request);

    FindContactsResponse FindContacts(FindContactsRequest request);

    DeleteContactResponse DeleteContact(DeleteContactRequest request);
  }

  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IDownloads
  {
    GetDownloadResponse GetDownload(GetDownloadRequest request);

    SetDownloadResponse SetDownload(SetDownloadRequest request);

    GetAvailableDownloadsResponse GetAvailableDownloads(GetAvailableDownloadsRequest request);

    GetAssignedDownloadsResponse GetAssignedDownloads(GetAssignedDownloadsRequest request);
  }

  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IMessages
  {
    CreateMessageResponse CreateMessage(CreateMessageRequest request);

    SendMessageResponse SendMessage(SendMessageRequest request);

    RevokeMessageResponse RevokeMessage(RevokeMessageRequest request);

    ForwardToPickupMessageResponse ForwardToPickupMessage(ForwardToPickupMessageRequest request);

    GetMessageResponse GetMessage(GetMessageRequest request);

    ResolveMessagePolicyResponse ResolveMessagePolicy(ResolveMessagePolicyRequest request);

    NotifySenderRecipientNeedsHelpResponse NotifySenderRecipientNeedsHelp(NotifySenderRecipientNeedsHelpRequest request);

    FindMessagesResponse FindMessages(FindMessagesRequest request);

    UpdateMessagesResponse UpdateMessages(UpdateMessagesRequest request);

    PutStorageObjectResponse PutStorageObject(PutStorageObjectRequest request);

    GetStorageObjectResponse GetStorageObject(GetStorageObjectRequest request);

    GetMessageAttachmentResponse GetMessageAttachment(GetMessageAttachmentRequest request);

    ReportMessageActivityResponse ReportMessageActivity(ReportMessageActivityRequest request);

    /// <summary>
    /// A ValidationFault or NotAuthorizedFault from the service arrives as a typed fault only for
    /// operations that declare it, as this one does.
    /// </summary>
    [OperationContract]
    [FaultContract(typeof(Faults.ValidationFault))]
    [FaultContract(typeof(Faults.NotAuthorizedFault))]
    SaveDraftResponse SaveDraft(SaveDraftRequest request);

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
    CreateOrganizationResponse CreateOrganization(CreateOrganizationRequest request);

    GetOrganizationPolicyResponse GetOrganizationPolicy(GetOrganizationPolicyRequest request);

    FindOrganizationResponse FindOrganization(FindOrganizationRequest request);

    GetActivityLogResponse GetActivityLog(GetActivityLogRequest request);

    MoveResponse Move(MoveRequest request);

    SendTestNotificationResponse SendTestNotification(SendTestNotificationRequest request);
  }

  /// <summary>
  /// Covers every IOrganizations operation and adds organization update, policy, page and version
  /// calls.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IParties
  {
    CreateOrganizationResponse CreateOrganization(CreateOrganizationRequest request);

    UpdateOrganizationResponse UpdateOrganization(UpdateOrganizationRequest request);

    GetOrganizationPolicyResponse GetOrganizationPolicy(GetOrganizationPolicyRequest request);

    FindOrganizationResponse FindOrganization(FindOrganizationRequest request);

    GetActivityLogResponse GetActivityLog(GetActivityLogRequest request);

    MoveResponse Move(MoveRequest request);

    SendTestNotificationResponse SendTestNotification(SendTestNotificationRequest request);

    SetOrganizationPolicyResponse SetOrganizationPolicy(SetOrganizationPolicyRequest request);

    UpdatePageResponse UpdatePage(UpdatePageRequest request);

    GetPageResponse GetPage(GetPageRequest request);

    FindPageResponse FindPage(FindPageRequest request);

    GetVersionResponse GetVersion(GetVersionRequest request);
  }

  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IReports
  {
    RunReportResponse RunReport(RunReportRequest request);
  }

  /// <summary>
  /// Phone verification runs in two calls: VerifyPhoneBegin first, then VerifyPhoneComplete.
  /// </summary>
  [ServiceContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public interface IUsers
  {
    GetUserResponse GetUser(GetUserRequest request);

    GetPartyResponse GetParty(GetPartyRequest request);

    CreateUserResponse CreateUser(CreateUserRequest request);

    GetRegistrationResponse GetRegistration(GetRegistrationRequest request);

    UpdateRegistrationResponse UpdateRegistration(UpdateRegistrationRequest request);

    LoginUserResponse LoginUser(LoginUserRequest request);

    VerifyPhoneBeginResponse VerifyPhoneBegin(VerifyPhoneBeginRequest request);

    VerifyPhoneCompleteResponse VerifyPhoneComplete(VerifyPhoneCompleteRequest request);

    InviteUserResponse InviteUser(InviteUserRequest request);

    DeclineInvitationResponse DeclineInvitation(DeclineInvitationRequest request);

    TransferSessionResponse TransferSession(TransferSessionRequest request);

    ResolveWebUrlResponse ResolveWebUrl(ResolveWebUrlRequest request);

    FindUserResponse FindUser(FindUserRequest request);

    ReportErrorResponse ReportError(ReportErrorRequest request);

    GetUsageResponse GetUsage(GetUsageRequest request);

    GetAlertsResponse GetAlerts(GetAlertsRequest request);
  }
}
