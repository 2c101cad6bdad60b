/*
 * Exposes the state of a message being composed: raw and resolved recipients, body, attachments,
 * expiry, receipt and policy settings. It also offers a scratch cache and a factory that opens a
 * new service client.
 */
using System.Collections;
using System.Collections.Generic;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Client;
using System;

namespace PritaTo.Client.Common
{
    public interface IComposeState
    {
        IDictionary TemporaryCache { get; }
        string OriginalPickupID { get; }
        string From { get; }
        string Body { get; }
        bool RichTextMode { get; }
        string Subject { get; }
        List<Recipient> RawRecipients { get; }
        List<Recipient> ResolvedRecipients { get; }
        List<Attachment> Attachments { get; }
        TimeSpan? Expiration { get; }
        bool? ReceiptNotification { get; }
        MessageAction MessageAction { get; }
        string MessagePolicyID { get; }

        PritaToClient NewService();
    }
}
