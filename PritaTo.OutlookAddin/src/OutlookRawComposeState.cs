using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

using PritaTo.Client.Common;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.OutlookAddin.Models;
using Recipient = PritaTo.Client.Common.DataContracts.Recipient;
using Attachment = PritaTo.Client.Common.DataContracts.Attachment;

namespace PritaTo.OutlookAddin
{
    class OutlookRawComposeState : IComposeState, IDisposable
    {
	    /// <summary>
	    /// Caps the nesting of private contact groups; a call that raises the depth counter above
	    /// 25 returns at once without adding any members.
	    /// </summary>
	    const int MAX_PRIVATE_DISTRIBUTION_GROUP_RECURSION_DEPTH = 25;

	    /// <summary>
	    /// Exposed through TemporaryCache for callers to store per-message data; nothing in this
	    /// class reads or writes it.
	    /// </summary>
	    readonly Hashtable _tempCache = new Hashtable();

		string _body;
		bool _richTextMode;
		string _subject;
		List<Recipient> _rawRecipients;
		List<Attachment> _attachments;
		TimeSpan? _expiration;
        bool? _receiptNotification;
        string _originalPickupId;
        string _outlookSendingAccount;
        string _from;
        MessageAction _messageAction;
        string _messagePolicyID;

        /// <summary>
        /// Owns the temporary copies of attachments whose paths end up in StorageObjectID, and is
        /// released by Dispose.
        /// </summary>
        TempFileManager _tempFiles = new TempFileManager();

        /// <summary>
        /// Holds the IDs of contact groups already expanded during this extraction, so a group
        /// reached twice, or through a cycle, is expanded only once.
        /// </summary>
        List<string> _privateDistributionGroupsExpanded = new List<string>();
        int _privateDistributionGroupRecursionDepth;

        public OutlookRawComposeState(ComposeMailItemWrapper composeWrapper)
        {
            ExtractMessageSettings(composeWrapper);
        }

