/*
 * Holds a draft's compose state in memory for code that builds a message outside a mail window,
 * and exposes one recipients list as both raw and resolved. Attachments are described from the
 * file paths on first use and can then be replaced as a whole through UpdateAttachments.
 * Expiration and receipt settings are always null, rich text is off, and the action is always a
 * new message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Compose state of a draft started outside Outlook (mailto:, the printer, the client API,
    /// Contact Support): subject, plain body, recipients and the paths of files to attach.
    /// </summary>
    public class DraftComposeState : IComposeState
    {
        private readonly List<string> _attachmentFilePaths;
        private List<Attachment> _attachments;

        public DraftComposeState(string subject, string body, List<Recipient> recipients, List<string> attachmentFilePaths, string agentName)
        {
            Subject = subject;
            Body = body;
            // Null recipients or paths become empty lists, so later reads need no null checks.
            ResolvedRecipients = recipients ?? new List<Recipient>();
            _attachmentFilePaths = attachmentFilePaths ?? new List<string>();
            AgentName = agentName;
            TemporaryCache = new Hashtable();
        }

        /// <summary>
        /// The recipient and path lists are copied, but an attachment list that is already built is
        /// shared by both drafts, not copied.
        /// </summary>
        public DraftComposeState(DraftComposeState other)
            : this(other.Subject, other.Body, new List<Recipient>(other.ResolvedRecipients), new List<string>(other._attachmentFilePaths), other.AgentName)
        {
            MessagePolicyID = other.MessagePolicyID;
            OriginalPickupID = other.OriginalPickupID;
            _attachments = other._attachments;
        }

        public string AgentName { get; set; }

        public IDictionary TemporaryCache { get; private set; }

        public string OriginalPickupID { get; set; }

        public string MessagePolicyID { get; set; }

        public string From
        {
            get { return Account.Current.EmailAddress; }
        }

        public string Body { get; set; }

        public bool RichTextMode
        {
            get { return false; }
        }

        public string Subject { get; set; }

        public List<Recipient> RawRecipients
        {
            get { return ResolvedRecipients; }
        }

        public List<Recipient> ResolvedRecipients { get; private set; }

        /// <summary>
        /// One unencrypted local attachment per file path, read from disk when first asked for.
        /// </summary>
        public List<Attachment> Attachments
        {
            get
            {
                if (_attachments == null)
                {
                    _attachments = _attachmentFilePaths.Select(path => new FileInfo(path)).Select(fi => new Attachment
                    {
                        Name = fi.Name,
                        Size = fi.Length,
                        ModifiedDateTime = fi.LastWriteTimeUtc,
                        StorageObjectID = "file://" + fi.FullName,
                        EncryptionScheme = EncryptionScheme.None,
                        TransferMethod = AttachmentTransferMethod.Auto
                    }).ToList();
                }
                return _attachments;
            }
        }

        public TimeSpan? Expiration
        {
            get { return null; }
        }

        public bool? ReceiptNotification
        {
            get { return null; }
        }

        public MessageAction MessageAction
        {
            get { return MessageAction.NewMessage; }
        }

        public void UpdateAttachments(List<Attachment> attachments)
        {
            // Once set, the getter returns this list instead of rebuilding from the paths; passing
            // null makes the next read rebuild it.
            _attachments = attachments;
        }

        public PritaToClient NewService()
        {
            // Each call returns a new client instance.
            return new PritaToClientWrapper();
        }
    }
}
