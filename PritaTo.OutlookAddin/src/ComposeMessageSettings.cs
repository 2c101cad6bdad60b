/*
 * Holds the compose options for one mail item, persisted as XML in a single MAPI property on that
 * item. GetForItem reads and deserializes the property and falls back to empty data when the
 * property is missing or unreadable. SetForItem writes the whole data back. A nullable field left
 * unset means no choice was stored, so the getters fall back to the current user's settings or to
 * the selected message policy's defaults. Some stored values are also overridden by the user's
 * protection requirements or by the policy's visibility flags and option lists.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

using Outlook = Microsoft.Office.Interop.Outlook;

using PritaTo.Client.Common;
using PritaTo.Client.Common.Enums;
using PritaTo.OutlookAddin.Models;

namespace PritaTo.OutlookAddin
{
    public class ComposeMessageSettings
    {
        private ComposeMessageSettingsData _data;
        private MessagePolicyModel _messagePolicy;

        /// <summary>
        /// Protection settings come from the Outlook-origin set or the third-party set, depending
        /// on OriginatedInOutlook. If the matching requirement or MessageProtectedRequired is set,
        /// the result is true whatever was stored; otherwise a stored choice wins over the default.
        /// For example, a stored false with MessageProtectedRequired on still reads true.
        /// </summary>
        public bool ProtectMessage
        {
            get
            {
                bool protectNewMail;
                bool newMessageProtectionRequired;
                if (OriginatedInOutlook)
                {
                    protectNewMail = PritaToSettings.CurrentUser.ProtectNewMail;
                    newMessageProtectionRequired = PritaToSettings.CurrentUser.NewMessageProtectionRequired;
                }
                else
                {
                    protectNewMail = PritaToSettings.CurrentUser.ThirdPartyProtectNewMail;
                    newMessageProtectionRequired = PritaToSettings.CurrentUser.ThirdPartyNewMessageProtectionRequired;
                }

                if (PritaToSettings.CurrentUser.MessageProtectedRequired)
                {
                    newMessageProtectionRequired = true;
                }

                if (newMessageProtectionRequired)
                    return true;

                return _data.ProtectMessage ?? protectNewMail;
            }
            set
            {
                _data.ProtectMessage = value;
            }
        }

        public MessagePolicyModel MessagePolicy
        {
            get
            {
                // The resolved policy is cached and reloaded only when none is cached or the
                // stored ID no longer matches the cached one.
                if (_messagePolicy == null || _messagePolicy.ID != _data.MessagePolicyID)
                {
                    MessagePolicyCache messagePolicyCache = new MessagePolicyCache(Account.Current);
                    var policies = messagePolicyCache.GetMessagePolicies();
                    _messagePolicy = policies.FirstOrDefault(mp => mp.ID == _data.MessagePolicyID);

                    if (_messagePolicy == null)
                    {
                        // An ID that matches no policy falls back to the first policy; First
                        // throws if the cache returns no policies at all.
                        _messagePolicy = policies.First();
                    }
                }
                return _messagePolicy;
            }
            set
            {
                if (value != null)
                {
                    _data.MessagePolicyID = value.ID;
                }
                else
                {
                    _data.MessagePolicyID = null;
                }
                // Clearing the cache forces the next get to resolve the policy from the new ID.
                _messagePolicy = null;
            }
        }

        public bool ReceiptNotification
        {
            get
            {
                if (!_data.ReceiptNotification.HasValue)
                {
                    return MessagePolicy.ReceiptNotificationDefault;
                }
                else
                {
                    // A stored choice counts only while the policy shows the option; a hidden
                    // option always yields the policy default.
                    if (!MessagePolicy.ReceiptNotificationVisible)
                    {
                        return MessagePolicy.ReceiptNotificationDefault;
                    }

                    return _data.ReceiptNotification.Value;
                }
            }
            set
            {
                _data.ReceiptNotification = value;
            }
        }


        public TimeSpan Expiration
        {
            get
            {
                if (!_data.ExpirationTicks.HasValue)
                {
                    return MessagePolicy.ExpirationDefault;
                }
                else
                {

                    // A stored expiry is only honoured when the policy's expiry option is
                    // visible.
                    if (!MessagePolicy.ExpirationVisible)
                    {
                        return MessagePolicy.ExpirationDefault;
                    }

                    // A stored expiry must also be one of the policy's offered options: with
                    // options of one and seven days, a stored two days reads back as the policy
                    // default.
                    if (!MessagePolicy.ExpirationOptions.Contains(TimeSpan.FromTicks(_data.ExpirationTicks.Value)))
                    {
                        return MessagePolicy.ExpirationDefault;
                    }
                    return TimeSpan.FromTicks(_data.ExpirationTicks.Value);
                }
            }
            set
            {
                _data.ExpirationTicks = value.Ticks;
            }
        }

        public string OriginalPickupID
        {
            get => _data.OriginalPickupID ;
            set => _data.OriginalPickupID  = value;
        }

        public string OriginalEntryID
        {
            get => _data.OriginalEntryID;
            set => _data.OriginalEntryID = value;
        }

        public MessageAction MessageAction
        {
            // Zero, as left by new data or by XML without this element, reads as NewMessage, so a
            // stored zero always comes back as NewMessage.
            get => _data.MessageAction  == default(MessageAction) ? MessageAction.NewMessage : _data.MessageAction;
            set => _data.MessageAction = value;
        }

        public bool OriginatedInOutlook
        {
            get => _data.OriginatedInOutlook ?? false;
            set => _data.OriginatedInOutlook = value;
        }

        public bool HasOriginatedInOutlookSet
        {
            // Tells an unset origin apart from a stored false; OriginatedInOutlook reports both of
            // these as false.
            get => _data.OriginatedInOutlook.HasValue;
        }

        private ComposeMessageSettings()
        {
            _data = new ComposeMessageSettingsData();
        }

        public static ComposeMessageSettings GetForItem(Outlook._MailItem mailItem)
        {
            string serializedData = null;
            try
            {
                // Any error while reading the property is swallowed and treated as no stored data.
                serializedData = mailItem.GetNativeMapiPropertyAccessor().GetProperty(MapiProps.MailItem.ComposeMessageSettings) as string;
            }
            catch
            {
            }
            
            ComposeMessageSettingsData data;

            if (!string.IsNullOrEmpty(serializedData))
            {
                try
                {
                    data = serializedData.DeserializeXml<ComposeMessageSettingsData>();    
                }
                catch (Exception)
                {
                    // Unreadable XML is replaced by empty data, so every option falls back to its
                    // default instead of failing.
                    data = new ComposeMessageSettingsData();
                }
            }
            else
            {
                data = new ComposeMessageSettingsData();
            }

            // The object initializer replaces the empty data created by the private constructor.
            return new ComposeMessageSettings
            {
                _data = data
            };
        }

        public static void SetForItem(Outlook._MailItem mailItem, ComposeMessageSettings settings)
        {
            // Unlike reading, writing is not guarded, so serialization or property errors reach
            // the caller.
            string serializedData = settings._data.SerializeXml();
            mailItem.GetNativeMapiPropertyAccessor().SetProperty(MapiProps.MailItem.ComposeMessageSettings, serializedData);
        }

        public static void RemoveCustomProperties(Outlook._MailItem mailItem)
        {
            try
            {
                mailItem.GetNativeMapiPropertyAccessor().DeleteProperty(MapiProps.MailItem.ComposeMessageSettings);
            }
            catch
            {
            }

            // Each deletion has its own try, so a failure on the settings property does not skip
            // removal of the wrapper key.
            try
            {
                mailItem.GetNativeMapiPropertyAccessor().DeleteProperty(MapiProps.MailItem.WrapperKey);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The element names are part of the stored format: renaming any of them leaves previously
        /// stored values unread. Those fields then come back unset and fall to their defaults.
        /// </summary>
        [XmlRoot("s")]
        [ComVisible(false)]
        public class ComposeMessageSettingsData
        {
            [XmlElement("p")]
            public bool? ProtectMessage { get; set; }
            [XmlElement("pid")]
            public string MessagePolicyID { get; set; }
            [XmlElement("recnot")]
            public bool? ReceiptNotification { get; set; }
            [XmlElement("exp")]
            public long? ExpirationTicks { get; set; }

            [XmlElement("OriginalPickupID")]
            public string OriginalPickupID { get; set; }

            [XmlElement("OriginalEntryID")]
            public string OriginalEntryID { get; set; }

            [XmlElement("MessageAction")]
            public MessageAction MessageAction { get; set; }

            [XmlElement("OriginatedInOutlook")]
            public bool? OriginatedInOutlook { get; set; }
        }
    }
}
