/*
 * Declares the client's shared enumerations, which hold values only and no behavior. Many reserve
 * zero for NotSet or Unknown, so a field never assigned reads as unset; others start elsewhere or
 * give zero a real meaning. Explicit numbers leave gaps, and changing any of them changes the
 * integer each name converts to. Two enums carry DataContract and per-member MinVersion
 * attributes, and RegistrationParts is a bit-flag set with composite masks.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace PritaTo.Client.Common.Enums
{
  public enum ActivityLogAction
  {
    Unknown = 0,
    /// <summary>
    /// Values are explicit and sparse; an integer between them, such as 21, still casts to
    /// ActivityLogAction but matches no named member.
    /// </summary>
    ForwardMessage = 18,
    ReplyMessage = 19,
    ReplyAllMessage = 20,
    DownloadAttachment = 210,
    SaveDraft = 267,
    GetDraft = 268,
  }

  public enum ActivityLogField
  {
    MessageID,
    OrganizationID,
    ActorEmailAddress,
  }

  public enum AttachmentTransferMethod
  {
    Auto = 0,
    Embedded = 1,
    Remote = 2
  }

  public enum AlertID
  {
    NotSet = 0,

    MessageLimit = 1
  }

  public enum AlertLevel
  {
    NotSet = 0,

    Success = 1,

    Subtle = 2,

    Informational = 3,

    Warning = 4,

    Critical = 5
  }

  public enum AuthenticationMethod
  {
    NotSet = 0,

    Password = 1,

    IdentityProviderAssertion = 9
  }

  public enum AvailabilityStatus
  {
    NotAvailable,

    Required,

    Optional
  }

  public enum AuthLevel
  {
    NotSet = 0,

    None,

    LoggedIn
  }

  public enum BooleanOperator
  {
    And = 0,

    Or = 1,
  }

  public enum ComparisonOperator
  {
    Equal,
    StartsWith,
    Contains,
  }

  public enum ContactType
  {
    NotSet = 0,

    Organization = 1,

    Personal = 2,

    Cache = 3,
  }

  public enum ContentFormat
  {
    NotSet = 0,

    PlainText = 1,

    Html = 2,
  }

  public enum CreditCardType
  {
    NotSet = 0,

    Visa = 1,

    MasterCard = 2,

    AmericanExpress = 3,

    Discover = 4,
  }

  /// <summary>
  /// Every member carries EnumMember, so DataContractSerializer writes each value by its member
  /// name.
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public enum DefaultMapiProvider
  {
    [EnumMember]
    [MinVersion("5.0.0")]
    NotSet = 0,

    /// <summary>
    /// Unnumbered members continue from NotSet, so PritaTo is 1, Other 2 and Error 3.
    /// </summary>
    [EnumMember]
    [MinVersion("5.0.0")]
    PritaTo,

    [EnumMember]
    [MinVersion("5.0.0")]
    Other,

    [EnumMember]
    [MinVersion("5.0.0")]
    Error
  }


  public enum DeliveryResponsibility
  {
    NotSet = 0,

    Client,

    Server
  }

  public enum EncryptionScheme
  {
    /// <summary>
    /// Because None is -1, RC4 is 0 and AES is 1, so default(EncryptionScheme) is RC4, not None.
    /// </summary>
    None = -1,

    RC4,

    AES
  }

  public enum FileHashType
  {
    NotSet = 0,

    /// <summary>
    /// No member has the value 1.
    /// </summary>
    SHA512 = 2
  }

  public enum InvalidLicenseReason
  {
    NoLicense,

    Canceled,

    /// <summary>
    /// The jump to 3 moves the members after it: Expired is 4 and SendsToFreeLimitReached is 8,
    /// while no member is 2.
    /// </summary>
    TrialExpired = 3,

    Expired,

    Inactive,

    Pending,

    InactiveUser,

    SendsToFreeLimitReached
  }

  public enum InvitationStatus
  {
    Pending,

    Accepted,

    Declined
  }

  [Flags]
  public enum RegistrationParts
  {
    /// <summary>
    /// Each single part is its own bit, so parts combine with |; HasFlag(None) is true for every
    /// value.
    /// </summary>
    None = 0,
    Invitation = 0x01,
    User = 0x02,
    Plan = 0x04,
    HasPassword = 0x08,
    Phones = 0x10,
    Permissions = 0x20,
    RegistrationPolicy = 0x40,
    AcceptedTermsOfUse = 0x80,
    Prefill = 0x100,
    AffiliateCode = 0x200,
    BillingInformation = 0x400,
    Branding = 0x800,
    Roles = 0x1000,
    Features = 0x2000,
    /// <summary>
    /// Basic is 0x20E; Profile adds further bits to give 0x17FF, which leaves out Branding (0x800)
    /// and Features (0x2000).
    /// </summary>
    Basic = User | Plan | HasPassword | AffiliateCode,
    Profile = Basic | Invitation | Phones | Permissions | RegistrationPolicy | AcceptedTermsOfUse | Prefill | BillingInformation | Roles,
  }

  public enum MessageAction
  {
    NotSet = 0,
    NewMessage,
    Reply,
    ReplyAll,
    Forward
  }

  public enum MessageSearchField
  {
    IsSender,
  }

  public enum MessageStatus
  {
    NotSet = 0,

    Valid,

    Revoked,

    Expired,

    TimeQuotaExceeded,
  }

  public enum MessageType
  {
    Normal = 0,
    Invitation,
  }

  public enum NotificationType
  {
    StandardMessage = 0,

    ProtectedMessage = 1,

    ReadReceipt = 2,

    NonDelivery = 4,

    Invitation = 5
  }

  public enum NotAuthorizedReason
  {
    NotPermitted = 0,

    NotEnoughFactors,

    Inactive,

    Expired,

    Locked,

    /// <summary>
    /// Locked is 4, so 5 is unused and Pending becomes 7.
    /// </summary>
    NoMatch = 6,

    Pending
  }

  public enum PackageFormat
  {
    Default,

    SFL,

    SENDIT
  }

  public enum PageField
  {
    NotSet
  }

  public enum PageType
  {
    NotSet = 0,

    Login = 1,

    Redirect = 2
  }

  public enum PasswordHashType
  {
    ClearText,

    MD5,

    SHA512,

    RotatingSHA512,

    StoredAnswer
  }

  public enum PhoneVerificationMethod
  {
    ResolveOnly = 0,

    TextOTP = 1,
    /// <summary>
    /// No member has the value 2.
    /// </summary>
    VoiceOTP = 3,
  }

  public enum PhoneVerificationStatus
  {
    Pending = 0,

    Valid = 1,

    Invalid = 2
  }

  public enum PlanType
  {
    NotSet = 0,

    Free,

    Group,

    Enterprise
  }

  public enum Product
  {
    NotSet = 0,

    OutlookAddin,

    Printer = 3,

    MAPIProvider = 9,

    Windows = 10,

    Outlook2003Addin = 11
  }

  public enum QuestionType
  {
    MessagePickup,

    Recovery1,

    Recovery2,

    Recovery3
  }

  [Serializable]
  [DataContract(Namespace = "http://ws.securemail.example/3.0/soap/")]
  public enum RecipientAuthMethod
  {
    /// <summary>
    /// Values are explicit; the last two members carry later MinVersion strings than the first
    /// four.
    /// </summary>
    [EnumMember]
    [MinVersion("3.0.0")]
    RegisteredCredential = 0,

    [EnumMember]
    [MinVersion("3.0.0")]
    SharedSecret = 1,

    [EnumMember]
    [MinVersion("3.0.0")]
    Phone = 2,

    [EnumMember]
    [MinVersion("3.0.0")]
    None = 3,

    [EnumMember]
    [MinVersion("4.10.0.0")]
    Inaccessible = 4,

    [EnumMember]
    [MinVersion("4.48.0.0")]
    IdentityProvider = 5
  }

  public enum RecipientStatus
  {
    NotSet = 0,

    NotViewed,

    FailedView,

    Viewed,

    Revoked,

    Expired
  }

  public enum RecipientType
  {
    NotSet = 0,

    To,

    Cc,

    Bcc,

    Sender
  }

  public enum ReportType
  {
    NotSet = 0,

    Graphed,

    Tabular
  }

  public enum SignatureAlgorithm
  {
    RSA_SHA1_2048,
  }

  public enum StorageObjectType
  {
    NotSet = 0,

    /// <summary>
    /// The enum lacks Flags, so this hex literal is just the single value 2.
    /// </summary>
    Attachment = 0x02
  }

  public enum UserField
  {
    NotSet = 0,
    MessagesSent = 1,
    FirstName = 2,
    LastName = 3,
    EmailAddress = 4,
    OrganizationID = 5,
    OrganizationName = 6,
  }

  public enum UserRole
  {
    NotSet = 0,
    UserAdmin = 1,
    Admin = 2,
    Auditor = 3,
    SystemAdmin = 100
  }

  public enum UserType
  {
    NotSet = 0,

    Standard,

    MessagePickup,

    Service
  }

  public enum ValidationReason
  {
    /// <summary>
    /// Other is zero, so an unassigned ValidationReason reads as Other.
    /// </summary>
    Other = 0,
    MissingValue,
    NoMatch,
    Corruption,
    Incompatible,
    InvalidValue
  }

  public enum WebAction
  {
    NotSet = 0,
    SignUp,
    ResetPassword,
    EditProfile,
    ViewMessageLog,
    Revoke,
    Print,
    Login,
    ChangeExpiredPassword,
    /// <summary>
    /// ChangeExpiredPassword is 8, so 9 and 10 are unused; Inbox follows as 12, Sent 13 and
    /// ViewMessage 14.
    /// </summary>
    ComposeDraft = 11,
    Inbox,
    Sent,
    ViewMessage,
  }
}
