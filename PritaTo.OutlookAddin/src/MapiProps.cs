/*
 * Maps the DASL schema names of MAPI properties to the property type to use when reading them, and
 * holds those names plus a few raw numeric tags, grouped by the object they belong to.
 * GetPropertyType looks a name up in a fixed table and otherwise falls back to PT_UNSPECIFIED, so
 * only names listed in the table yield a concrete type. Proptag names end in the hexadecimal tag,
 * and the tag's low 16 bits are its type, the same bits MapiNet.GetPropType masks out; for
 * example, 0x3001001F ends in 0x001F, which is PT_UNICODE.
 */
using System.Collections.Generic;

namespace PritaTo.OutlookAddin
{
    internal static class MapiProps
    {
        /// <summary>
        /// Probe a property name and determine which property type (generally) to use when querying
        /// </summary>
        /// <param name="SchemaName"></param>
        /// <returns></returns>
        public static MapiNet.PropType GetPropertyType(string SchemaName)
        {
            // The dictionary uses default string equality, so the name must match a key exactly,
            // case included; a null name throws ArgumentNullException instead of reaching the
            // fallback.
            if (_propertyTypes.TryGetValue(SchemaName, out var type))
            {
                // Known properties explicitly called out -- these cover properties that have conflicting types and aren't always predictable from their names.
                return type;
            }
            // Any unlisted name, such as PR_SENDER_NAME_W, yields PT_UNSPECIFIED (0).
            return MapiNet.PropType.PT_UNSPECIFIED;
        }

        /// <summary>
        /// The keys are read from the nested classes' public, writable static fields when this
        /// table is built, so assigning to one of those fields later leaves its key here unchanged.
        /// A new name gets a concrete type only once an entry is added here.
        /// </summary>
        private static readonly Dictionary<string, MapiNet.PropType> _propertyTypes = new Dictionary<string, MapiNet.PropType>()
        {
            { MailItem.ComposeMessageSettings, MapiNet.PropType.PT_UNICODE },
            { MailItem.PR_TRANSPORT_MESSAGE_HEADERS_W, MapiNet.PropType.PT_UNICODE },
            { MailItem.WrapperKey, MapiNet.PropType.PT_UNICODE },
            { MailItem.PR_ICON_INDEX, MapiNet.PropType.PT_LONG },

            { Attachment.PR_ATTACH_CONTENT_ID, MapiNet.PropType.PT_UNICODE },
            { Attachment.ReferenceAttachmentProtected, MapiNet.PropType.PT_UNICODE },

            { Recipient.PR_SMTP_ADDRESS, MapiNet.PropType.PT_UNICODE },
            { Recipient.PR_EMS_AB_PROXY_ADDRESSES, MapiNet.PropType.PT_UNICODE },
            { Recipient.PR_DISPLAY_NAME, MapiNet.PropType.PT_UNICODE },
            { Recipient.PR_TRANSMITABLE_DISPLAY_NAME, MapiNet.PropType.PT_UNICODE },
        };

        /// <summary>
        /// Names of the form mapi/string/{GUID}/Name identify named properties by a property-set
        /// GUID plus a string, the pair that MapiNet.MapiGetIDFromName turns into a numeric tag.
        /// </summary>
        public static class MailItem
        {
            // Property set {F697D419-984E-4271-8D03-FDC13D1CDE4A}
            public static string ComposeMessageSettings = "http://schemas.microsoft.com/mapi/string/{F697D419-984E-4271-8D03-FDC13D1CDE4A}/ComposeMessageSettings";
            public static string WrapperKey = "http://schemas.microsoft.com/mapi/string/{F697D419-984E-4271-8D03-FDC13D1CDE4A}/TrackerID";
            public static string SentPickupID = "http://schemas.microsoft.com/mapi/string/{F697D419-984E-4271-8D03-FDC13D1CDE4A}/SentPickupID";

            // PR_*
            public static string PR_ICON_INDEX = "http://schemas.microsoft.com/mapi/proptag/0x10800003";
            /// <summary>
            /// A raw numeric tag of the kind MapiNet's get and set methods take as propTag, unlike
            /// the string schema names; its low half, 0x001F, is PT_UNICODE.
            /// </summary>
            public static uint PR_MESSAGE_CLASS = 0x001A001F;

