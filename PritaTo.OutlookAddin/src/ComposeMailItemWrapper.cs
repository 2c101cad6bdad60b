/*
 * Wraps an Outlook compose item and takes over its send. ItemSend checks recipients, subject,
 * attachments, sign-in and the message policy. For a protected message it cancels Outlook's own
 * send and posts BeginSending to a hidden form's message loop. BeginSending builds a
 * SendController, and that controller's SendComplete, SendCanceled and SaveSentNotification events
 * drive the rest: the draft is discarded, a replied-to or forwarded original gets a new icon
 * index, and a sent copy built from an embedded .msg template is moved into a sent folder.
 * Per-item settings live in ComposeMessageSettings and are read and written back on every change,
 * while IsSending guards against a second send.
 */
#define TRACE

using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.OutlookAddin.Models;
using PritaTo.OutlookAddin.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Exception = System.Exception;
using Recipient = Microsoft.Office.Interop.Outlook.Recipient;

namespace PritaTo.OutlookAddin
{
	internal partial class ComposeMailItemWrapper : IDisposable
	{
		/// <summary>
		/// Invisible form whose handle is created in the constructor so that BeginInvoke can post
		/// work to this thread's message loop; WinForms throws on BeginInvoke for a control that
		/// has no handle.
		/// </summary>
		private class HiddenForm : Form
		{
			public HiddenForm()
			{
				Visible = false;
				CreateHandle();
			}
		}

		/// <summary>
		/// Removed once from the start of the notification subject in UpdateSentItem, so "Sent:
		/// Hello" is stored as "Hello"; the match is case-sensitive.
		/// </summary>
		private const string SENT_PREFIX = "Sent: ";

		/// <summary>
		/// Cached key from the item's MAPI property, filled lazily by WrapperKey and never written
		/// back through this field.
		/// </summary>
		private string _wrapperKey;

		/// <summary>
		/// The wrapped compose item; every setting, check and send step reads through it.
		/// </summary>
		private Microsoft.Office.Interop.Outlook._MailItem _mailItem;

		/// <summary>
		/// Controller for the protected send in progress; an earlier one is disposed and cleared
		/// before a new send is queued, and when a send is cancelled.
		/// </summary>
		private SendController _sendController;

		/// <summary>
		/// Compose state snapshot created in BeginSending and passed to SendMessageHelper; its
		/// sending account is also given to the SendController.
		/// </summary>
		private OutlookRawComposeState _outlookRawComposeState;

		/// <summary>
		/// Set at the start of ItemSend. Cleared when validation stops the send, when BeginSending
		/// throws, or when the controller reports cancellation, each time followed by a redraw of
		/// the PT_SendProtected ribbon control.
		/// </summary>
		public bool IsSending
		{
			get;
			private set;
		}

		/// <summary>
		/// Raised after a completed send, and only when the draft had a parent folder and was
		/// discarded from it.
		/// </summary>
		public event ComposeMailItemWrapperSendCompleteEventHandler SendComplete;

		/// <summary>
		/// Raised by the ProtectMessage and MessagePolicy setters when the stored value really
		/// changes; it is invoked directly, so a handler must be attached before either setter
		/// changes a value.
		/// </summary>
		public event ComposeMailItemWrapperSettingsChanged SettingsChanged;

		public Microsoft.Office.Interop.Outlook._MailItem MailItem
		{
			get
			{
				return _mailItem;
			}
		}

		/// <summary>
		/// Each access reads the item's settings afresh. The setter writes back and raises
		/// SettingsChanged only when the flag flips, so setting true on an already protected item
		/// does nothing.
		/// </summary>
		public bool ProtectMessage
		{
			get
			{
				return ComposeMessageSettings.GetForItem(MailItem).ProtectMessage;
			}
			set
			{
				ComposeMessageSettings forItem = ComposeMessageSettings.GetForItem(MailItem);
				bool protectMessage = forItem.ProtectMessage;
				forItem.ProtectMessage = value;
				if (protectMessage != forItem.ProtectMessage)
				{
					ComposeMessageSettings.SetForItem(MailItem, forItem);
					SettingsChanged(this);
				}
			}
		}

		public MessagePolicyModel MessagePolicy
		{
			get
			{
				return ComposeMessageSettings.GetForItem(MailItem).MessagePolicy;
			}
			// Unlike ProtectMessage, this setter always writes the settings back, even when the
			// same policy is assigned again.
			set
			{
				ComposeMessageSettings forItem = ComposeMessageSettings.GetForItem(MailItem);
				MessagePolicyModel messagePolicy = forItem.MessagePolicy;
				forItem.MessagePolicy = value;
				ComposeMessageSettings.SetForItem(MailItem, forItem);
				// SettingsChanged fires only when another policy is chosen.
				if (messagePolicy.ID != forItem.MessagePolicy.ID)
				{
					SettingsChanged(this);
				}
			}
		}