		private void ExtractMessageSettings(ComposeMailItemWrapper composeWrapper)
        {
			_MailItem mailItem = composeWrapper.MailItem;

			AccountMapper accountMapper = new AccountMapper();
              
            this._outlookSendingAccount = composeWrapper.OutlookSendingAccount;
            // From is the username that AccountMapper returns for the sending account, not the
            // Outlook account name itself.
            this._from = accountMapper.GetUsernameForOutlookAccount(_outlookSendingAccount);

            ComposeMessageSettings settings = ComposeMessageSettings.GetForItem(mailItem);
            _originalPickupId = settings.OriginalPickupID;
            _messageAction = settings.MessageAction;
            _messagePolicyID = settings.MessagePolicy.ID;

            var bodyFormat = mailItem.BodyFormat;
            // HTML and RTF items are both read through HTMLBody and flagged as rich text, and any
            // other format uses the plain Body; a null body becomes an empty string.
            _richTextMode = bodyFormat == OlBodyFormat.olFormatHTML || bodyFormat == OlBodyFormat.olFormatRichText;
            if (_richTextMode)
                _body = mailItem.HTMLBody ?? "";
            else
                _body = mailItem.Body ?? "";

		    _subject = mailItem.Subject ?? "";

            _rawRecipients = new List<Recipient>();
            foreach (Microsoft.Office.Interop.Outlook.Recipient olRecip in mailItem.Recipients.AsEnumerable())
                ExtractRecipient(olRecip);

    		// The cleaned HTML replaces _body, while the removed conditional comments are kept to
    		// decide below which inline attachments to drop.
    		HtmlAgility.RemovedOutlookSpecificHtmlResult removedOutlookHtml = HtmlAgility.RemoveOutlookSpecifcHtml(_body);
    		_body = removedOutlookHtml.Html;

		    foreach (Microsoft.Office.Interop.Outlook.Attachment olAttach in mailItem.Attachments.AsList())
            {
                // The list is created only on the first attachment, so Attachments stays null for
                // an item without any.
                if (_attachments == null)
                    _attachments = new List<Attachment>();

                Attachment attach = new Attachment();

                // A single cloud attachment aborts the whole extraction, with a message telling
                // the user to attach a copy instead.
                if (MailItemHelper.IsCloudAttachment(olAttach))
                    throw new ApplicationException("The attachment '" + olAttach.DisplayName + "' is an Office 365 cloud attachment, which " + Branding.Current.ProductNameShort + " cannot send encrypted." + 
                        "\r\n\r\nTo send this attachment, first reveal the dropdown menu for this attachment and click 'Attach as Copy.'");
                
                attach.TransferMethod = AttachmentTransferMethod.Auto;

                // A non-null model means the attachment is a reference to a file or a remote
                // object rather than embedded content.
                ReferenceAttachmentModel refAttach = ReferenceAttachment.Get(olAttach);

                //files/http/sharepoint/onedrive...
                if (refAttach != null)
                {
                    attach.Name = refAttach.Name;
                    attach.CID = refAttach.CID;

                    //file
                    if (refAttach.LocalPath != null)
                    {
                        //this seems to work.
	                    attach.StorageObjectID = "file://" + refAttach.LocalPath;

                        attach.EncryptionKey = null;
                        attach.EncryptionScheme = EncryptionScheme.None;

                        FileInfo fi = new FileInfo(refAttach.LocalPath);
                        attach.Size = fi.Length;
                    }
                        //everything else
                    else
                    {
	                    // Other references reuse the remote object's ID, key, scheme and size
	                    // unchanged.
	                    attach.StorageObjectID = refAttach.RemoteStorageObjectID;
                        attach.EncryptionKey = refAttach.RemoteEncryptionKey;
                        attach.EncryptionScheme = refAttach.RemoteEncryptionScheme;
	                    attach.Size = refAttach.Size;
                    }

                }
                    //normal attachment
                else
                {
                    attach.Name = olAttach.FileName;

                    // The content ID is requested as a one-element property array. Only when an
                    // array comes back is its first entry used, and a non-string entry leaves CID
                    // null.
                    var cid = olAttach.PropertyAccessor.GetProperties(new string[] { MapiProps.Attachment.PR_ATTACH_CONTENT_ID });
                    if (cid is object[])
                    {
                        var strCid = ((object[])cid)[0] as string;
                        attach.CID = strCid;
                    }

                    // The embedded content is written to a temp file tracked by _tempFiles, and
                    // the file's length on disk becomes the attachment size.
                    string tempLocation = MailItemHelper.GetAttachmentPath(olAttach, _tempFiles, null);
                    FileInfo fi2 = new FileInfo(tempLocation);
                    long tempSize = fi2.Length;

                    attach.StorageObjectID = "file://" + tempLocation;

                    attach.EncryptionKey = null;
                    attach.EncryptionScheme = EncryptionScheme.None;
                    attach.Size = tempSize;
                }

                // An inline attachment is skipped when its cid is missing from the cleaned body
                // but found in the removed conditional comments. For example, with CID img1, a
                // body lacking cid:img1 and a removed comment containing it, the attachment is
                // dropped; if neither contains it, the attachment is still added.
                if (!string.IsNullOrEmpty(attach.CID) && !_body.Contains("cid:" + attach.CID))
                {
                    if (removedOutlookHtml.RemovedConditionalComments.Contains("cid:" + attach.CID))
                        continue;
                }

                _attachments.Add(attach);
            }

            _expiration = settings.Expiration;
            _receiptNotification = settings.ReceiptNotification;
        }

		private void ExtractRecipient(Microsoft.Office.Interop.Outlook.Recipient olRecip)
        {
		    // To, CC and BCC map directly, and any other Outlook recipient type is recorded as
		    // NotSet.
		    OlMailRecipientType recipType = (OlMailRecipientType)olRecip.Type;
		    RecipientType ptRecipType;
            switch (recipType)
            {
                case OlMailRecipientType.olTo:
                    ptRecipType = RecipientType.To;
                    break;
                case OlMailRecipientType.olCC:
                    ptRecipType = RecipientType.Cc;
                    break;
                case OlMailRecipientType.olBCC:
                    ptRecipType = RecipientType.Bcc;
                    break;
                default:
                    ptRecipType = RecipientType.NotSet;
                    break;
            }

            try
            {
                AddressEntry ae = olRecip.AddressEntry;
                
                if (ae != null)
                {
                    if (ae.DisplayType == OlDisplayType.olPrivateDistList)
                    {
                        try
                        {
                            // Expansion failures are logged and replaced by an
                            // ApplicationException that asks the user to expand the group by hand.
                            ExpandPrivateDistributionGroup(ptRecipType, ae);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandling.Log(ex);
                            throw new ApplicationException("Unable to automatically expand the contact group " + olRecip.Name + ".  Please expand the list by clicking the plus sign in the recipient box prior to sending.");
                        }

                        // An expanded group contributes its members instead of itself.
                        return;
                    }
                }
            }
            catch (ApplicationException)
            {
                // Rethrowing keeps the user-facing ApplicationException from being swallowed by
                // the general catch below.
                throw;
            }
            catch (Exception ex)
            {
                // Other failures, such as reading the address entry, are logged once, and the
                // recipient is then added as a single address.
                ErrorHandling.LogOnce(ex, false);
            }

            AddRecipient(ptRecipType, MailItemHelper.GetSmtpAddress(olRecip));
        }

