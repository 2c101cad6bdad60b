/*
 * Holds one message policy as the add-in uses it; the constructor's values are what
 * MessagePolicyMapper leaves in place wherever the contract omits a field.
 */
using PritaTo.Client.Common.Enums;
using System;
using System.Collections.Generic;

namespace PritaTo.OutlookAddin.Models
{
    public class MessagePolicyModel
    {
        /// <summary>
        /// A default-constructed model is a usable fallback policy: the default, locked-icon
        /// "Protected Message" with both attachment kinds allowed and receipt notification off and
        /// hidden.
        /// </summary>
        public MessagePolicyModel()
        {
            ID = "";
            IconID = "LOCKED";
            LabelDefault = "Protected Message";
            LabelOutlookAddin = "Message Protected";
            Name = "Protected Message";
            IsDefault = true;
            AllowInlineAttachment = true;
            AllowFileAttachment = true;
            ReceiptNotificationDefault = false;
            ReceiptNotificationVisible = false;
            // Expiration defaults to zero with a single zero option, a range from zero to
            // TimeSpan.MaxValue, and is hidden.
            ExpirationDefault = TimeSpan.Zero;
            ExpirationOptions = new TimeSpan[] { TimeSpan.Zero };
            ExpirationMinimum = TimeSpan.Zero;
            ExpirationMaximum = TimeSpan.MaxValue;
            ExpirationVisible = false;
        }

        public string ID { get; set; }

        public string Name { get; set; }

        public string IconID { get; set; }

        public bool IsDefault { get; set; }

        public int SortOrder { get; set; }

        public string LabelDefault { get; set; }

        public string LabelOutlookAddin { get; set; }

        public bool AllowFileAttachment { get; set; }

        public bool AllowInlineAttachment { get; set; }

        public bool ReceiptNotificationDefault { get; set; }

        public bool ReceiptNotificationVisible { get; set; }

        public TimeSpan ExpirationDefault { get; set; }

        public bool ExpirationVisible { get; set; }

        /// <summary>
        /// The constructor sets a one-element array; the mapper replaces it whenever the contract
        /// has an Expiration.
        /// </summary>
        public IEnumerable<TimeSpan> ExpirationOptions { get; set; }

        public TimeSpan ExpirationMinimum { get; set; }

        public TimeSpan ExpirationMaximum { get; set; }
    }
}
