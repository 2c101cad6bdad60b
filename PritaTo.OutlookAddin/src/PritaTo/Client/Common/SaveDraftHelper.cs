/*
 * Encrypts a compose state's draft, uploads its larger attachments to remote storage, saves the
 * draft to the PritaTo server and then opens it in the browser. The constructor copies the compose
 * state, sets the shared user agent, signs the user in if needed and calls Resolve. Resolve caches
 * the message policy response in the copy's TemporaryCache, and MessagePolicy reads it from there,
 * so Resolve must succeed before any save. SaveDraftMessageAndShowInBrowser shows a wait form
 * whose DoWork handler runs EncryptAndSaveDraftMessage, which builds the message through
 * LoadDraftMessage. The handler records the outcome in _saveSucceeded, which is returned once the
 * dialog closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.UI;

namespace PritaTo.Client.Common
    {
    public class SaveDraftHelper
        {
        /// <summary>
        /// Null until SaveDraftMessageAndShowInBrowser creates it; the upload progress handler and
        /// the DoWork error path both dereference it.
        /// </summary>
        PleaseWaitForm _composeMessageWaitForm;
        /// <summary>
        /// A copy of the caller's state. Policy cache writes and attachment updates go to this
        /// copy.
        /// </summary>
        DraftComposeState _draftComposeState;
        PritaToClient _pt;
        /// <summary>
        /// Set by the DoWork handler and read after ShowDialog returns.
        /// </summary>
        bool _saveSucceeded;

        /// <summary>
        /// Used both for the key on each loaded draft message and for the fallback key that sizes
        /// attachments without their own scheme.
        /// </summary>
        private const EncryptionScheme ENCRYPTION_SCHEME = EncryptionScheme.AES;

        public event UploadErrorHandler UploadError;

        public SaveDraftHelper(DraftComposeState draftComposeState)
            {
            // Copy first, because every later step reads and writes _draftComposeState rather than
            // the argument.
            _draftComposeState = new DraftComposeState(draftComposeState);
            // ClientUserAgent is static on the wrapper type, so this affects every client made
            // afterwards. It is set before _pt is created on the next lines.
            if (string.IsNullOrEmpty(draftComposeState.AgentName))
                {
                PritaToClientWrapper.ClientUserAgent = "PritaTo Windows Client ";
                PritaToClientWrapper.ClientUserAgent += " (PritaTo/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + System.Environment.OSVersion.VersionString.Replace("Microsoft ", "") + " " + (Environment.Is64BitProcess ? "x64" : "x86") + "; .NET " + Environment.Version.ToString() + ")";
                }
            else
                {
                PritaToClientWrapper.ClientUserAgent = draftComposeState.AgentName;
                }
            // Appended in both branches, after either the default string or the supplied
            // AgentName.
            PritaToClientWrapper.ClientUserAgent += " (" + System.Environment.OSVersion.VersionString.Replace("Microsoft ", "") + " " + (Environment.Is64BitProcess ? "x64" : "x86") + "; .NET " + Environment.Version.ToString() + ")";
            _pt = new PritaToClientWrapper(true);
            // The prompt's result is not checked; Resolve runs either way.
            if (!Account.Current.IsSignedIn)
                PromptUserToSignIn();

            Resolve();
            }

        /// <summary>
        /// Shows a login through a SaveDraftMainForm. On success it replaces _pt so later calls use
        /// the new session. Returns whether sign-in succeeded.
        /// </summary>
        bool PromptUserToSignIn()
            {
            var mainForm = new SaveDraftMainForm();
            var lm = new LoginManager(mainForm, mainForm, false);

            if (lm.DoSignIn(Account.LastUsedUsername))
                {
                _pt = new PritaToClientWrapper(true);
                return true;
                }

            return false;
            }

        /// <summary>
        /// Loads the draftMessage from the CoposeState
        /// </summary>
        /// <param name="draftComposeState"></param>
        /// <returns></returns>
        public Message LoadDraftMessage(DraftComposeState draftComposeState)
            {
            // A null state yields a message with empty subject and body. Otherwise the body is
            // converted to HTML.
            var draftMessage = new Message();

            if (draftComposeState == null)
                {
                draftMessage.Subject = "";
                draftMessage.Body = "";
                }
            else
                {
                if (!string.IsNullOrEmpty(draftComposeState.Subject))
                    draftMessage.Subject = draftComposeState.Subject;
                else
                    draftMessage.Subject = "";

                if (!string.IsNullOrEmpty(draftComposeState.Body))
                    {
                    var body = HtmlAgility.ConvertToHtml(draftComposeState.Body);
                    draftMessage.Body = body;
                    }
                else
                    draftMessage.Body = "";

                draftMessage.BodyFormat = ContentFormat.Html;

                if (draftComposeState.Attachments != null && draftComposeState.Attachments.Count > 0)
                    draftMessage.Attachments = Cloner.DeepClone(draftComposeState.Attachments);

                if (draftComposeState.ResolvedRecipients != null && draftComposeState.ResolvedRecipients.Count > 0)
                    draftMessage.Recipients = draftComposeState.ResolvedRecipients;
                }
            // If no address is available even after prompting, the ArgumentException is caught
            // below. The message is then still returned, without a From.
            try
                {
                var account = Account.Current;
                if (account == null || string.IsNullOrEmpty(account.EmailAddress))
                    {
                    Trace.WriteLine("LoadDraftMessage: no signed-in address available, prompting for sign-in.");
                    PromptUserToSignIn();
                    account = Account.Current;
                    }

                if (account != null && !string.IsNullOrEmpty(account.EmailAddress))
                    {
                    draftMessage.From = new User();
                    draftMessage.From.EmailAddress = account.EmailAddress;
                    }
                else
                    throw new ArgumentException("User must be logged in to compose a message.");
                }
            catch (Exception ex)
                {
                if (_composeMessageWaitForm != null)
                    _composeMessageWaitForm.DialogResult = DialogResult.Cancel;
                ErrorHandling.Handle(ex, false);
                }


            draftMessage.EncryptionScheme = ENCRYPTION_SCHEME;
            // A fresh AES key is generated on every call, so each load gets its own key.
            draftMessage.EncryptionKey = SecureMessageSerializer.GenerateEncryptionKey(ENCRYPTION_SCHEME);
            draftMessage.MessageType = MessageType.Normal;

            var r = new Random();
            // Random.Next gives a non-negative int, so the ID is a string of digits.
            draftMessage.ID = r.Next().ToString();


            return draftMessage;
            }

        public MessageContracts.ResolveMessagePolicyResponse Resolve()
            {
            try
                {
                // Disposes _pt when the block exits.
                using (_pt)
                    {
                    return ResolveMessagePolicy();
                    }
                }
            catch (System.ServiceModel.FaultException<PritaTo.Client.Common.Faults.NotAuthorizedFault>)
                {
                if (Account.Current.IsSignedIn)
                    Account.ClearSession();

                PromptUserToSignIn();
                return ResolveMessagePolicy();
                }
            }

        /// <summary>
        /// Resolves the sender's MessagePolicy against the PritaTo server.
        /// </summary>
        /// <returns></returns>
        public MessageContracts.ResolveMessagePolicyResponse ResolveMessagePolicy()
            {
            // The request's message carries only the policy ID and the original pickup ID from the
            // state.
            var req = new MessageContracts.ResolveMessagePolicyRequest();
            req.Message = new Message();
            req.Message.MessagePolicyID = _draftComposeState.MessagePolicyID;
            req.Message.OriginalPickupID = _draftComposeState.OriginalPickupID;
            var response = _pt.Messages.ResolveMessagePolicy(req);
            // The MessagePolicy property reads the response back from this cache key.
            _draftComposeState.TemporaryCache["ResolvedMessagePolicy"] = response;
            return response;
            }

        /// <summary>
        /// Gets the MessagePolicy to be used when sending this message.
        /// </summary>
        public MessagePolicy MessagePolicy
            {
            get
                {
                var response = (MessageContracts.ResolveMessagePolicyResponse)_draftComposeState.TemporaryCache["ResolvedMessagePolicy"];
                // Thrown when the cached entry is null.
                if (response == null)
                    throw new InvalidOperationException("Must call Resolve() first.");
                return response.MessagePolicy;
                }
            }

        private void _composeMessageWaitForm_DoWork(object sender, DoWorkEventArgs e)
            {
            try
                {
                if (!Account.Current.IsSignedIn)
                    PromptUserToSignIn();

                // Runs as the wait form's work. Any exception cancels the dialog and is reported
                // without rethrowing, which leaves _saveSucceeded false.
                var messageId = EncryptAndSaveDraftMessage();
                if (PritaToSettings.CurrentUser.AdvancedLogging)
                    Trace.Write("Draft Id is set...");

                WebSiteIntegration.ShowComposeDraftMessage(messageId);

                // Success means the server returned a non-empty draft ID.
                _saveSucceeded = !string.IsNullOrEmpty(messageId);
                }
            catch (Exception ex)
                {
                _composeMessageWaitForm.DialogResult = DialogResult.Cancel;
                ErrorHandling.Handle(ex, false);
                }
            }

        /// <summary>
        /// Adds the bytes of the current upload to those of finished ones. For example, 3 MB done
        /// plus 1 MB of progress against a 10 MB total reports 4 MB of 10 MB, as formatted by
        /// DisplayFileSize.
        /// </summary>
        string ProgressString(long uploadedSoFar, long progress, long totalUploadEncryptedSize)
            {
            long amt = uploadedSoFar + progress;
            return "Uploading....  " + StringFormatters.DisplayFileSize(amt) + " of " + StringFormatters.DisplayFileSize(totalUploadEncryptedSize);
            }

        /// <summary>
        /// Encrypts and Saves the draft message.
        /// </summary>
        /// <returns>returns the Message ID of the saved draft, or null if the User is not signed in.</returns>
        private string EncryptAndSaveDraftMessage()
            {
            if (!Account.Current.IsSignedIn)
                {
                Trace.Write("Attempt to save Draft was aborted, Error: Not logged in.");
                return null;
                }

            if (PritaToSettings.CurrentUser.AdvancedLogging)
                Trace.Write("Encrypt and Save Draft Message...");

            var clientStorageResolver = new ClientStorageResolver(_pt);
            var remoteStorageResolver = new RemoteStorageResolver(_pt);

            var attachments = Cloner.DeepClone(_draftComposeState.Attachments);

            if (attachments != null)
                {
                // Sorted smallest first, so small files stay embedded and the cumulative total
                // crosses the threshold only on larger ones.
                attachments = attachments.OrderBy(a => a.Size).ToList();

                var totalSizeSoFar = 0L;
                var largeAttachmentThreshold = MessagePolicy.LargeAttachmentThreshold.DefaultValue;
                foreach (var attachment in attachments)
                    {
                    // The running total counts every attachment, including those whose transfer
                    // method is already set. Only Unknown ones are assigned here. With a 10 MB
                    // threshold and sizes 2, 5 and 6 MB, totals run 2, 7 and 13, giving Embedded,
                    // Embedded, Remote.
                    totalSizeSoFar += attachment.Size;
                    if (attachment.TransferMethod == AttachmentTransferMethod.Unknown)
                        {
                        if (totalSizeSoFar >= largeAttachmentThreshold)
                            attachment.TransferMethod = AttachmentTransferMethod.Remote;
                        else
                            attachment.TransferMethod = AttachmentTransferMethod.Embedded;
                        }
                    }

                // Checked after the loop, so totalSizeSoFar here is the sum of all attachment
                // sizes.
                if (MessagePolicy.MaxAttachmentSize != null && totalSizeSoFar > MessagePolicy.MaxAttachmentSize.DefaultValue)
                    throw ValidationFault.New("Attachments", "Total attachment size must be less than " + StringFormatters.DisplayFileSize(MessagePolicy.MaxAttachmentSize.DefaultValue) + ".  You currently have " + StringFormatters.DisplayFileSize(totalSizeSoFar) + " attached.", ValidationReason.InvalidValue);
                }

            var key = SecureMessageSerializer.GenerateEncryptionKey(ENCRYPTION_SCHEME);

            // Sums the encrypted size of Remote attachments only. Each uses its own scheme and key
            // length, or AES with the new key's length when its scheme is None.
            var totalUploadEncryptedSize = attachments == null ? 0L : attachments.Where(a => a.TransferMethod == AttachmentTransferMethod.Remote).Sum(a => SecureMessageSerializer.GetEncryptedSize(a.Size, (a.EncryptionScheme != EncryptionScheme.None) ? a.EncryptionScheme : EncryptionScheme.AES, (a.EncryptionScheme != EncryptionScheme.None) ? a.EncryptionKey.Length : key.Length));
            var uploadedSoFar = 0L;
            if (attachments != null)
            foreach (var attachment in attachments)
                {
                // Attachments whose storage ID already names a remote object are not uploaded
                // again.
                if (attachment.TransferMethod == AttachmentTransferMethod.Remote && !clientStorageResolver.IsRemoteObject(attachment.StorageObjectID))
                    {
                    using (var stream = SecureMessageSerializer.UpdateAndMakeEncryptedAttachmentStream(attachment, clientStorageResolver))
                        {
                        var encryptedSize = SecureMessageSerializer.GetEncryptedSize(attachment.Size, attachment.EncryptionScheme, attachment.EncryptionKey.Length);
                        using (var writerStream = new RemoteStorageWriterStream(_pt))
                            {
                            // The lambda reads uploadedSoFar when it runs, so progress includes
                            // earlier finished uploads.
                            writerStream.Progress += progress => _composeMessageWaitForm.Message = ProgressString(uploadedSoFar, progress, totalUploadEncryptedSize);
                            if (UploadError != null)
                                writerStream.UploadError += UploadError;
                            var sz = StreamHelper.CopyStream(writerStream, stream);
                            uploadedSoFar += sz;
                            // Replaces the storage ID with the uploaded object's ID so the saved
                            // draft references the remote copy.
                            attachment.StorageObjectID = writerStream.ObjectID;
                            }
                        }
                    }
                }
            // LoadDraftMessage reads attachments from the state, so the updated transfer methods
            // and storage IDs must be stored here first.
            _draftComposeState.UpdateAttachments(attachments);

            var message = LoadDraftMessage(_draftComposeState);
            var serializer = new SecureMessageSerializer(message, new ClientContext { ServerUrl = _pt.ServerUrl }, clientStorageResolver);

            var headerStream = new MemoryStream();
            var bodyStream = new MemoryStream();

            // Set before either encode call. The body is encoded before the header, and both are
            // combined in header, body order.
            serializer.SerializeAsDraft = true;
            serializer.EncodeBody(bodyStream);
            var body = bodyStream.ToArray();

            serializer.EncodeHeader(headerStream);
            var header = headerStream.ToArray();

            var package = StreamHelper.Combine(header, body);

            message.PackageBody = bodyStream.ToArray();
            message.PackageFormat = PackageFormat.SENDIT;

            // The plain body is cleared; the encoded body travels in PackageBody and in the
            // package.
            message.Body = null;

            // need to null out the attachments before serializing, so we don't push the attachment data into the store a second time
            message.Attachments = null;
            // Each replacement keeps only size, storage ID, transfer method and CID.
            if (attachments != null)
                message.Attachments = attachments.Select(a =>
                        new PritaTo.Client.Common.DataContracts.Attachment()
                            {
                            Size = a.Size,
                            StorageObjectID = a.StorageObjectID,
                            TransferMethod = a.TransferMethod,
                            CID = a.CID
                            }).ToList();

            // The returned ID becomes EncryptAndSaveDraftMessage's result.
            return _pt.Messages.SaveDraft(new MessageContracts.SaveDraftRequest { Message = message, Package = package, }).ID;
            }

        /// <summary>
        /// Saves the draft message.
        /// </summary>
        /// <returns>success true/false</returns>
        public bool SaveDraftMessageAndShowInBrowser()
            {
            if (PritaToSettings.CurrentUser.AdvancedLogging)
                Trace.Write("Composing Message...");

            // Reset so an earlier run's success cannot leak into this call's result.
            _saveSucceeded = false;

            _composeMessageWaitForm = new PleaseWaitForm();
            _composeMessageWaitForm.SupportsCancellation = true;
            _composeMessageWaitForm.DoWork += new EventHandler<DoWorkEventArgs>(_composeMessageWaitForm_DoWork);
            _composeMessageWaitForm.Message = "Composing Message...";
            _composeMessageWaitForm.ShowImmediately = true;
            _composeMessageWaitForm.CenterOnScreen();
            _composeMessageWaitForm.StartPosition = FormStartPosition.CenterScreen;

            // Blocks until the form closes; the DoWork handler decides the outcome.
            _composeMessageWaitForm.ShowDialog();

            return _saveSucceeded;
            }
        }
    }