        private void ExpandPrivateDistributionGroup(RecipientType recipType, AddressEntry addressEntry)
        {
	        _privateDistributionGroupRecursionDepth++;
	        if (_privateDistributionGroupRecursionDepth > MAX_PRIVATE_DISTRIBUTION_GROUP_RECURSION_DEPTH)
		        return;

            try
            {
                string aeID = addressEntry.ID;
                if (_privateDistributionGroupsExpanded.Contains(aeID))
                    return;
                _privateDistributionGroupsExpanded.Add(aeID);

                foreach (AddressEntry member in addressEntry.Members)
                {
                    if (member.DisplayType == OlDisplayType.olPrivateDistList)
                        ExpandPrivateDistributionGroup(recipType, member);
                    else
                    {
                        AddRecipient(recipType, MailItemHelper.GetSmtpAddress(member));
                    }
                }
            }
            finally
            {
                // The decrement runs once for each call that reached the try block.
                _privateDistributionGroupRecursionDepth--;
            }
        }

        private void AddRecipient(RecipientType recipType, string emailAddress)
        {
            Recipient ptRecip = new Recipient();
            ptRecip.RecipientType = recipType;
            ptRecip.EmailAddress = emailAddress;

            // Any invalid address, even one inside a contact group, throws and stops the whole
            // extraction.
            if (!EmailAddressHelper.IsValidEmailAddress(ptRecip.EmailAddress))
                throw new UserException(UserExceptionEnum.InvalidEmailAddress, "Invalid email address: " + ptRecip.EmailAddress);

            //if already in the list, don't add it again.
            if (_rawRecipients.Any(r => string.Equals(r.EmailAddress, ptRecip.EmailAddress, StringComparison.InvariantCultureIgnoreCase))) return;

            //add recip
            _rawRecipients.Add(ptRecip);
        }

        #region IComposeState Members

        public string OutlookSendingAccount => _outlookSendingAccount;
        
        public IDictionary TemporaryCache => _tempCache;

        public string OriginalPickupID => _originalPickupId;

        public string From => _from;

        public MessageAction MessageAction => _messageAction;

        public string Body => _body;

        public bool RichTextMode => _richTextMode;

        public string Subject => _subject;

        /// <summary>
        /// Returns the live list, so callers that modify it change this state.
        /// </summary>
        public List<Recipient> RawRecipients => _rawRecipients;

        /// <summary>
        /// Each read deep-clones the raw list and stamps the item's receipt setting on every copy,
        /// leaving the raw recipients unchanged.
        /// </summary>
        public List<Recipient> ResolvedRecipients
        {
            get
            {
                //NOTE: This does not actually resolve the recipients.  Do not call this property thinking that you'll get a resolved list.

                List<Recipient> clone = _rawRecipients.DeepClone();
                foreach (Recipient recip in clone)
	                recip.NotifyOnReceipt = _receiptNotification;
                return clone;
            }
        }

        /// <summary>
        /// Null when the item has no attachments.
        /// </summary>
        public List<Attachment> Attachments => _attachments;

        public TimeSpan? Expiration => _expiration;

        public bool? ReceiptNotification => _receiptNotification;
		public string MessagePolicyID => _messagePolicyID;
        /// <summary>
        /// Creates a new client wrapper on every call.
        /// </summary>
        public PritaToClient NewService() => new PritaToClientWrapper();

        #endregion

        /// <summary>
        /// Releases the temp file manager that holds the attachment copies.
        /// </summary>
        public void Dispose()
        {
            if (_tempFiles != null)
                _tempFiles.Dispose();
        }
    }
}
