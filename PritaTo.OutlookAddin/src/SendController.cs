/*
 * Runs one encrypted send of an Outlook message. Begin, on the main thread, signs the user in if
 * needed and shows a cancellable please-wait form, whose DoWork handler resolves the message and
 * calls DoSend on a background task. A ValidationFault switches to the interactive SendForm, whose
 * SendMessage event reruns DoSend with the helper resolved by that dialog. A NotAuthorizedFault
 * prompts for sign-in and retries; other failures mostly end in InvokeCancelled and success ends
 * in InvokeSendComplete, and two flags let only the first of these raise its event. The
 * cancellation token source, _canCancelFast and _task are shared between UI handlers and
 * background tasks, and most UI work is routed through InvokeOnMainThread.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;

using wyDay.Controls;

using PritaTo.Client.Common;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.UI;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.Client.Common.DataContracts;
using PritaTo.OutlookAddin.Models;
using PritaTo.OutlookAddin.UI;

namespace PritaTo.OutlookAddin
{
    internal class SendController : IDisposable
    {
        #region -- Private Variables --

        /// <summary>
        /// The unresolved helper passed to the constructor; the wait-form path resolves and sends
        /// it directly, and ShowSendDialog hands it to SendForm.
        /// </summary>
        private SendMessageHelper _rawSendMessageHelper;
        private MessagePolicyModel _cachedMessagePolicy;
        /// <summary>
        /// Outlook account the message is sent from; PromptForSignIn maps it to the username
        /// offered at sign-in.
        /// </summary>
        private string _outlookSendingAccount;

        private PleaseWaitForm _waitForm;
        private SendForm _sendForm;

        /// <summary>
        /// Wraps the active Outlook window's handle so the wait and send forms can be shown as its
        /// dialogs; ModalDialog records which form is current.
        /// </summary>
        private ModalParentWindow _foregroundWindow;

        /// <summary>
        /// Cached "... remaining" text, recomputed at most every 10 seconds by UploadProgress and
        /// reused between recomputations.
        /// </summary>
        private string _lastTimeRemainingString;
        /// <summary>
        /// Kept equal to progress &lt; total by UploadProgress.
        /// </summary>
        private bool _uploadingAttachment;

        /// <summary>
        /// MinValue lets the first progress callback pass the 0.25-second throttle.
        /// </summary>
        private DateTime _lastProgressMessageUpdate = DateTime.MinValue;
        /// <summary>
        /// MinValue means no progress callback has arrived yet for the current upload; DoSend
        /// resets it before each upload.
        /// </summary>
        private DateTime _uploadStartTime = DateTime.MinValue;
        private DateTime _lastTimeRemainingUpdate = DateTime.MinValue;

        /// <summary>
        /// Cancelled by DoCancel or Dispose; checked between the steps of DoSend and on each upload
        /// progress callback, where it raises OperationCanceledException.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private PritaToClientWrapper _pt;

        /// <summary>
        /// Background task currently resolving or sending; DoCancel chains a continuation on it
        /// when a cancel must wait.
        /// </summary>
        private Task _task;

        /// <summary>
        /// True while the current step can be abandoned at once; DoSend clears it just before the
        /// upload starts, so a cancel request during the upload has to wait for the task.
        /// </summary>
        private bool _canCancelFast;

        /// <summary>
        /// Together these ensure that SendCanceled or SendComplete is raised at most once, and
        /// never both.
        /// </summary>
        private bool _sendCancelledInvoked;
        private bool _sendCompleteInvoked;

        #endregion  -- Private Variables --



        #region -- Public Events --

        /// <summary>
        /// Raised through SaveSentNotificationWrapper, but only if it already had a subscriber when
        /// DoSend started the upload.
        /// </summary>
        public event SaveSentNotificationHandler SaveSentNotification;
        public event EventHandler SendComplete;
        public event EventHandler SendCanceled;

        #endregion  -- Public Events --

        #region -- Constructors --

        /// <summary>
        /// The helper and the policy must be non-null; the sending account is stored without a
        /// check.
        /// </summary>
        public SendController(SendMessageHelper sendMessageHelper, MessagePolicyModel cachedMessagePolicy, string outlookSendingAccount)
        {
            if (sendMessageHelper == null)
            {
                throw new ArgumentNullException("sendMessageHelper");
            }
            this._rawSendMessageHelper = sendMessageHelper;

            if (cachedMessagePolicy == null)
            {
                throw new ArgumentNullException("cachedMessagePolicy");
            }
            this._cachedMessagePolicy = cachedMessagePolicy;

            this._outlookSendingAccount = outlookSendingAccount;
        }

        #endregion  -- Constructors --

        #region -- Public Methods --

        /// <summary>
        /// Does all setup on the main thread, because it creates forms and attaches to the active
        /// window; the send itself runs in _waitForm_DoWork.
        /// </summary>
        public void Begin()
        {
            ApplicationWrapper.Current.InvokeOnMainThread(delegate()
            {
            // A fresh client wrapper for this send; PromptForSignIn replaces it after each new
            // sign-in.
            this._pt = new PritaToClientWrapper(true);

            this._cancellationTokenSource = new CancellationTokenSource();

            this._foregroundWindow = new ModalParentWindow();

            // We're already on the mainthread
            this._foregroundWindow.AssignHandle(ApplicationWrapper.Current.ActiveWin32Window.Handle);

            AccountMapper accountMapper = new AccountMapper();
            accountMapper.GetUsernameForOutlookAccount(_outlookSendingAccount);

            // Without a session the user is prompted first; declining cancels the send before any
            // form is shown.
            if (!Account.Current.IsSignedIn)
            {
                if (!PromptForSignIn())
                {
                    InvokeCancelled();
                    return;
                }
            }

            this._waitForm = new PleaseWaitForm();
            this._waitForm.SupportsCancellation = true;
            this._waitForm.Cancel += _waitForm_Cancel;
            this._waitForm.DoWork += _waitForm_DoWork;

            this._waitForm.Show(this._foregroundWindow);
            this._waitForm.ForceActivateParentOnClose = true;

            // Registers the wait form as the window's current modal dialog.
            this._foregroundWindow.ModalDialog = this._waitForm;
            }); // end ApplicationWrapper.Current.InvokeOnMainThread
        }
        /// <summary>
        /// On the main thread, cancels any pending work first so background steps stop at their
        /// next token check, then closes the forms, detaches from the Outlook window and disposes
        /// the client wrapper. The running task is only dropped, not awaited.
        /// </summary>
        public void Dispose()
        {
            ApplicationWrapper.Current.InvokeOnMainThread(delegate() {

            if (this._cancellationTokenSource != null && !this._cancellationTokenSource.IsCancellationRequested)
            {
                this._cancellationTokenSource.Cancel();
            }

            if (this._task != null)
            {
                this._task = null;
            }

            if (this._sendForm != null && !this._sendForm.IsDisposed)
            {
                this._sendForm.Close();
                this._sendForm.Dispose();
                this._sendForm = null;
            }

            if (this._waitForm != null && !this._waitForm.IsDisposed)
            {
                this._waitForm.Close();
                this._waitForm.Dispose();
                this._waitForm = null;
            }

            if (this._foregroundWindow != null)
            {
                // ReleaseHandle detaches this NativeWindow from the Outlook window without
                // destroying that window.
                this._foregroundWindow.ReleaseHandle();
                this._foregroundWindow = null;
            }

            if (this._pt != null)
            {
                this._pt.Dispose();
                this._pt = null;
            }

            this._rawSendMessageHelper = null;
            }); // end ApplicationWrapper.Current.InvokeOnMainThread
        }

        #endregion -- Public Methods --



        #region -- Private Methods --

        #region -- Private Methods - SendController - Events --

        /// <summary>
        /// Runs the resolve-and-send loop on a separate task and keeps DoWork from returning until
        /// it ends. The loop repeats only after a NotAuthorizedFault followed by a successful
        /// sign-in; every other outcome, including success, breaks out.
        /// </summary>
        private void _waitForm_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

            this._task = Task.Factory.StartNew(delegate()
            {
            while (true)
            {
                try
                {
                    this._canCancelFast = true;
                    this.ShowProgress(true, "Preparing to encrypt...", 0, 0);

                    // Resolve runs before DoSend, so a fault from either step lands in the same
                    // handlers below.
                    this._rawSendMessageHelper.Resolve();

                    this.DoSend(this._rawSendMessageHelper);
                    // if we don't throw, then we're done.
                    break;

                }
                catch (FaultException<ValidationFault> ex)
                {
                    // A validation fault does not cancel the send. It switches to the interactive
                    // send dialog, showing the fault, so the user can fix the message there.
                    ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                    {
                    // ShowSendDialog creates _sendForm and starts its own resolve task, so
                    // ShowValidationFault has to follow it.
                    this.ShowSendDialog();
                    this._sendForm.ShowValidationFault(ex);
                    });
                    break;
                }
                catch (FaultException<PritaTo.Client.Common.Faults.NotAuthorizedFault>)
                {
                    // we'll loop around and try again
                    if (this.PromptForSignIn())
                    {
                        // Retries the whole resolve and send with the new session; this happens
                        // only after a successful sign-in.
                        continue;
                    }

                    ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                    {
                    MessageBox.Show(this._foregroundWindow, "This message was not sent, because your " + Branding.Current.ProductNameShort + " session is no longer valid. The message is still open -- sign in and send it again.", Branding.Current.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    });
                    this.InvokeCancelled();
                    break;
                }
                catch (FaultException<LicenseFault> ex)
                {
                    ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                    {
                    InvalidLicenseHandler.HandleLicenseFault(this._foregroundWindow, ex.Detail);
                    });
                    this.InvokeCancelled();
                    break;
                }
                catch (OperationCanceledException)
                {
                    this.InvokeCancelled();
                    break;
                }
                catch (Exception ex)
                {
                    // Errors raised after a cancel request are not reported; only errors while the
                    // send is still wanted reach ErrorHandling.
                    if (this._cancellationTokenSource == null || !this._cancellationTokenSource.IsCancellationRequested)
                    {
                        ErrorHandling.Handle(ex);
                    }
                    this.InvokeCancelled();
                    break;

                }
                finally
                {
                    this._canCancelFast = true;
                }
            }
            }); // end this._task = Task.Factory.StartNew

            // Blocks the DoWork handler until the loop above has finished.
            this._task.Wait();
        }
        /// <summary>
        /// Sends the helper already resolved by the send dialog on a new task started with the
        /// cancellation token, so an already cancelled token keeps the task from running. Unlike
        /// the wait-form path, a validation fault leaves the dialog open to show it, and
        /// cancellation just ends the loop, leaving the cancel event to DoCancel.
        /// </summary>
        private void _sendForm_SendMessage(object sender, EventArgs e)
        {
            this._task = Task.Factory.StartNew(delegate()
            {
            while (true)
            {
                try
                {
                    // we already resolved
                    this.DoSend(this._sendForm.ResolvedSendMessageHelper);
                    // if we don't throw, then we're done.
                    break;
                }
                catch (FaultException<ValidationFault> ex)
                {
                    this._sendForm.ShowValidationFault(ex);
                    break;
                }
                catch (FaultException<PritaTo.Client.Common.Faults.NotAuthorizedFault>)
                {
                    // we'll loop around and try again
                    if (this.PromptForSignIn())
                    {
                        continue;
                    }

                    this.InvokeCancelled();
                    break;
                }
                catch (FaultException<LicenseFault> ex)
                {
                    ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                    {
                    InvalidLicenseHandler.HandleLicenseFault(this._foregroundWindow, ex.Detail);
                    });
                    this.InvokeCancelled();
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    if (this._cancellationTokenSource == null || !this._cancellationTokenSource.IsCancellationRequested)
                    {
                        // Clears the progress display and taskbar state before the error is shown.
                        this.ShowProgress(false, "", 0, 0);
                        ErrorHandling.Handle(ex);
                    }
                    // This path does not call InvokeCancelled, so the send dialog is not closed
                    // here.
                    break;
                }
                finally
                {
                    this._canCancelFast = true;
                }
            }
            }, // end this._task = Task.Factory.StartNew

            this._cancellationTokenSource.Token);
        }
        /// <summary>
        /// Sets e.Cancel when DoCancel reports that the running upload must be waited for; the
        /// cancel event then comes from the continuation DoCancel attached to the task.
        /// </summary>
        private void _waitForm_Cancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool needToWait;
            this.DoCancel(out needToWait);

            if (needToWait)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Same handling as the wait form's cancel, for the send dialog.
        /// </summary>
        private void _sendForm_Cancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool needToWait;
            this.DoCancel(out needToWait);

            if (needToWait)
            {
                e.Cancel = true;
            }
        }

        #endregion ///-- Private Methods - SendController - Events --



        #region -- Private Methods - SendController - Custom --

        /// <summary>
        /// Clears any existing session, then runs the login dialog on the main thread with the
        /// username mapped from the sending account, and returns the success value that sign-in
        /// set. It is called both from Begin on the main thread and from background tasks after a
        /// NotAuthorizedFault.
        /// </summary>
        private bool PromptForSignIn()
        {
            // clear the session now that we know it is bad and we are going to log back in.
            if (Account.Current.IsSignedIn)
            {
                Account.ClearSession();
            }

            bool success = false;

            ApplicationWrapper.Current.InvokeOnMainThread(delegate()
            {
            AccountMapper accountMapper = new AccountMapper();
            string username = accountMapper.GetUsernameForOutlookAccount(_outlookSendingAccount);

            LoginManager loginManager = new LoginManager(this._foregroundWindow, ApplicationWrapper.Current.SynchronizeInvoke, /* showInvalidCredentialMessage */ false);
            // Forwards each sign-in status change to ApplicationWrapper.
            loginManager.SignInStatusChanged += loginManager_SignInStatusChanged;
            loginManager.OutlookSendingAccount = _outlookSendingAccount;
            success = loginManager.DoSignIn(username, false, null);
            }); // end ApplicationWrapper.Current.InvokeOnMainThread

            // After the sign-in changes, the cached client wrapper is replaced by one with the new
            // session, which the storage resolver of the retried send uses.
            this._pt = new PritaToClientWrapper(true);

            return success;
        }
        private void loginManager_SignInStatusChanged(object sender, EventArgs e)
        {
            ApplicationWrapper.Current.SignInStatusChanged();
        }

        /// <summary>
        /// Creates the message on the server, then sends it with UploadProgress as the progress
        /// callback, checking the token before and after CreateMessage. InvokeSendComplete runs
        /// only if SendMessage returns without throwing; faults propagate to the caller's loop, and
        /// the finally block clears _task and restores fast cancellation.
        /// </summary>
        private void DoSend(SendMessageHelper resolvedSendMessageHelper)
        {
            try
            {
                if (this._cancellationTokenSource.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Upload cancelled by user.");
                }

                // Until the upload begins, a cancel can complete immediately.
                this._canCancelFast = true;
                this.ShowProgress(true, "Authorizing...", 0, 0);

                CreateMessageResponse response = resolvedSendMessageHelper.CreateMessage();

                if (this._cancellationTokenSource.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Upload cancelled by user.");
                }

                //Use this as the save callback - this will show "Saving to sent message..." after the upload is complete
                SaveSentNotificationHandler saveSentNotification;
                // The wrapper is passed only when a subscriber exists at this point; otherwise the
                // helper receives null.
                if (this.SaveSentNotification != null)
                {
                    saveSentNotification = new SaveSentNotificationHandler(this.SaveSentNotificationWrapper);
                }
                else
                {
                    saveSentNotification = null;
                }

                // From here on a cancel request cannot end the send at once: DoCancel tells the
                // caller to wait and raises the cancel event after the task ends.
                this._canCancelFast = false;
                this.ShowProgress(true, "Sending...", 0, 0);

                // Resets the per-upload state used by UploadProgress; setting
                // _lastTimeRemainingUpdate to now delays the first time-remaining estimate by 10
                // seconds.
                this._uploadingAttachment = false;
                this._uploadStartTime = DateTime.MinValue;
                this._lastTimeRemainingUpdate = DateTime.UtcNow;
                this._lastTimeRemainingString = null;

                // UploadProgress raises OperationCanceledException on its first call after the
                // token is cancelled.
                resolvedSendMessageHelper.SendMessage(response, saveSentNotification, new ClientStorageResolver(this._pt), this.UploadProgress);

                this.InvokeSendComplete();
            }
            finally
            {
                // With _task cleared, a later DoCancel finds no task to wait on and raises the
                // cancel event directly.
                this._task = null;
                this._canCancelFast = true;
            }
        }

        /// <summary>
        /// Shows the saving step on the forms before forwarding to the subscriber.
        /// </summary>
        private void SaveSentNotificationWrapper(Notification sentNotification, string pickupId)
        {
            this.ShowProgress(true, "Saving message in sent folder...", 0, 0);
            this.SaveSentNotification(sentNotification, pickupId);
        }

        /// <summary>
        /// On the first request, cancels the token and decides whether the caller must wait: if the
        /// current step can stop at once, the cancel event is raised right away, while during an
        /// upload with a running task it is raised on the main thread once that task finishes.
        /// Later requests only report whether waiting is still needed.
        /// </summary>
        private void DoCancel(out bool needToWait)
        {
            if (this._cancellationTokenSource != null && !this._cancellationTokenSource.IsCancellationRequested)
            {
                this._cancellationTokenSource.Cancel();

                if (this._canCancelFast)
                {
                    needToWait = false;
                }
                else
                {
                    needToWait = true;
                }

                if (this._task != null & needToWait)
                {
                    this._task.ContinueWith(delegate(Task previousTask)
                    {
                    this._task = null;
                    ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                    {
                        this.InvokeCancelled();
                    });
                    }); //end this._task.ContinueWith
                }
                else
                {
                    // Reached when no wait is needed or no task remains to wait on; the flags in
                    // InvokeCancelled keep a later cancel from the worker loop from raising the
                    // event twice.
                    this.InvokeCancelled();
                }
            }
            else if (this._canCancelFast)
            {
                // A repeated request after the token is already cancelled only reports whether the
                // running step still has to finish.
                needToWait = false;
            }
            else
            {
                needToWait = true;
            }
        }

        /// <summary>
        /// Must run on the main thread, since it creates and shows SendForm; the validation-fault
        /// handler calls it from there. The dialog is shown first, then the helper is resolved
        /// again on a new task, which enables the dialog's controls on success and cancels the send
        /// on failure; it retries only after a NotAuthorizedFault and a successful sign-in.
        /// </summary>
        private void ShowSendDialog()
        {
            // The dialog gets the unresolved helper and exposes ResolvedSendMessageHelper, which
            // _sendForm_SendMessage sends.
            this._sendForm = new SendForm(this._rawSendMessageHelper);
            this._sendForm.Cancel += _sendForm_Cancel;
            this._sendForm.SendMessage += _sendForm_SendMessage;
            this._sendForm.ShowResolvedPolicy();
            this._sendForm.Show(this._foregroundWindow);
            this._sendForm.ForceActivateParentOnClose = true;

            // Makes the send dialog the window's current modal dialog in place of the wait form.
            this._foregroundWindow.ModalDialog = this._sendForm;

            this.ShowProgress(true, "Preparing message...", 0, 0);

            // after we bring up the dialog, then we see if we need to prep the message because during send we'll
            // decide to show the previously sent message dialog while the dialog is up being EXCELLENT USER EXPERIENCE YO!!!
            this._task = Task.Factory.StartNew(delegate()
            {
            while (true)
            {
                try
                {
                    this._canCancelFast = true;

                    this._rawSendMessageHelper.Resolve();

                    // while we are waiting, update the progress background to gray and enable controls
                    ApplicationWrapper.Current.InvokeOnMainThread(delegate ()
                    {
                        // The controls are enabled only after Resolve returns without throwing.
                        this._sendForm.EnableControls(true);
                    });


                }
                catch (FaultException<NotAuthorizedFault>)
                {
                    // we'll loop around and try again
                    if (this.PromptForSignIn())
                    {
                        continue;
                    }

                    // With sign-in declined, the send is cancelled, which also closes the dialog.
                    ErrorHandling.LogIfAdvanced("Show Send Dialog - Invoke Cancelled - No Fault", true);
                    this.InvokeCancelled();
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogIfAdvanced("Show Send Dialog - Invoke Cancelled - No Fault", true);
                    ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                    {
                    if (this._cancellationTokenSource == null || !this._cancellationTokenSource.IsCancellationRequested)
                    {
                        ErrorHandling.Handle(ex);
                    }
                    this.InvokeCancelled();
                    });
                }


                // Every path leaves the loop here except a retry after a successful sign-in.
                break;
            }
            }); // end this._task = Task.Factory.StartNew
        }

        /// <summary>
        /// Updates, on the main thread, whichever of the two forms still exists; for the send
        /// dialog each newline becomes " - ", so "Sending... A of B\nT remaining" shows as
        /// "Sending... A of B - T remaining", while the wait form gets the message unchanged.
        /// </summary>
        private void ShowProgress(bool working, string message, long progress = 0, long total = 0)
        {
            ApplicationWrapper.Current.InvokeOnMainThread(delegate()
            {
            if (this._sendForm != null && !this._sendForm.IsDisposed)
            {
                string subCaption = message.Replace("\n", " - ");
                this._sendForm.ShowProgress(working, subCaption, progress, total);

                this.UpdateTaskbarProgress(this._sendForm, working, progress, total);
            }

            if (this._waitForm != null && !this._waitForm.IsDisposed)
            {
                this._waitForm.Message = message;
                this.UpdateTaskbarProgress(this._waitForm, working, progress, total);
            }
            });
        }

        /// <summary>
        /// A total above zero gives a determinate bar, e.g. progress 25 of total 100 shows a
        /// quarter; a total of zero gives an indeterminate bar, and working false clears it.
        /// </summary>
        private void UpdateTaskbarProgress(Form form, bool working, long progress, long total)
        {
            if (working)
            {
                if (total > 0)
                {
                    Windows7Taskbar.SetProgressState(form.Handle, ThumbnailProgressState.Normal);
                    Windows7Taskbar.SetProgressValue(form.Handle, (ulong)progress, (ulong)total);
                }
                else
                {
                    Windows7Taskbar.SetProgressState(form.Handle, ThumbnailProgressState.Indeterminate);
                }
            }
            else
            {
                Windows7Taskbar.SetProgressState(form.Handle, ThumbnailProgressState.NoProgress);
            }
        }

        /// <summary>
        /// Called during SendMessage with the bytes sent and the total bytes. Checks cancellation
        /// on the calling thread, then on the main thread updates the attachment flag, throttles
        /// updates to one every 0.25 seconds and builds the caption with a time-remaining estimate.
        /// </summary>
        private void UploadProgress(long progress, long total)
        {
            if (this._cancellationTokenSource.IsCancellationRequested)
            {
                throw new OperationCanceledException("Upload cancelled by user.");
            }


            ApplicationWrapper.Current.InvokeOnMainThread(delegate()
            {
            // Keep track of whether we uploading an attachment or not. This has to do with the fact that the SaveSentNotification()
            // takes a while and we wanted to consider that as part of an attachment upload in terms of ETA. It looks like the total
            // number of bytes changes from attachment upload to an empty attachment (that is added as part of the SaveSentNotification)
            // so this is a pretty reliable technique (plus it actually matters what kind of content is in the attachments too).
            //
            // NOTE: previously we were checking for this._totalAttachmentSize changing, but that isn't reliable for the SaveSentNotification
            //       because the attachment will always have something in it thus the message size may change as well.
            if (((progress < total) && !this._uploadingAttachment) || ((!(progress < total)) && this._uploadingAttachment))
            {
                // The condition holds exactly when the flag differs from progress < total, so
                // afterwards the flag always equals it.
                this._uploadingAttachment = (progress < total);
            }

            // throttle a bit
            if (DateTime.UtcNow < this._lastProgressMessageUpdate.AddSeconds(0.25))
            {
                // Callbacks within 0.25 seconds of the last shown one are dropped here, after
                // cancellation and the attachment flag have already been handled.
                return;
            }


            this._lastProgressMessageUpdate = DateTime.UtcNow;

            string progressCaption = string.Format("Sending... {0} of {1}", StringFormatters.DisplayFileSize(progress), StringFormatters.DisplayFileSize(total));

            // first entry into this will be null, due to the handling of uploadStartTime
            // instead of finding something null, we just set the uploadstarttime to "rightnow" at the start of the
            // attachment upload. Essentially we are making the uploadstart time = start of upload of FIRST file
            TimeSpan timeElapsed;
            if (this._uploadStartTime == DateTime.MinValue)
            {
                // The first callback only starts the clock; timeElapsed set to MinValue skips the
                // estimate on this call.
                this._uploadStartTime = DateTime.UtcNow;
                timeElapsed = TimeSpan.MinValue;
            }
            else
            {
                timeElapsed = DateTime.UtcNow - this._uploadStartTime;
            }


            // if over 10 sec elapsed since the last update of the "TimeRemainingString"
            // and the timeElapsed isn't null
            if ((this._lastTimeRemainingUpdate < DateTime.UtcNow.AddSeconds(-10)) && (timeElapsed != TimeSpan.MinValue))
            {
                // update timeRemaining
                try
                {
                    // Average rate since the first callback: e.g. 5,000,000 bytes after 20 seconds
                    // gives 250,000 bytes per second, and with a total of 10,000,000 the remaining
                    // 5,000,000 bytes give 20 seconds.
                    double bytesPerSec = progress / timeElapsed.TotalSeconds;
                    long timeRemainingSec = (long)((total - progress) / bytesPerSec);
                    this._lastTimeRemainingString = StringFormatters.DisplayTimeSpan(new TimeSpan(timeRemainingSec * TimeSpan.TicksPerSecond), true) + " remaining";
                    // Only a successful estimate restarts the 10-second interval.
                    this._lastTimeRemainingUpdate = DateTime.UtcNow;
                }
                catch
                {
                    // whatever we do, don't throw errors here
                }
            }


            // When progress reaches total, the caption reverts to plain "Sending..." without sizes
            // or an estimate.
            if (progress == total)
            {
                progressCaption = "Sending...";
            }
            else if (this._lastTimeRemainingString != null && this._lastTimeRemainingString != "")
            {
                // The estimate goes on a second line, which ShowProgress joins with " - " for the
                // send dialog.
                progressCaption = progressCaption + "\n" + this._lastTimeRemainingString;
            }

            this.ShowProgress(true, progressCaption, progress, total);
            });
        }

        /// <summary>
        /// The flag is set on the calling thread before switching to the main thread, so a second
        /// call from any path returns at once; after InvokeSendComplete this does nothing.
        /// </summary>
        private void InvokeCancelled()
        {
            if (!this._sendCancelledInvoked && !this._sendCompleteInvoked)
            {
                this._sendCancelledInvoked = true;

                ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                {
                // always close if we can
                if (this._sendForm != null)
                {
                    // The dialog is closed with a Cancel result before SendCanceled is raised.
                    this._sendForm.DialogResult = DialogResult.Cancel;
                    this._sendForm.Close();
                }

                if (this.SendCanceled != null)
                {
                    this.SendCanceled(this, new EventArgs());
                }
                });
            }
        }

        /// <summary>
        /// Counterpart of InvokeCancelled: closes the send dialog with an OK result and raises
        /// SendComplete, at most once and never after a cancel.
        /// </summary>
        private void InvokeSendComplete()
        {
            if (!this._sendCancelledInvoked && !this._sendCompleteInvoked)
            {
                this._sendCompleteInvoked = true;

                ApplicationWrapper.Current.InvokeOnMainThread(delegate()
                {
                // always close if we can
                if (this._sendForm != null)
                {
                    this._sendForm.DialogResult = DialogResult.OK;
                    this._sendForm.Close();
                }

                if (this.SendComplete != null)
                {
                    this.SendComplete(this, new EventArgs());
                }
                });
            }
        }

        #endregion ///-- Private Methods - SendController - Custom --


        #endregion ///-- Private Methods --

    }


} // end namespace PritaTo.OutlookAddin
