using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.MessageContracts;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Sends one composed message through the service: Resolve reads the message policy,
    /// CreateMessage has the server create the message, SendMessage encrypts the content, uploads
    /// the large attachments and sends it. Faults from the service reach the caller.
    /// </summary>
    public class SendMessageHelper
    {
        private readonly IComposeState _composeState;
        private readonly ClientContext _clientContext;
        private ResolveMessagePolicyResponse _resolved;
        private Message _message;
        private List<Attachment> _attachments;

        public SendMessageHelper(IComposeState composeState, ClientContext clientContext)
        {
            _composeState = composeState;
            _clientContext = clientContext;
            Recipients = composeState.ResolvedRecipients;
        }

        /// <summary>
        /// The recipients the message goes to, with the authentication each must pass; starts as
        /// the composed ones and may be replaced before CreateMessage.
        /// </summary>
        public List<Recipient> Recipients { get; set; }

        public MessagePolicy MessagePolicy
        {
            get
            {
                if (_resolved == null)
                    throw new InvalidOperationException("Must call Resolve() first.");
                return _resolved.MessagePolicy;
            }
        }

        /// <summary>
        /// The sender's contacts matching the recipients, with the authentication methods each may
        /// use.
        /// </summary>
        public List<Contact> Contacts
        {
            get
            {
                if (_resolved == null)
                    throw new InvalidOperationException("Must call Resolve() first.");
                return _resolved.Contacts;
            }
        }

        public ResolveMessagePolicyResponse Resolve()
        {
            var request = new ResolveMessagePolicyRequest();
            request.Message = new Message();
            request.Message.MessagePolicyID = _composeState.MessagePolicyID;
            request.Message.OriginalPickupID = _composeState.OriginalPickupID;
            request.Message.MessageAction = _composeState.MessageAction;
            request.Message.From = new User { EmailAddress = _composeState.From };
            request.Message.Recipients = Recipients;

            using (var pt = _composeState.NewService())
            {
                _resolved = pt.Messages.ResolveMessagePolicy(request);
            }
            return _resolved;
        }

        /// <summary>
        /// Decides which attachments travel inside the package and which go to remote storage, then
        /// has the server create the message from everything but the content, which stays local
        /// until it is encrypted.
        /// </summary>
        public CreateMessageResponse CreateMessage()
        {
            _attachments = Cloner.DeepClone(_composeState.Attachments);
            if (_attachments != null)
            {
                // Smallest first: once the running total reaches the threshold, the rest go remote.
                _attachments = _attachments.OrderBy(a => a.Size).ToList();

                var runningTotal = 0L;
                var threshold = MessagePolicy.LargeAttachmentThreshold.DefaultValue;
                foreach (var attachment in _attachments)
                {
                    runningTotal += attachment.Size;
                    if (attachment.TransferMethod == AttachmentTransferMethod.Auto)
                        attachment.TransferMethod = runningTotal >= threshold ? AttachmentTransferMethod.Remote : AttachmentTransferMethod.Embedded;
                }

                if (MessagePolicy.MaxAttachmentSize != null && runningTotal > MessagePolicy.MaxAttachmentSize.DefaultValue)
                {
                    throw Client.Common.Faults.ValidationFault.New("Attachments",
                        "Total attachment size must be less than " + StringFormatters.DisplayFileSize(MessagePolicy.MaxAttachmentSize.DefaultValue) + ".  You currently have " + StringFormatters.DisplayFileSize(runningTotal) + " attached.",
                        ValidationReason.InvalidValue);
                }
            }

            _message = new Message();
            _message.MessagePolicyID = _composeState.MessagePolicyID;
            _message.OriginalPickupID = _composeState.OriginalPickupID;
            _message.MessageAction = _composeState.MessageAction;
            _message.From = new User { EmailAddress = _composeState.From };
            _message.Recipients = Recipients;
            _message.Subject = _composeState.Subject;
            _message.Expiration = _composeState.Expiration;
            _message.MessageType = MessageType.Normal;
            _message.EncryptionScheme = EncryptionScheme.AES;
            _message.EncryptionKey = SecureMessageSerializer.GenerateEncryptionKey(EncryptionScheme.AES);
            _message.Attachments = SlimAttachments(_attachments);

            using (var pt = _composeState.NewService())
            {
                CreateMessageResponse response = pt.Messages.CreateMessage(new CreateMessageRequest { Message = _message });
                return response;
            }
        }

        /// <summary>
        /// Uploads the remote attachments, reporting their encrypted bytes to uploadProgress,
        /// encrypts the message under the ID the server gave it and sends it. The server delivers
        /// the notifications; the sender's own copy goes to saveSentNotification when one is given.
        /// </summary>
        public void SendMessage(CreateMessageResponse response, SaveSentNotificationHandler saveSentNotification, ClientStorageResolver storageResolver, UploadProgressHandler uploadProgress)
        {
            var message = response.Message;
            message.Subject = _message.Subject;
            message.Recipients = _message.Recipients;
            message.From = message.From ?? _message.From;
            message.EncryptionScheme = _message.EncryptionScheme;
            message.EncryptionKey = _message.EncryptionKey;
            message.Body = _composeState.RichTextMode ? _composeState.Body : HtmlAgility.ConvertToHtml(_composeState.Body);
            message.BodyFormat = ContentFormat.Html;
            message.Attachments = _attachments;

            using (var pt = _composeState.NewService())
            {
                UploadRemoteAttachments(pt, storageResolver, uploadProgress);

                var serializer = new SecureMessageSerializer(message, _clientContext, storageResolver);
                var bodyStream = new MemoryStream();
                serializer.EncodeBody(bodyStream);
                var headerStream = new MemoryStream();
                serializer.EncodeHeader(headerStream, message.PickupID);

                // The package is the header followed by the body; content and attachment data
                // travel only inside it.
                message.PackageBody = StreamHelper.Combine(headerStream.ToArray(), bodyStream.ToArray());
                message.PackageFormat = PackageFormat.SENDIT;
                message.Body = null;
                message.Attachments = SlimAttachments(_attachments);

                SendMessageResponse sendResponse = pt.Messages.SendMessage(new SendMessageRequest
                {
                    Message = message,
                    DeliveryResponsibility = DeliveryResponsibility.Server,
                    DeliverSenderNotification = saveSentNotification != null
                });

                if (saveSentNotification != null && sendResponse.NotificationForSender != null)
                    saveSentNotification(sendResponse.NotificationForSender, sendResponse.NotificationForSender.PickupID);
            }
        }

        private void UploadRemoteAttachments(PritaToClient pt, ClientStorageResolver storageResolver, UploadProgressHandler uploadProgress)
        {
            if (_attachments == null)
                return;

            var uploads = _attachments.Where(a => a.TransferMethod == AttachmentTransferMethod.Remote && !storageResolver.IsRemoteObject(a.StorageObjectID)).ToList();
            // An attachment not yet encrypted gets a new AES key of the same length as the message's.
            var total = uploads.Sum(a => SecureMessageSerializer.GetEncryptedSize(a.Size, a.EncryptionScheme != EncryptionScheme.None ? a.EncryptionScheme : EncryptionScheme.AES, a.EncryptionScheme != EncryptionScheme.None ? a.EncryptionKey.Length : _message.EncryptionKey.Length));
            var uploadedSoFar = 0L;
            foreach (var attachment in uploads)
            {
                using (var attachmentStream = SecureMessageSerializer.UpdateAndMakeEncryptedAttachmentStream(attachment, storageResolver))
                using (var target = new RemoteStorageWriterStream(pt))
                {
                    if (uploadProgress != null)
                        target.Progress += progress => uploadProgress(uploadedSoFar + progress, total);

                    uploadedSoFar += StreamHelper.CopyStream(target, attachmentStream, null);
                    attachment.StorageObjectID = target.ObjectID;
                }
            }
        }

        /// <summary>
        /// What the service is told about each attachment: size, storage object, transfer method
        /// and content ID, never its name, key or data.
        /// </summary>
        private static List<Attachment> SlimAttachments(List<Attachment> attachments)
        {
            if (attachments == null)
                return null;
            return attachments.Select(a => new Attachment
            {
                Size = a.Size,
                StorageObjectID = a.StorageObjectID,
                TransferMethod = a.TransferMethod,
                CID = a.CID
            }).ToList();
        }
    }
}