		/// <summary>
		/// Lazily reads the key from the item's MAPI property and caches it. Read failures are
		/// swallowed and leave null, and a null or empty result is read again on the next access;
		/// this getter never creates a key.
		/// </summary>
		public string WrapperKey
		{
			get
			{
				if (string.IsNullOrEmpty(_wrapperKey))
				{
					try
					{
						_wrapperKey = (_mailItem.GetNativeMapiPropertyAccessor().GetProperty(MapiProps.MailItem.WrapperKey) as string);
					}
					catch
					{
					}
				}
				return _wrapperKey;
			}
		}

		/// <summary>
		/// Returns the key already stored on the item. When the read fails or gives null or empty,
		/// it creates a new GUID string and stores it on the item; a failure of that write is not
		/// caught and reaches the caller.
		/// </summary>
		public static string GetOrAssignWrapperKey(Microsoft.Office.Interop.Outlook._MailItem mailItem)
		{
			string wrapperKey = null;
			try
			{
				wrapperKey = (mailItem.GetNativeMapiPropertyAccessor().GetProperty(MapiProps.MailItem.WrapperKey) as string);
			}
			catch (Exception)
			{
			}
			if (string.IsNullOrEmpty(wrapperKey))
			{
				wrapperKey = Guid.NewGuid().ToString();
				mailItem.GetNativeMapiPropertyAccessor().SetProperty(MapiProps.MailItem.WrapperKey, wrapperKey);
			}
			return wrapperKey;
		}