            public static string PR_SENDER_ADDRTYPE_W = "http://schemas.microsoft.com/mapi/proptag/0x0C1E001F";
            public static string PR_SENDER_NAME_W = "http://schemas.microsoft.com/mapi/proptag/0x0C1A001F";
            public static string PR_SENDER_EMAIL_ADDRESS_W = "http://schemas.microsoft.com/mapi/proptag/0x0C1F001F";
            public static string PR_SENDER_ENTRYID = "http://schemas.microsoft.com/mapi/proptag/0x0C190102";

            public static string PR_SENT_REPRESENTING_ADDRTYPE_W = "http://schemas.microsoft.com/mapi/proptag/0x0064001F";
            public static string PR_SENT_REPRESENTING_EMAIL_ADDRESS_W = "http://schemas.microsoft.com/mapi/proptag/0x0065001F";
            public static string PR_SENT_REPRESENTING_ENTRYID = "http://schemas.microsoft.com/mapi/proptag/0x00410102";
            public static string PR_SENT_REPRESENTING_NAME_W = "http://schemas.microsoft.com/mapi/proptag/0x0042001F";

            public static string PR_CLIENT_SUBMIT_TIME = "http://schemas.microsoft.com/mapi/proptag/0x00390040";
            public static string PR_MESSAGE_DELIVERY_TIME = "http://schemas.microsoft.com/mapi/proptag/0x0E060040";
            public static string PR_MESSAGE_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x0E070003";
            public static string PR_CONVERSATION_TOPIC_W = "http://schemas.microsoft.com/mapi/proptag/0x0070001F";
            public static string PR_TRANSPORT_MESSAGE_HEADERS_W = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";

            public static string DASL_SmartNoAttach = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8514000B";
        }

        /// <summary>
        /// Same value as MapiNet.AttachMethod.afByWebReference.
        /// </summary>
        public enum AttachmentMethods
        {
            ATTACH_BY_WEBREFERENCE = 7
        }


        public static class Attachment
        {
            public static string PR_ATTACH_CONTENT_ID = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
            /// <summary>
            /// Same tag as PR_ATTACH_CONTENT_ID except for the type half: 0x001E is PT_STRING8, the
            /// 8-bit string form, while 0x001F is PT_UNICODE.
            /// </summary>
            public static string PR_ATTACH_CONTENT_ID_A = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";
            public static string PR_ATTACH_MIME_TAG_A = "http://schemas.microsoft.com/mapi/proptag/0x370E001E";
            public static string PR_ATTACH_METHOD = "http://schemas.microsoft.com/mapi/proptag/0x37050003";
            public static string HideAttachment = "http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
            public static uint PR_ATTACH_SIZE = 0x0E200003;

            public static string ReferenceAttachmentProtected = "http://schemas.microsoft.com/mapi/string/{24103E59-EFF9-481B-BDFC-A0C2A4AE875C}/ReferenceAttachment";
        }

        public static class Recipient
        {
            public static string PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
            public static string PR_EMS_AB_PROXY_ADDRESSES = "http://schemas.microsoft.com/mapi/proptag/0x800F101F";
            public static string PR_EMS_AB_TARGET_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x8011001F";

            public static string PR_DISPLAY_NAME = "http://schemas.microsoft.com/mapi/proptag/0x3001001F";

            public static string PR_DISPLAY_TYPE = "http://schemas.microsoft.com/mapi/proptag/0x39000003";
            public static int DT_REMOTE_MAILUSER  = 6;

            public static string PR_TRANSMITABLE_DISPLAY_NAME = "http://schemas.microsoft.com/mapi/proptag/0x3A20001F";
            public static string PT_NICK_NAME_W = "http://schemas.microsoft.com/mapi/proptag/0x6001001F";
        }

        public static class MessageStore
        {
            /// <summary>
            /// The low half, 0x0003, is PT_LONG; MapiNet.MapiGetOneProp handles that type in its
            /// default branch and returns it as an int.
            /// </summary>
            public static uint PR_MAX_SUBMIT_MESSAGE_SIZE = 0x666D0003;
            public static string PR_STORE_ENTRYID = "http://schemas.microsoft.com/mapi/proptag/0x0FFB0102";
        }

        public static class AddressEntry
        {
            /// <summary>
            /// Type 0x0102 is PT_BINARY; because this name has no entry in the table,
            /// GetPropertyType returns PT_UNSPECIFIED for it.
            /// </summary>
            public static string PR_ENTRYID = "http://schemas.microsoft.com/mapi/proptag/0x0FFF0102";
        }
    }
}
