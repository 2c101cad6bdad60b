/*
 * Saves the current compose state to the server as an encrypted draft, then opens that draft for
 * editing on the web site. The constructor sets the client user agent, signs the user in if needed
 * and resolves the message policy. That policy is cached in the compose state's TemporaryCache,
 * and the MessagePolicy property reads it from there. SaveDraftMessageAndShowInBrowser shows a
 * modal wait form whose DoWork handler runs EncryptAndSaveDraftMessage. That method sorts
 * attachments into embedded or remote by policy size limits, uploads the remote ones, serializes
 * the message and calls SaveDraft. The handler records success in a flag that is returned once the
 * dialog closes.
 */
namespace PritaTo.Client.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.ComponentModel;
    using System.Security.Cryptography;
    using HtmlAgilityPack;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using PritaTo.Client.Common.UI;
    using System.Reflection;
    using System.Diagnostics;
    using System.Net.Security;
    using System.Windows.Forms;
    using Message = PritaTo.Client.Common.DataContracts.Message;
    using PritaTo.Client.Common.Client;
    using PritaTo.Client.Common.DataContracts;
    using PritaTo.Client.Common.Enums;
    using PritaTo.Client.Common.MessageContracts;
    using Microsoft.Web.WebView2.WinForms;
    using Microsoft.Web.WebView2.Core;

    /// <summary>
    /// Each instance works on one compose state, one client wrapper and at most one wait form, so a
    /// helper serves a single save.
    /// </summary>
    public class SaveDraftHelper
    {
        /// <summary>
        /// Attached to every RemoteStorageWriterStream created during upload, but only if it has
        /// subscribers at that moment.
        /// </summary>
        public event UploadErrorHandler UploadError;

        /// <summary>
        /// Created only by SaveDraftMessageAndShowInBrowser; the upload progress handler and the
        /// error paths write to it.
        /// </summary>
        private PleaseWaitForm _composeMessageWaitForm;
        /// <summary>
        /// Holds the DraftComposeState built from the caller's argument; policy caching and
        /// attachment write-back go through this instance, not the argument.
        /// </summary>
        private DraftComposeState _draftComposeState;
        private PritaToClient _pt;
        /// <summary>
        /// Written by the DoWork handler and read after ShowDialog returns.
        /// </summary>
        private bool _saveSucceeded;

        const EncryptionScheme ENCRYPTION_SCHEME = EncryptionScheme.AES;

        public SaveDraftHelper(DraftComposeState draftComposeState)
        {
            _draftComposeState = new DraftComposeState(draftComposeState);

            // ClientUserAgent is a static on the wrapper type, so it must be set before the
            // wrapper below is created. An empty AgentName gets a built default, and both branches
            // then have the OS, process bitness and .NET runtime appended in parentheses.
            if (string.IsNullOrEmpty(draftComposeState.AgentName))
            {
                PritaToClientWrapper.ClientUserAgent = "PritaTo Windows Client ";
                PritaToClientWrapper.ClientUserAgent += " (PritaTo/" + Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                    System.Environment.OSVersion.VersionString.Replace("Microsoft ", "") + " " + (System.Environment.Is64BitProcess ? "x64" : "x86") +
                    "; .NET " + System.Environment.Version.ToString() + ")";
            }
            else
            {
                PritaToClientWrapper.ClientUserAgent = draftComposeState.AgentName;
            }

            PritaToClientWrapper.ClientUserAgent += " (" + System.Environment.OSVersion.VersionString.Replace("Microsoft ", "") + " " + (System.Environment.Is64BitProcess ? "x64" : "x86") +
                "; .NET " + System.Environment.Version.ToString() + ")";

            _pt = new PritaToClientWrapper(true);

            // Sign-in comes before Resolve because resolving the policy is a server call.
            if (!Account.Current.IsSignedIn)
            {
                PromptUserToSignIn();
            }

            // Resolving here fills the policy cache, so the MessagePolicy getter works in later
            // calls.
            Resolve();
        }

        /// <summary>
        /// Uses a new SaveDraftMainForm as both arguments to LoginManager. On success it replaces
        /// _pt with a fresh wrapper so later calls use the new session. Returns whether sign-in
        /// succeeded.
        /// </summary>
        private bool PromptUserToSignIn()
        {
            SaveDraftMainForm callingForm = new SaveDraftMainForm();
            var login = new LoginManager(callingForm, callingForm);
            if (login.DoSignIn(Account.LastUsedUsername))
            {
                _pt = new PritaToClientWrapper(true);
                return true;
            }
            else
            {
                return false;
            }
        }

        public Message LoadDraftMessage(DraftComposeState draftComposeState)
        {
            var message = new Message();

            // A null state yields an empty subject and body, with no attachments, recipients or
            // HTML body format.
            if (draftComposeState == null)
            {
                message.Subject = "";
                message.Body = "";
            }
            else
            {
                if (!String.IsNullOrEmpty(draftComposeState.Subject))
                {
                    message.Subject = draftComposeState.Subject;
                }
                else
                {
                    message.Subject = "";
                }

                if (!String.IsNullOrEmpty(draftComposeState.Body))
                {
                    var html = HtmlAgility.ConvertToHtml(draftComposeState.Body);

                    message.Body = html;
                }
                else
                {
                    message.Body = "";
                }

                message.BodyFormat = ContentFormat.Html;

                // Attachments are deep-cloned, so later changes to the message leave the state
                // alone; recipients are assigned by reference.
                if (draftComposeState.Attachments != null && draftComposeState.Attachments.Count > 0)
                {
                    message.Attachments = Cloner.DeepClone(draftComposeState.Attachments);
                }

                if (draftComposeState.ResolvedRecipients != null && draftComposeState.ResolvedRecipients.Count > 0)
                {
                    message.Recipients = draftComposeState.ResolvedRecipients;
                }
            }

            try
            {
                var user = Account.Current;

                // If no address is found, the user is prompted and Account.Current is read again.
                // If there is still none, the ArgumentException below is caught locally, so the
                // method still returns a message, just without From.
                if (user == null || string.IsNullOrEmpty(user.EmailAddress))
                {
                    Trace.WriteLine("LoadDraftMessage: no signed-in address available, prompting for sign-in.");
                    PromptUserToSignIn();
                    user = Account.Current;
                }

                if (user != null && !string.IsNullOrEmpty(user.EmailAddress))
                {
                    message.From = new User();
                    message.From.EmailAddress = user.EmailAddress;
                }
                else
                {
                    throw new ArgumentException("User must be logged in to compose a message.");
                }
            }
            catch (Exception ex)
            {
                // The null check covers calls made outside the wait-form flow, where no dialog
                // exists to cancel.
                if (_composeMessageWaitForm != null)
                {
                    _composeMessageWaitForm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                }
                ErrorHandling.Handle(ex, false);
            }

            // Every call generates a new AES key, so two loads of the same state get different
            // keys.
            message.EncryptionScheme = EncryptionScheme.AES;
            message.EncryptionKey = SecureMessageSerializer.GenerateEncryptionKey(EncryptionScheme.AES);
            message.MessageType = MessageType.Normal;

            var rand = new Random();
            // Random.Next gives a non-negative int, so the ID is a decimal string of up to ten
            // digits.
            message.ID = rand.Next().ToString();

            return message;
        }

        /// <summary>
        /// Calls ResolveMessagePolicy inside a using block on _pt. On NotAuthorizedFault it clears
        /// any signed-in session, prompts for sign-in and retries once. A fault on the retry is not
        /// caught.
        /// </summary>
        public ResolveMessagePolicyResponse Resolve()
        {
            try
            {
                using (_pt)
                {
                    return ResolveMessagePolicy();
                }
            }
            catch (System.ServiceModel.FaultException<PritaTo.Client.Common.Faults.NotAuthorizedFault>)
            {
                if (Account.Current.IsSignedIn)
                {
                    Account.ClearSession();
                }

                PromptUserToSignIn();

                return ResolveMessagePolicy();
            }
        }

        public ResolveMessagePolicyResponse ResolveMessagePolicy()
        {
            var request = new ResolveMessagePolicyRequest();
            request.Message = new Message();
            // The request carries only the policy ID and the original pickup ID from the compose
            // state.
            request.Message.MessagePolicyID = _draftComposeState.MessagePolicyID;
            request.Message.OriginalPickupID = _draftComposeState.OriginalPickupID;

            ResolveMessagePolicyResponse response = _pt.Messages.ResolveMessagePolicy(request);

            // Cached under the key that the MessagePolicy getter reads.
            _draftComposeState.TemporaryCache["ResolvedMessagePolicy"] = response;

            return response;
        }

        public MessagePolicy MessagePolicy
        {
            get
            {
                var response = (ResolveMessagePolicyResponse)_draftComposeState.TemporaryCache["ResolvedMessagePolicy"];

                // A null cache entry means no resolve has stored a response yet.
                if (response == null)
                {
                    throw new InvalidOperationException("Must call Resolve() first.");
                }

                return response.MessagePolicy;
            }
        }



        /// <summary>
        /// Runs as the wait form's background work. Any exception cancels the dialog and goes to
        /// ErrorHandling without being rethrown, so _saveSucceeded keeps the false set before the
        /// dialog opened.
        /// </summary>
        void _composeMessageWaitForm_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!Account.Current.IsSignedIn)
                {
                    PromptUserToSignIn();
                }

                string draftId = EncryptAndSaveDraftMessage();
                if (PritaToSettings.CurrentUser.AdvancedLogging)
                {
                    Trace.Write("Draft Id is set...");
                }
                WebSiteIntegration.ShowComposeDraftMessage(draftId);
                // Success means only that a non-empty draft ID came back.
                _saveSucceeded = (!string.IsNullOrEmpty(draftId));
            }
            catch (Exception ex)
            {
                _composeMessageWaitForm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                ErrorHandling.Handle(ex, false);
            }



        }

        /// <summary>
        /// Adds bytes already finished on earlier attachments to the current stream's progress. For
        /// example, 3,000,000 uploaded plus 500,000 in progress shows 3,500,000 against the total,
        /// formatted by DisplayFileSize.
        /// </summary>
        private String ProgressString(Int64 uploadedSoFar, Int64 progress, Int64 totalUploadEncryptedSize)
        {
            Int64 totalUploaded = uploadedSoFar + progress;

            String ret = "Uploading....  " + StringFormatters.DisplayFileSize(totalUploaded) + " of " + StringFormatters.DisplayFileSize(totalUploadEncryptedSize);

            return ret;
        }

        private string EncryptAndSaveDraftMessage()
        {
            // Returns null instead of throwing when signed out, and the caller then treats the
            // save as unsuccessful.
            if (!Account.Current.IsSignedIn)
            {
                Trace.Write("Attempt to save Draft was aborted, Error: Not logged in.");
                return null;
            }

            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Encrypt and Save Draft Message...");
            }
            var clientResolver = new ClientStorageResolver(_pt);
            var remoteResolver = new RemoteStorageResolver(_pt);

            // Works on a clone, so TransferMethod and StorageObjectID changes stay off the state
            // until UpdateAttachments writes them back.
            List<Attachment> attachments = Cloner.DeepClone(_draftComposeState.Attachments);
            if (attachments != null)
            {
                // Sorting ascending lets small files fill the embedded budget first. With a 10 MB
                // threshold and Auto files of 2, 3 and 6 MB, the running totals are 2, 5 and 11,
                // so the files become Embedded, Embedded and Remote. Files with an explicit method
                // keep it but still add to the total.
                attachments = attachments.OrderBy(a => a.Size).ToList();

                var runningTotal = 0L;
                var threshold = MessagePolicy.LargeAttachmentThreshold.DefaultValue;
                foreach (var attachment in attachments)
                {
                    runningTotal += attachment.Size;

                    if (attachment.TransferMethod == AttachmentTransferMethod.Auto)
                    {
                        if (runningTotal >= threshold)
                        {
                            attachment.TransferMethod = AttachmentTransferMethod.Remote;
                        }
                        else
                        {
                            attachment.TransferMethod = AttachmentTransferMethod.Embedded;
                        }
                    }
                }

                // After the loop, runningTotal covers every attachment. A total equal to the
                // maximum passes; only a larger one raises the validation fault.
                if (MessagePolicy.MaxAttachmentSize != null)
                {
                    if (runningTotal > MessagePolicy.MaxAttachmentSize.DefaultValue)
                    {
                        throw Faults.ValidationFault.New("Attachments",
                                                         "Total attachment size must be less than " + StringFormatters.DisplayFileSize(MessagePolicy.MaxAttachmentSize.DefaultValue) + ".  You currently have " + StringFormatters.DisplayFileSize(runningTotal) + " attached.",
                                                         ValidationReason.InvalidValue);
                    }
                }

            }
            // This key is used only to estimate encrypted sizes of attachments whose scheme is
            // None; they are counted as AES with this key's length. The total includes every
            // Remote attachment, including ones the upload loop skips because they are already
            // stored remotely.
            var key = SecureMessageSerializer.GenerateEncryptionKey(EncryptionScheme.AES);
            var totalUploadEncryptedSize = attachments == null ? 0L : attachments.Where(a => a.TransferMethod == AttachmentTransferMethod.Remote).Sum(a => SecureMessageSerializer.GetEncryptedSize(a.Size, a.EncryptionScheme != EncryptionScheme.None ? a.EncryptionScheme : EncryptionScheme.AES, (a.EncryptionScheme != EncryptionScheme.None ? a.EncryptionKey : key).Length));
            Int64 uploadedSoFar = 0;
            foreach (var attachment in attachments ?? new List<Attachment>())
            {
                // Only Remote attachments not yet stored remotely are encrypted and copied into a
                // RemoteStorageWriterStream. The returned ObjectID is then recorded on the
                // attachment so the saved draft points at the stored object.
                if (attachment.TransferMethod == AttachmentTransferMethod.Remote && !clientResolver.IsRemoteObject(attachment.StorageObjectID))
                {
                    using (var attachmentStream = SecureMessageSerializer.UpdateAndMakeEncryptedAttachmentStream(attachment, clientResolver))
                    {
                        var totalSize = SecureMessageSerializer.GetEncryptedSize(attachment.Size, attachment.EncryptionScheme, attachment.EncryptionKey.Length);

                        using (var target = new RemoteStorageWriterStream(_pt))
                        {
                            // The lambda captures uploadedSoFar itself, not a copy, so progress
                            // text includes attachments finished earlier in this loop.
                            target.Progress += (progress) =>
                            {
                                _composeMessageWaitForm.Message = ProgressString(uploadedSoFar, progress, totalUploadEncryptedSize);
                            };
                            if (this.UploadError != null)
                            {
                                target.UploadError += this.UploadError;
                            }

                            var copiedSize = StreamHelper.CopyStream(target, attachmentStream, null);
                            uploadedSoFar += copiedSize;
                            attachment.StorageObjectID = target.ObjectID;
                        }
                    };
                }
            }

            // The write-back must come before LoadDraftMessage, which deep-clones the state's
            // attachments, so the message gets the new storage IDs and transfer methods.
            _draftComposeState.UpdateAttachments(attachments);
            Message message = LoadDraftMessage(_draftComposeState);

            var serializer = new SecureMessageSerializer(message, new ClientContext() { ServerUrl = _pt.ServerUrl }, clientResolver);
            var bodyMemoryStream = new MemoryStream();
            // Draft mode is set before either encode call. The package sent to the server is the
            // header bytes followed by the body bytes, while PackageBody holds the body bytes
            // alone.
            serializer.SerializeAsDraft = true;
            serializer.EncodeBody(bodyMemoryStream);

            byte[] bodyBuffer = bodyMemoryStream.ToArray();

            var packageHeaderMemoryStream = new MemoryStream();
            serializer.EncodeHeader(packageHeaderMemoryStream);
            byte[] packageheaderBuffer = packageHeaderMemoryStream.ToArray();

            byte[] packageBuffer = StreamHelper.Combine(packageheaderBuffer, bodyBuffer);

            message.PackageBody = bodyMemoryStream.ToArray();
            message.PackageFormat = PackageFormat.SENDIT;
            // The plain body is dropped, and attachments are reduced to size, storage ID, transfer
            // method and CID, so attachment content and body go only inside the encoded package.
            message.Body = null;
            message.Attachments = null;
            if (attachments != null)
            {
                message.Attachments = (from a in attachments
                                       select new Attachment()
                                       {
                                           Size = a.Size,
                                           StorageObjectID = a.StorageObjectID,
                                           TransferMethod = a.TransferMethod,
                                           CID = a.CID
                                       }
                                      ).ToList();
            }

            // The server's draft ID is what DoWork passes to the web site to open the draft.
            var response = _pt.Messages.SaveDraft(new SaveDraftRequest() { Message = message, Package = packageBuffer });
            return response.ID;
        }

        /// <summary>
        /// Resets the success flag, then sets up a cancellable wait form that runs the save in its
        /// DoWork handler. ShowDialog blocks until the work finishes or the dialog is cancelled,
        /// and the flag is returned.
        /// </summary>
        public bool SaveDraftMessageAndShowInBrowser()
        {
            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Composing Message...");
            }

            _saveSucceeded = false;
            _composeMessageWaitForm = new PleaseWaitForm();
            _composeMessageWaitForm.SupportsCancellation = true;
            _composeMessageWaitForm.DoWork += _composeMessageWaitForm_DoWork;
            _composeMessageWaitForm.Message = "Composing Message...";
            _composeMessageWaitForm.ShowImmediately = true;
            _composeMessageWaitForm.CenterOnScreen();
            _composeMessageWaitForm.StartPosition = FormStartPosition.CenterScreen;

            _composeMessageWaitForm.ShowDialog();

            return _saveSucceeded;
        }
    }
}