		/// <summary>
		/// Handles Outlook's send for this item, and Cancel decides whether Outlook goes on. An
		/// unprotected message passes through to Outlook once its custom properties are removed. A
		/// protected one always ends with Cancel true, because BeginSending does the real send
		/// later. A call made while a send is in progress is cancelled at once.
		/// </summary>
		public void ItemSend(ref bool Cancel)
		{
			if (this.IsSending)
			{
				System.Diagnostics.Trace.Write("Send: already sending this message; ignoring.");
				Cancel = true;
				return;
			}
			// Records whether BeginSending was queued; only then does the finally block leave
			// IsSending set, since the queued send is then responsible for clearing it.
			bool sendHandedOff = false;
			this.IsSending = true;
			// Redraws the protected-send ribbon control so it shows IsSending before any dialog
			// below appears.
			ApplicationWrapper.Current.InvalidateRibbonControls("PT_SendProtected");
			try
			{
				// Both recipient checks call ResolveAll: the first needs at least one resolved
				// name, and the second rejects the send if any name is still unresolved.
				if (!this.HasResolvedRecipient())
				{
					ErrorHandling.LogIfAdvanced("Send cancelled: no resolved recipients on the message.", true);
					MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, "Please enter at least one name or email address.", Branding.Current.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					Cancel = true;
				}
				else
				{
					List<string> unresolvedRecipientNames = this.GetUnresolvedRecipientNames();
					if (unresolvedRecipientNames.Count > 0)
					{
						ErrorHandling.LogIfAdvanced("Send cancelled: unresolved recipient names: " + string.Join("; ", unresolvedRecipientNames), true);
						string message = "Microsoft Outlook does not recognize the following names:" + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, unresolvedRecipientNames) + Environment.NewLine + Environment.NewLine + "Please check the recipient names and try again.";
						MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, message, Branding.Current.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						Cancel = true;
					}
					else if (string.IsNullOrWhiteSpace(this.MailItem.Subject) && MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, "Send this message without a subject?", Branding.Current.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
					{
						Cancel = true;
					}
					else
					{
						// An unprotected message may not carry reference attachments; if none are
						// found, Outlook sends the message itself.
						if (!ComposeMessageSettings.GetForItem(this.MailItem).ProtectMessage)
						{
							ICollection<ReferenceAttachmentModel> referenceAttachments = ReferenceAttachment.GetAll(this.MailItem);
							if (referenceAttachments.Count > 0)
							{
								string message = "The following " + Branding.Current.ProductNameShort + " reference attachments are currently attached to this message, but you have not chosen to send this message using " + Branding.Current.ProductNameShort + ".  To continue, either turn on protection for this message or remove the following attachments and resend.\n\n";
								message = message + "    " + string.Join("\n    ", from a in referenceAttachments
								select a.Name);
								MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, message, Branding.Current.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								Cancel = true;
							}
							else
							{
								Cancel = false;
								// The custom properties are removed and the wrapper is disposed
								// before Outlook's own send goes on, so the outgoing message does
								// not carry them.
								ComposeMessageSettings.RemoveCustomProperties(this.MailItem);
								this.Dispose();
							}
						}
						else
						{
							// Protected path: the user must be signed in first, and a failed or
							// declined sign-in cancels the send.
							if (!this.EnsureSignedIn())
							{
								Cancel = true;
							}
							else
							{
								// True when the policy forbids a kind of attachment on the
								// message; the user has already been shown which kind.
								bool cancelSend = this.WarnMessagePolicyUnapprovedAttachment();
								if (!cancelSend)
								{
									string warning = null;
									bool hasDeferredDelivery = false;
									bool hasVotingOptions = false;
									// A deferred-delivery year below 4501 counts as a real
									// deferral, and voting options count when their string is
									// non-empty.
									if (this.MailItem.DeferredDeliveryTime.Year < 4501)
									{
										hasDeferredDelivery = true;
									}
									if (!string.IsNullOrEmpty(this.MailItem.VotingOptions))
									{
										hasVotingOptions = true;
									}
									if (hasVotingOptions & hasDeferredDelivery)
									{
										warning = "Use of voting buttons and delay delivery are not supported for " + Branding.Current.ProductNameShort + " messages.  Would you still like to send this message? To continue, click Yes to send now, or No to cancel.";
									}
									else if (hasVotingOptions)
									{
										warning = "Use of voting buttons is not supported for " + Branding.Current.ProductNameShort + " messages.  Would you still like to send this message? To continue, click Yes to send now, or No to cancel.";
									}
									else if (hasDeferredDelivery)
									{
										warning = "Delay Delivery is not supported for " + Branding.Current.ProductNameShort + " messages.  Would you still like to send this message? To continue, click Yes to send now, or No to cancel.";
									}
									// Only an explicit No cancels; cancelSend doubles as the overall
									// "cancel" result from both the policy check and this prompt.
									if (!string.IsNullOrEmpty(warning) && MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, warning, Branding.Current.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
									{
										cancelSend = true;
									}
								}
								if (cancelSend)
								{
									Cancel = true;
								}
								else
								{
									// The temporary-link check may change Cancel: Abort sets it
									// true, Ignore sets it false, and any other result keeps the
									// value Outlook passed in.
									this.CheckForShareFileTempLink(ref Cancel);
									if (!Cancel)
									{
										// Outlook's own send is cancelled here because
										// BeginSending sends the message later; a controller left
										// from an earlier attempt is disposed first.
										Cancel = true;
										if (this._sendController != null)
										{
											this._sendController.Dispose();
											this._sendController = null;
										}
										// BeginSending is posted rather than called, so it runs
										// from the message loop only after this handler has
										// returned Cancel to Outlook.
										ComposeMailItemWrapper.HiddenForm hiddenForm = new ComposeMailItemWrapper.HiddenForm();
										hiddenForm.BeginInvoke(new EventHandler(this.BeginSending), new object[]
										{
											this,
											EventArgs.Empty
										});
										sendHandedOff = true;
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				// Every early exit and every exception in the checks above clears IsSending here;
				// a queued send keeps it set.
				if (!sendHandedOff)
				{
					this.IsSending = false;
					ApplicationWrapper.Current.InvalidateRibbonControls("PT_SendProtected");
				}
			}
		}

		/// <summary>
		/// Returns false for an empty recipient list without resolving anything; otherwise it
		/// resolves all names and returns true at the first resolved one.
		/// </summary>
		private bool HasResolvedRecipient()
		{
			Recipients recipients = this.MailItem.Recipients;
			if (recipients.Count == 0)
			{
				return false;
			}
			recipients.ResolveAll();
			foreach (Recipient recipient in recipients.AsEnumerable())
			{
				if (recipient.Resolved)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the display names of recipients still unresolved after ResolveAll. An empty
		/// recipient list gives an empty list, a case ItemSend never reaches because
		/// HasResolvedRecipient fails first.
		/// </summary>
		private List<string> GetUnresolvedRecipientNames()
		{
			List<string> list = new List<string>();
			Recipients recipients = this.MailItem.Recipients;
			if (recipients.Count == 0)
			{
				return list;
			}
			recipients.ResolveAll();
			foreach (Recipient recipient in recipients.AsEnumerable())
			{
				if (!recipient.Resolved)
				{
					list.Add(recipient.Name);
				}
			}
			return list;
		}

		/// <summary>
		/// Copies Outlook property changes into the stored settings and ignores all other property
		/// names. Either receipt flag sets ReceiptNotification to their OR, and ExpiryTime updates
		/// Expiration. Each handled change writes the settings back and refreshes the UI.
		/// </summary>
		private void MailItem_PropertyChange(string Name)
		{
			if (Name == "ReadReceiptRequested" || Name == "OriginatorDeliveryReportRequested")
			{
				ComposeMessageSettings settings = ComposeMessageSettings.GetForItem(this._mailItem);
				settings.ReceiptNotification = (this._mailItem.ReadReceiptRequested || this._mailItem.OriginatorDeliveryReportRequested);
				ComposeMessageSettings.SetForItem(this._mailItem, settings);
				ApplicationWrapper.Current.InvalidateUI();
				return;
			}
			if (Name == "ExpiryTime")
			{
				DateTime expiryTime = this._mailItem.ExpiryTime;
				ComposeMessageSettings settings = ComposeMessageSettings.GetForItem(this._mailItem);
				// Outlook uses a far-future year for "no expiry"; below 3000 the expiry is
				// converted to a duration from now and clamped into the policy's range before it is
				// stored, e.g. an expiry 2 days away with a 7-day minimum becomes 7 days.
				if (expiryTime.Year < 3000)
				{
					TimeSpan expiration = expiryTime.Subtract(DateTime.Now);
					if (expiration < this.MessagePolicy.ExpirationMinimum)
					{
						expiration = this.MessagePolicy.ExpirationMinimum;
					}
					if (expiration > this.MessagePolicy.ExpirationMaximum)
					{
						expiration = this.MessagePolicy.ExpirationMaximum;
					}
					settings.Expiration = expiration;
				}
				else if (this.MessagePolicy.ExpirationOptions.Contains(TimeSpan.Zero))
				{
					settings.Expiration = TimeSpan.Zero;
				}
				ComposeMessageSettings.SetForItem(this._mailItem, settings);
				ApplicationWrapper.Current.InvalidateUI();
				return;
			}
		}

		/// <summary>
		/// Repeats the check while the other add-in's temporary-link test still finds such a link,
		/// testing the message again after each Retry.
		/// </summary>
		private void CheckForShareFileTempLink(ref bool Cancel)
		{
			while (new OtherAddinCompatibility(ApplicationWrapper.Current).DoesMessageHaveTempShareFileLink(this.MailItem))
			{
				switch (MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, "This message appears to have one or more files attached using ShareFile that have not been uploaded to the ShareFile service.  If you ignore this warning, the recipients of this message may not be able to download the files you attached.  To correct this issue, try restarting Outlook and creating your message again.", Branding.Current.ProductName, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation))
				{
				case DialogResult.Abort:
					Cancel = true;
					return;
				case DialogResult.Retry:
					continue;
				case DialogResult.Ignore:
					Cancel = false;
					return;
				// Any other dialog result leaves Cancel unchanged.
				default:
					return;
				}
			}
		}

		/// <summary>
		/// Chooses the sending address in this order: the send-on-behalf name resolved to an
		/// address, then the SMTP address of the chosen Outlook account, then the signed-in
		/// account's email address.
		/// </summary>
		public string OutlookSendingAccount
		{
			get
			{
				string sentOnBehalfOfName = this.MailItem.SentOnBehalfOfName;
				if (!string.IsNullOrEmpty(sentOnBehalfOfName))
				{
					return DisplayNameResolver.GetAddressForNameOrAddress(sentOnBehalfOfName);
				}
				Microsoft.Office.Interop.Outlook.Account sendUsingAccount = this.MailItem.SendUsingAccount;
				if (sendUsingAccount != null)
				{
					return sendUsingAccount.GetSmtpAddress();
				}
				return PritaTo.Client.Common.Account.Current.EmailAddress;
			}
		}

		/// <summary>
		/// Returns true at once when already signed in. Otherwise it maps the Outlook sending
		/// address to a stored username and passes it to an interactive DoSignIn, whose result
		/// decides whether ItemSend goes on. Sign-in status changes are forwarded to the
		/// application wrapper.
		/// </summary>
		private bool EnsureSignedIn()
		{
			if (PritaTo.Client.Common.Account.Current.IsSignedIn)
			{
				return true;
			}
			AccountMapper accountMapper = new AccountMapper();
			string usernameForOutlookAccount = accountMapper.GetUsernameForOutlookAccount(this.OutlookSendingAccount);
			LoginManager loginManager = new LoginManager(ApplicationWrapper.Current.ActiveWin32Window, ApplicationWrapper.Current.SynchronizeInvoke, false);
			loginManager.SignInStatusChanged += delegate(object s, EventArgs e)
			{
				ApplicationWrapper.Current.SignInStatusChanged();
			};
			loginManager.OutlookSendingAccount = this.OutlookSendingAccount;
			return loginManager.DoSignIn(usernameForOutlookAccount, false, null);
		}

		/// <summary>
		/// Runs from the message loop after ItemSend has returned. It builds the compose state, a
		/// helper using the account's server URL, and a controller for the current policy and
		/// sending account. It then wires the completion, cancellation and, when allowed, sent-item
		/// events before starting the controller. Any exception clears IsSending and is reported.
		/// </summary>
		private void BeginSending(object sender, EventArgs e)
		{
			try
			{
				// On Outlook major version 11 and earlier, the item is saved before its state is
				// captured.
				if (ApplicationWrapper.Current.MajorVersion <= 11)
				{
					this.MailItem.Save();
				}
				this._outlookRawComposeState = new OutlookRawComposeState(this);
				SendMessageHelper helper = new SendMessageHelper(this._outlookRawComposeState, new ClientContext
				{
					ServerUrl = PritaTo.Client.Common.Account.Current.ServerUrl
				});
				MessagePolicyModel messagePolicy = this.MessagePolicy;
				this._sendController = new SendController(helper, messagePolicy, this._outlookRawComposeState.OutlookSendingAccount);
				if (this.CanSaveSentItem)
				{
					this._sendController.SaveSentNotification += new SaveSentNotificationHandler(this._sendController_SaveSentNotification);
				}
				this._sendController.SendComplete += new EventHandler(this._sendController_SendComplete);
				this._sendController.SendCanceled += new EventHandler(this._sendController_SendCanceled);
				this._sendController.Begin();
			}
			catch (Exception exception)
			{
				this.IsSending = false;
				ApplicationWrapper.Current.InvalidateRibbonControls("PT_SendProtected");
				ErrorHandling.Handle(exception, false);
			}
		}

		/// <summary>
		/// If the settings name an original item, its icon index is set from the recorded action:
		/// Reply and ReplyAll share one value, Forward uses another, and other actions change
		/// nothing. Failures here are logged once and do not stop completion. The draft is then
		/// discarded and the wrapper disposed in every case.
		/// </summary>
		private void _sendController_SendComplete(object sender, EventArgs e)
		{
			ComposeMessageSettings forItem = ComposeMessageSettings.GetForItem(this.MailItem);
			if (!string.IsNullOrEmpty(forItem.OriginalEntryID))
			{
				try
				{
					Microsoft.Office.Interop.Outlook._MailItem mailItem = ApplicationWrapper.Current.Outlook.Session.GetItemFromID(forItem.OriginalEntryID, Type.Missing);
					if (mailItem != null)
					{
						using (new ComObjectScope(mailItem))
						{
							MapiPropertyAccessor mapiPropertyAccessor = new MapiPropertyAccessor(mailItem);
							MessageAction messageAction = forItem.MessageAction;
							switch (messageAction)
							{
							case MessageAction.Reply:
							case MessageAction.ReplyAll:
								mapiPropertyAccessor.SetProperty(MapiProps.MailItem.PR_ICON_INDEX, 261);
								mapiPropertyAccessor.SaveChanges();
								break;
							case MessageAction.Forward:
								mapiPropertyAccessor.SetProperty(MapiProps.MailItem.PR_ICON_INDEX, 262);
								mapiPropertyAccessor.SaveChanges();
								break;
							}
						}
					}
				}
				catch (Exception exception)
				{
					ErrorHandling.LogOnce(exception, false);
				}
			}
			// Discarding needs the MAPI objects of both the message and its folder; without a
			// parent folder, neither the discard nor SendComplete happens.
			MAPIFolder parentFolder = this.MailItem.Parent as MAPIFolder;
			if (parentFolder != null)
			{
				MapiNet.MapiDiscardMessage((stdole.IUnknown)this.MailItem.MAPIOBJECT, (stdole.IUnknown)parentFolder.MAPIOBJECT);
				if (this.SendComplete != null)
				{
					this.SendComplete(this);
				}
			}
			this.Dispose();
		}

		/// <summary>
		/// Disposes the controller and clears IsSending so the user can send again.
		/// </summary>
		private void _sendController_SendCanceled(object sender, EventArgs e)
		{
			if (this._sendController != null)
			{
				this._sendController.Dispose();
				this._sendController = null;
			}
			this.IsSending = false;
			ApplicationWrapper.Current.InvalidateRibbonControls("PT_SendProtected");
		}

		/// <summary>
		/// Saves the sent copy on the main thread with up to three attempts, pausing two seconds
		/// after each failure, the last one included. If no attempt succeeds, the user is told the
		/// message was sent but not saved.
		/// </summary>
		private void _sendController_SaveSentNotification(Notification sentNotification, string sentPickupId)
		{
			bool success = false;
			ApplicationWrapper.Current.InvokeOnMainThread(delegate
			{
				for (int i = 1; i <= 3; i++)
				{
					try
					{
						this.SaveSentNotificationImpl(sentNotification, sentPickupId);
						success = true;
						break;
					}
					catch (Exception exception)
					{
						ErrorHandling.Log("Save failed, attempting retry #" + i.ToString() + ". " + exception.ToString(), true);
						Thread.Sleep(TimeSpan.FromSeconds(2.0));
					}
				}
			});
			if (!success)
			{
				ApplicationWrapper.Current.InvokeOnMainThread(delegate
				{
					string text = "Your message was successfully sent, but an error occurred while saving it in your sent folder.  You can access the sent item using the " + Branding.Current.ProductNameShort + " web site.";
					MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, text, Branding.Current.ProductNameShort, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				});
			}
		}

		/// <summary>
		/// Writes the template to a temporary .msg file registered with the TempFileManager
		/// disposed at the end of this block. It then opens the file as an Outlook item, fills it
		/// from the notification and moves it into the sent folder found for the sender's address.
		/// </summary>
		private void SaveSentNotificationImpl(Notification sentNotification, string sentPickupId)
		{
			using (TempFileManager tempFileManager = new TempFileManager())
			{
				string msgFilePath = ComposeMailItemWrapper.SaveSentItemTemplateToMsgFile();
				tempFileManager.AddFile(msgFilePath);
				Microsoft.Office.Interop.Outlook.NameSpace nameSpace = ApplicationWrapper.Current.Outlook.GetNamespace("MAPI");
				Microsoft.Office.Interop.Outlook._MailItem mailItem = nameSpace.OpenSharedItem(msgFilePath);
				using (new ComObjectScope(mailItem))
				{
					ComposeMailItemWrapper.UpdateSentItem(mailItem, sentNotification, sentPickupId);
					MAPIFolder sentFolder = this.GetSentFolder(sentNotification.From.Address);
					mailItem.Move(sentFolder);
				}
			}
		}

		/// <summary>
		/// Turns the opened template into the sent copy. It sets the message flags and the custom
		/// message class, resets the icon index, stamps submit and delivery time with local now,
		/// and copies subject, body, sender, recipients and pickup ID from the notification. Native
		/// properties are committed before the first Save.
		/// </summary>
		private static void UpdateSentItem(Microsoft.Office.Interop.Outlook._MailItem sentItem, Notification sentNotification, string sentPickupId)
		{
			MapiPropertyAccessor nativeMapiPropertyAccessor = sentItem.GetNativeMapiPropertyAccessor();
			nativeMapiPropertyAccessor.SetProperty(MapiProps.MailItem.PR_MESSAGE_FLAGS, 1);
			sentItem.MessageClass = "IPM.Note.Custom.PritaTo";
			nativeMapiPropertyAccessor.SetProperty(MapiProps.MailItem.PR_ICON_INDEX, -1);
			DateTime now = DateTime.Now;
			nativeMapiPropertyAccessor.SetProperty(MapiProps.MailItem.PR_CLIENT_SUBMIT_TIME, now);
			nativeMapiPropertyAccessor.SetProperty(MapiProps.MailItem.PR_MESSAGE_DELIVERY_TIME, now);
			// A null subject becomes empty, and the conversation topic is built from the subject
			// after the prefix is removed.
			string subject = sentNotification.Subject ?? "";
			if (subject.StartsWith(SENT_PREFIX))
			{
				subject = subject.Substring(SENT_PREFIX.Length);
			}
			sentItem.Subject = subject;
			nativeMapiPropertyAccessor.SetProperty(MapiProps.MailItem.PR_CONVERSATION_TOPIC_W, ReadMailItemEventWrapper.GetConversationTopic(subject));
			// The HTML body is used when present; otherwise the plain-text body is used, even when
			// it is null.
			if (!string.IsNullOrEmpty(sentNotification.BodyHtml))
			{
				sentItem.BodyFormat = OlBodyFormat.olFormatHTML;
				sentItem.HTMLBody = sentNotification.BodyHtml;
			}
			else
			{
				sentItem.BodyFormat = OlBodyFormat.olFormatPlain;
				sentItem.Body = sentNotification.BodyPlainText;
			}
			MailItemHelper.SetSender(sentItem, sentNotification.From);
			Recipients recipients = sentItem.Recipients;
			// For each recipient type, the display list is used in place of the raw address list
			// when it is not null.
			MailItemHelper.SetRecips(recipients, sentNotification.DisplayTo ?? sentNotification.To, OlMailRecipientType.olTo);
			MailItemHelper.SetRecips(recipients, sentNotification.DisplayCc ?? sentNotification.Cc, OlMailRecipientType.olCC);
			MailItemHelper.SetRecips(recipients, sentNotification.DisplayBcc ?? sentNotification.Bcc, OlMailRecipientType.olBCC);
			MailItemHelper.SetPickupID(sentItem, sentPickupId);
			nativeMapiPropertyAccessor.SaveChanges();
			sentItem.PropertyAccessor.SetProperty(MapiProps.MailItem.DASL_SmartNoAttach, true);
			sentItem.Save();
			stdole.IUnknown mapiObject = (stdole.IUnknown)sentItem.MAPIOBJECT;
			// Attachments are added through the native MAPI object and names ending in .prot are
			// skipped. A nonzero return throws, and the retry loop in
			// _sendController_SaveSentNotification catches it. The second Save runs whenever an
			// attachment list exists, even if every entry was skipped.
			if (sentNotification.Attachments != null)
			{
				foreach (NotificationAttachment current in sentNotification.Attachments)
				{
					if (!current.FileName.EndsWith(".prot"))
					{
						int result = MapiNet.MapiAddAttachment(mapiObject, current.FileName, (!string.IsNullOrEmpty(current.ContentID)) ? current.ContentID : null, (!string.IsNullOrEmpty(current.MimeType)) ? current.MimeType : null, current.Content, current.Content.Length);
						if (result != 0)
						{
							throw new InvalidOperationException("MapiAddAttachment failed with code " + result.ToString());
						}
					}
				}
				sentItem.Save();
			}
		}

		/// <summary>
		/// Writes the embedded template bytes to a temporary path named yyyyMMddHHmmss.msg from
		/// local time; FileMode.Create replaces any file already at that path.
		/// </summary>
		private static string SaveSentItemTemplateToMsgFile()
		{
			DateTime now = DateTime.Now;
			string tempFilePath = TempFileManager.GetTempFilePath(now.ToString("yyyyMMddHHmmss") + ".msg");
			using (FileStream fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite))
			{
				fileStream.Write(Resources.ProtectedSentItem, 0, Resources.ProtectedSentItem.Length);
			}
			return tempFilePath;
		}

		/// <summary>
		/// Tries in order: the item's own save-sent folder; the sending account's delivery-store
		/// Sent folder; that account's session default; on version 12 and later, the first account
		/// whose SMTP address matches the sender, ignoring case; and finally the session default.
		/// Only the first two lookups swallow errors, and it throws when every step gives null.
		/// </summary>
		private MAPIFolder GetSentFolder(string senderAddress)
		{
			MAPIFolder sentFolder;
			try
			{
				sentFolder = this.MailItem.SaveSentMessageFolder;
			}
			catch
			{
				sentFolder = null;
			}
			if (sentFolder == null)
			{
				Microsoft.Office.Interop.Outlook.Account sendUsingAccount = this.MailItem.SendUsingAccount;
				if (sendUsingAccount != null)
				{
					Store deliveryStore = sendUsingAccount.DeliveryStore;
					if (deliveryStore != null)
					{
						try
						{
							sentFolder = deliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
						}
						catch
						{
							sentFolder = null;
						}
					}
					if (sentFolder == null)
					{
						sentFolder = sendUsingAccount.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
					}
				}
			}
			if (sentFolder == null && ApplicationWrapper.Current.MajorVersion >= 12)
			{
				foreach (Microsoft.Office.Interop.Outlook.Account account in ApplicationWrapper.Current.Outlook.Session.Accounts.AsEnumerable())
				{
					if (string.Equals(account.GetSmtpAddress(), senderAddress, StringComparison.InvariantCultureIgnoreCase))
					{
						sentFolder = account.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
						if (sentFolder != null)
						{
							break;
						}
					}
				}
			}
			if (sentFolder == null)
			{
				sentFolder = ApplicationWrapper.Current.Outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
			}
			if (sentFolder == null)
			{
				throw new InvalidOperationException("Could not find sent folder.");
			}
			return sentFolder;
		}

		/// <summary>
		/// Inspects attachments only when the policy forbids file or inline attachments. An
		/// attachment with an empty content ID counts as a file, any other as inline. A file
		/// violation is reported before an inline one, with one dialog and a true result, which
		/// ItemSend treats as cancel.
		/// </summary>
		public bool WarnMessagePolicyUnapprovedAttachment()
		{
			if (!this.MessagePolicy.AllowFileAttachment || !this.MessagePolicy.AllowInlineAttachment)
			{
				bool hasFileAttachment = false;
				bool hasInlineAttachment = false;
				// Outlook's Attachments collection is indexed from 1.
				for (int i = 1; i <= this.MailItem.Attachments.Count; i++)
				{
					Microsoft.Office.Interop.Outlook.Attachment attachment = this.MailItem.Attachments[i];
					if (attachment != null)
					{
						if (string.IsNullOrEmpty(attachment.PropertyAccessor.GetProperty(MapiProps.Attachment.PR_ATTACH_CONTENT_ID)))
						{
							hasFileAttachment = true;
						}
						else
						{
							hasInlineAttachment = true;
						}
					}
				}
				if (!this.MessagePolicy.AllowFileAttachment & hasFileAttachment)
				{
					MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, "The message policy selected does not permit you to send an email with an attachment.", Branding.Current.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return true;
				}
				if (!this.MessagePolicy.AllowInlineAttachment & hasInlineAttachment)
				{
					MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, "The message policy selected does not permit you to send an email with an embedded image.", Branding.Current.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Attaches each picked file normally until the running total would reach the
		/// large-attachment threshold; that file becomes a reference attachment instead, and
		/// protection is turned on. Example with a 10 MB threshold and 4 MB already attached,
		/// picking 3 MB then 5 MB: 4+3=7 attaches normally, and 7+5=12 reaches the threshold, so
		/// that file is referenced.
		/// </summary>
		public void ShowAttachFileDialog()
		{
			try
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = "All files|*.*||";
				openFileDialog.Title = "Insert File";
				openFileDialog.Multiselect = true;
				if (openFileDialog.ShowDialog(ApplicationWrapper.Current.ActiveWin32Window) != DialogResult.OK)
				{
					return;
				}
				// Existing sizes are summed only on version 12 and later; a failure there is
				// logged and the partial total is kept.
				long totalAttachmentSize = 0L;
				if (ApplicationWrapper.Current.MajorVersion >= 12)
				{
					try
					{
						foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in this.MailItem.Attachments.AsList())
						{
							totalAttachmentSize += attachment.Size;
						}
					}
					catch (Exception exception)
					{
						ErrorHandling.Log(exception, false);
					}
				}
				string[] fileNames = openFileDialog.FileNames;
				for (int i = 0; i < fileNames.Length; i++)
				{
					string fileName = fileNames[i];
					FileInfo fileInfo = new FileInfo(fileName);
					// The comparison is inclusive, so a total exactly at the threshold is
					// referenced. Referenced files do not add to the total, so a later smaller
					// file can still attach normally.
					if (totalAttachmentSize + fileInfo.Length >= PritaToSettings.CurrentUser.LargeAttachmentSoftThreshold)
					{
						ReferenceAttachment.CreateFromFile(fileName, this.MailItem);
						if (!this.ProtectMessage)
						{
							this.ProtectMessage = true;
						}
					}
					else
					{
						this.MailItem.Attachments.Add(fileName, Type.Missing, Type.Missing, Type.Missing);
						totalAttachmentSize += fileInfo.Length;
					}
				}
			}
			catch (Exception exception)
			{
				ErrorHandling.Handle(exception, false);
			}
		}

		/// <summary>
		/// SaveInSentFolder always allows saving and SendToInbox never does. Any other mode allows
		/// it unless the sending account is an Exchange ActiveSync account. When this is false,
		/// BeginSending does not subscribe to the sent-notification event.
		/// </summary>
		public bool CanSaveSentItem
		{
			get
			{
				PritaToSettings.SentItemMode sentItemHandling = PritaToSettings.CurrentUser.SentItemHandling;
				if (sentItemHandling == PritaToSettings.SentItemMode.SaveInSentFolder)
				{
					return true;
				}
				if (sentItemHandling != PritaToSettings.SentItemMode.SendToInbox)
				{
					Microsoft.Office.Interop.Outlook.Account sendUsingAccount = this.MailItem.SendUsingAccount;
					return sendUsingAccount == null || sendUsingAccount.AccountType != OlAccountType.olEas;
				}
				return false;
			}
		}
	}
}
