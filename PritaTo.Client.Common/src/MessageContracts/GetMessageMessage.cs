/*
 * Message retrieval by PickupID. Flags ask for the content, the byte Package and the sender
 * branding, and RecipientAuth carries recipient credentials; the response bundles the Recipient,
 * their Organization, the Message, its MessagePermissions, the Package bytes and a list of
 * PropertyDefinitionBase policies.
 */
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Collections.Generic;
using System.ServiceModel;

namespace PritaTo.Client.Common.MessageContracts
{
    public class GetMessageRequest : BaseRequest
    {
        public string PickupID { get; set; }

        public bool ReturnContent { get; set; }

        public bool ReturnPackage { get; set; }

        public AuthInfo RecipientAuth { get; set; }

        public bool ReturnSenderBranding { get; set; }
    }

    public class GetMessageResponse : BaseResponse
    {
        public Recipient Recipient { get; set; }

        public Organization RecipientOrganization { get; set; }

        public Message Message { get; set; }

        public MessagePermissions Permissions { get; set; }

        public byte[] Package { get; set; }

        public List<PropertyDefinitionBase> Policies { get; set; }
    }
}
