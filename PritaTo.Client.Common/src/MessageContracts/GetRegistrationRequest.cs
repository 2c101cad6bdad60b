/*
 * Registration lookup: the request names a PickupID, a Username and the RegistrationParts to
 * return; the response gathers invitation, user, plan, password state, phones, permissions, terms
 * acceptance, prefill, affiliate, billing, policy, role and active-state data.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetRegistrationRequest : BaseRequest
    {
        public string PickupID { get; set; }

        public string Username { get; set; }

        public RegistrationParts ReturnParts { get; set; }
    }

    public class GetRegistrationResponse : BaseResponse
    {
        public Invitation Invitation { get; set; }

        public User User { get; set; }

        public PlanType Plan { get; set; }

        public bool HasPassword { get; set; }

        public List<PhoneNumber> Phones { get; set; }

        public UserPermissions Permissions { get; set; }

        /// <summary>
        /// Both acceptance times are nullable, so a response can carry either one, both or neither.
        /// </summary>
        public System.DateTime? AcceptedTermsOfUseGlobal { get; set; }

        public System.DateTime? AcceptedTermsOfUseOrganization { get; set; }

        public SignUpInformation Prefill { get; set; }

        public string AffiliateCode { get; set; }

        public BillingInformation BillingInformation { get; set; }

        public List<PropertyDefinitionBase> Policies { get; set; }

        public List<string> Roles { get; set; }

        /// <summary>
        /// Nullable, so the active state can be absent rather than false.
        /// </summary>
        public bool? IsActive { get; set; }
    }
}
