using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.UI;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Exception = System.Exception;
using Message = PritaTo.Client.Common.DataContracts.Message;
using Recipient = PritaTo.Client.Common.DataContracts.Recipient;
using Account = PritaTo.Client.Common.Account;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace PritaTo.OutlookAddin
{
	partial class ReadMailItemEventWrapper : WrapperBase<ReadMailItemEventWrapper>
	{
		#region Statics

		public static string BindEvents(MailItem mailItem)
		{
			string trackerKey = ReadFormRegion.GetTrackerKey(mailItem);

			var wrapper = Wrappers.FirstOrDefault(w => w._trackerKey == trackerKey);

			if (wrapper == null)
			{
				wrapper = new ReadMailItemEventWrapper(trackerKey, mailItem);
				wrapper.TrackWrapper();
			}

			wrapper._refCount++;

			return trackerKey;
		}

		public static void UnbindEvents(MailItem mailItem)
		{
			UnbindEvents(ReadFormRegion.GetTrackerKey(mailItem));
		}

		public static void UnbindEvents(string trackerKey)
		{
			var wrapper = Wrappers.FirstOrDefault(w => w._trackerKey == trackerKey);

			if (wrapper != null)
			{
				wrapper._refCount--;

				// unbind if no longer needed
				if (wrapper._refCount == 0)
				{
					wrapper.Dispose();
				}
			}
		}

		#endregion

		#region Instance Fields

		int _refCount;
		private string _trackerKey;
		private MailItem _mailItem;
		private TempFileManager _tempFiles = new TempFileManager();
		private const int MAX_WORDS_IGNORE = 1000;

		#endregion

		#region Event Handling

		void itemEvents_Reply(object Response, ref bool Cancel)
		{
			ReplyOrForward(ref Cancel, MessageAction.Reply, Response);
		}

		void itemEvents_ReplyAll(object Response, ref bool Cancel)
		{
			ReplyOrForward(ref Cancel, MessageAction.ReplyAll, Response);
		}

		void itemEvents_Forward(object Forward, ref bool Cancel)
		{
			// Forward passes the new item as "Forward" instead of "Response"; both reach the same
			// parameter of ReplyOrForward.
			ReplyOrForward(ref Cancel, MessageAction.Forward, Forward);
		}

		void ReplyOrForward(ref bool cancelDefault, MessageAction action, object Response)
		{
			// The region must match this wrapper's tracker key and be in the Open pane; any other
			// pane takes the plain-mail branch below.
			ReadFormRegion readFormRegion = WrapperBase<ReadFormRegion>.Wrappers.FirstOrDefault(r => r.TrackerKey == this._trackerKey && r.ViewMessageControl?.CurrentPane == ViewMessagePane.Open);
			// Outlook's default reply stays allowed on the protected path; only the plain-mail
			// branch can set this to true.
			cancelDefault = false;
			_MailItem newItem = (_MailItem)Response;

			// If the user is replying to a message that was opened from the iFilter, it won't
			// have a Uri associated with it.  In that case we can't access the ReadFormRegion 
			// through the Uri
			//
			if (readFormRegion != null)
			{
				PleaseWaitForm progressDlg = null;

				// Set up the new item so it's ready to quote the original text:
				using (PreventNewInspectorWrapping noWrap = new PreventNewInspectorWrapping())
				{
					_Inspector inspector = newItem.GetInspector;
					IntPtr hwndPrefer = IntPtr.Zero;

					// Rendering issue workaround: Outlook creates its main Window eagerly internally, but keeps it
					// hidden until you reply/compose something.  We don't want a window like this showing up even for just
					// a moment while our inspector is being created behind the scenes.  So, we hide its window from
					// everything while we're creating our inspector:
					IntPtr hiddenOutlookWindow = OutlookWindowHelper.GetWindowHandle(inspector);

					using (new KeepWindowInvisibleScope(hiddenOutlookWindow)) 
					{
						// Activating the inspector causes the HTML and Text editors to get hooked up:
						inspector.Activate();

						// The wrapping guard is disposed early so the ActivateHandler invoked
						// below can wrap the inspector; the using block then disposes it again at
						// its end.
						noWrap.Dispose();

						// The above Activate is (synchronous) on Outlook2007 pre-SR2 and (asynchronous) on Outlook2007 post-SR2
						// This invokes the callbacks to hook up the editors:
						ComposeInspectorWrapper.FindOrCreate(inspector).InvokeActivateHandler();

						// When Outlook exposes no hidden window, the active window is made
						// transparent instead and later becomes the progress dialog's owner.
						if (hiddenOutlookWindow == IntPtr.Zero)
						{
							hwndPrefer = ApplicationWrapper.Current.ActiveWin32Window.Handle;
						}

						using (new MakeWindowTransparentScope(hwndPrefer)) // (hide window from user)
						{
							switch (action)
							{
								case MessageAction.Reply:
									// Remove existing recipients
									Recipients replyRecipients = newItem.Recipients;
									// Recipients are removed by index 1 until the count reaches
									// zero, because each removal shifts the remaining entries
									// down.
									RemoveAllRecipients(replyRecipients);

									// quote sender:
									replyRecipients.Add(readFormRegion.ViewMessageControl.Message.From.EmailAddress);
									replyRecipients.ResolveAll();
									break;
								case MessageAction.ReplyAll:
									// Remove existing recipients
									Recipients replyAllRecipients = newItem.Recipients;
									RemoveAllRecipients(replyAllRecipients);

									// quote from/to:
									Message origMessage = readFormRegion.ViewMessageControl.Message;
									List<Recipient> recipients = new List<Recipient>();
									// The original sender goes first, so the duplicate check below
									// drops any recipient with the same address, ignoring case.
									recipients.Add(new Recipient { RecipientType = RecipientType.To, DisplayName = origMessage.From.DisplayName, EmailAddress = origMessage.From.EmailAddress });

									Account currentAuth = Account.Current;

									foreach (Recipient recip in origMessage.Recipients)
									{
										// don't need to include the current user as a recipient:
										if (currentAuth != null && string.Equals(recip.EmailAddress, currentAuth.Username, StringComparison.InvariantCultureIgnoreCase))
											continue;

										// Only the first occurrence of each address is kept, so an
										// address listed in both To and Cc keeps its first type.
										if (!recipients.Any(r => string.Equals(recip.EmailAddress, r.EmailAddress, StringComparison.InvariantCultureIgnoreCase)))
										{
											recipients.Add(recip);
										}
									}
									// for ReplyAll, if there is only one recipient, add it to the To field.  Otherwise add it to the Cc field.
									Recipient[] toRecips = (recipients.Count == 1
											? recipients.Where(r => r.RecipientType == RecipientType.To)
											: recipients.Where(r => r.RecipientType == RecipientType.To && (currentAuth == null || !string.Equals(r.EmailAddress, currentAuth.Username, StringComparison.InvariantCultureIgnoreCase)))).ToArray();

									Recipient[] ccRecips = recipients.Where(r => r.RecipientType == RecipientType.Cc).ToArray();

									foreach (Recipient r in toRecips)
									{
										// The Type is set on each Recipient returned by Add, so
										// the To and Cc sets land in their own fields.
										replyAllRecipients.Add(r.EmailAddress).Type = (int)OlMailRecipientType.olTo;
									}

									foreach (Recipient r in ccRecips)
									{
										replyAllRecipients.Add(r.EmailAddress).Type = (int)OlMailRecipientType.olCC;
									}

									replyAllRecipients.ResolveAll();
									break;

								case MessageAction.Forward:
									// remove all embedded attachments in the recently forwarded copy of the protected mail:
									Attachments olAttachs = newItem.Attachments;
									// Attachments copied in by Outlook's default forward are
									// removed first, so only the attachments added below stay on
									// the forward.
									while (olAttachs.Count > 0)
									{
										olAttachs.Remove(1);
									}

									// This running total counts only files embedded as regular
									// attachments and is compared with the large-attachment soft
									// threshold. For example, with a threshold of 10 MB, files of
									// 4, 4 and 3 MB embed the first two (total 8 MB); the third
									// would reach 11 MB and becomes a reference attachment.
									long embeddedSizeSoFar = 0L;

									var delayedDeleteTempFiles = new TempFileManager();

									progressDlg = new PleaseWaitForm();

									progressDlg.SupportsCancellation = true; 
									// This work runs only when the dialog is shown after the
									// quoting finishes, and the attachments are added to newItem
									// from inside it.
									progressDlg.DoWork += delegate(object sender, DoWorkEventArgs e)
									{
										// add the attachments to the forwarded item:
										if (readFormRegion.ViewMessageControl.Message.Attachments != null)
										{
											object mapiObj = _mailItem.MAPIOBJECT;

											for (int i = 0; i < readFormRegion.ViewMessageControl.Message.Attachments.Count; i++)
											{
												PritaTo.Client.Common.DataContracts.Attachment attach = readFormRegion.ViewMessageControl.Message.Attachments[i];

												// Attachments with a content ID are skipped here
												// because the quoting step copies inline images.
												if (!string.IsNullOrEmpty(attach.CID))
													continue; // inline attachments are copied in the message body

												try
												{
													string tempFilePath = null;

													// A file is downloaded to a temp path when it still
													// fits under the threshold, or when its transfer
													// method is not Remote. A Remote file over the
													// threshold is never downloaded and becomes a remote
													// reference.
													if (embeddedSizeSoFar + attach.Size < PritaToSettings.CurrentUser.LargeAttachmentSoftThreshold ||
														attach.TransferMethod != AttachmentTransferMethod.Remote)
													{
														// Save the file to a temporary path to use
														tempFilePath = TempFileManager.GetTempFilePath(MailItemHelper.MakeSafeAttachmentFileName(attach.Name));

														// A cancel from the progress dialog surfaces as
														// OperationCanceledException, which stops all
														// further attachments.
														readFormRegion.ViewMessageControl.SaveAttachment(tempFilePath, i, progressDlg, reportActvity: false);

														// Add the new temp file to be cleaned up when the ReadFormRegion/ReadMailItemEventWrapper dispose
														_tempFiles.AddFile(tempFilePath);

														// Also remove the temp file as soon as it gets embedded so that we aren't duplicating
														// file sizes (which would make the user think the solution isn't working properly)
														delayedDeleteTempFiles.AddFile(tempFilePath);
													}


													// Attach the file
													if (tempFilePath != null)
													{
														// Detect if below or over the large file threshold:
														if (embeddedSizeSoFar + attach.Size >= PritaToSettings.CurrentUser.LargeAttachmentSoftThreshold)
														{
															// Outlook has a limit for embedding attachments *even if* you embed them differently in the HTML Body!
															// If you go over this limit it just crashes Outlook... so use a reference attachment instead.
															ReferenceAttachment.CreateFromFile(tempFilePath, newItem);
														}
														else
														{
															// The total grows only for embedded files; files
															// sent as references do not count toward it.
															embeddedSizeSoFar += attach.Size;

															olAttachs.Add(tempFilePath, Type.Missing, Type.Missing, Type.Missing);
														}
													}
													else
													{
														// We have the option in the future to use remote transfer even for small attachments
														ReferenceAttachment.CreateFromRemote(attach, newItem);
													}
												}
												catch (OperationCanceledException)
												{
													// Cancelling stops the loop, and attachments added
													// before the cancel remain on the item.
													break;
												}
												catch (Exception ex)
												{
													ErrorHandling.Log(ex, false);

													// Any other failure is logged, and the user can skip
													// the failed file or stop; answering No ends the
													// loop.
													if (MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window,
														"Failed attaching '" + attach.Name + "' to the forwarded message.  Continue attaching files?",
														Branding.Current.ProductNameShort, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
														break;
												}
											}
										}
									};

									break;

								default:
									// Only the three reply and forward actions reach here.
									throw new ArgumentException("Invalid reply/forward action.", "action");
							}

							// Quoting runs before the progress dialog is shown, so the body is set
							// before any attachments are added.
							QuoteProtectedMessage(readFormRegion, newItem, action);

							if (inspector.IsWordMail())
							{
								dynamic doc = inspector.WordEditor;

								// If there is original text, then ignore spelling in that text:
								if (doc != null)
								{
									IgnoreSpellingInOriginalMessageText(doc);
								}
							}
						}
					}

					// Only the Forward case creates a dialog. The owner is the hidden Outlook
					// window if there is one, else the transparent window, else null.
					if (progressDlg != null)
					{
						Win32Window w = null;
						if (hiddenOutlookWindow != IntPtr.Zero)
						{
							w = new Win32Window(hiddenOutlookWindow);
						}
						else if (hwndPrefer != IntPtr.Zero)
						{
							w = new Win32Window(hwndPrefer);
						}
						progressDlg.Show(w);
					}

					// No need to setup any state for opening PritaTo composer - (user clicked "Reply" on a message in PritaTo preview mode):
					ApplicationWrapper.Current.InvalidateUI();
				}
			}
			else
			{
				// Check whether we should open PritaTo (user opened Outlook and replied to a plain-text intro e-mail):
				bool showNewItem = false;
				// A replacement draft is opened only when protection is required and the Outlook
				// major version is 15 or higher; otherwise Outlook's own item is marked
				// unprotected and kept.
				if (PritaToSettings.CurrentUser.MessageProtectedRequired && ApplicationWrapper.Current.MajorVersion >= 15)
				{
					// The default response is cancelled and a new reply is built from the wrapped
					// mail item instead.
					cancelDefault = true;
					switch (action)
					{
						case MessageAction.Reply:
							newItem = _mailItem.Reply();
							showNewItem = true;
							break;
						case MessageAction.ReplyAll:
							newItem = _mailItem.ReplyAll();
							showNewItem = true;
							break;
						case MessageAction.Forward:
							newItem = _mailItem.Forward();
							showNewItem = true;
							break;
						default:
							break;
					}
				}

				// The replacement draft, or Outlook's own item, is tagged as unprotected and
				// linked to the original by EntryID.
				ComposeMessageSettings settings = ComposeMessageSettings.GetForItem(newItem);
				settings.ProtectMessage = false;
				settings.OriginalEntryID = _mailItem.EntryID;

				settings.MessageAction = action;
				ComposeMessageSettings.SetForItem(newItem, settings);

				// now display the item if opening PritaTo:
				if (showNewItem)
				{
					newItem.Display();
				}
			}
		}
		#endregion

		#region Quoting Methods

		private void QuoteProtectedMessage(ReadFormRegion readFormRegion, _MailItem newItem, MessageAction action)
		{
			// This maps a file content hash to the content ID used for that image, and it is
			// shared by the body image scrub and the inline attachment copy so each image is
			// attached once.
			Dictionary<string, string> inlineAttachmentHashToContentID = new Dictionary<string, string>();

			string newSubject;
			string newBody;
			string newBodyHtmlWrapped;

			try
			{
				MAPIFolder draftsFolder = ApplicationWrapper.Current.Outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);

				// open the message in Outlook so we can manipulate it through the Outlook object model
				_PostItem newProtectedMail = draftsFolder.Items.Add(OlItemType.olPostItem);
				string newProtectedMailEntryID;

				// copy through sent date-time:
				using (new ComObjectScope(newProtectedMail))
				{
					newProtectedMail.MessageClass = "IPM.Note";
					newProtectedMail.Save();
					DateTime? sent = readFormRegion.ViewMessageControl.Message.Sent;
					// The sent time is taken as UTC and converted to local time for the quote
					// header. A null Sent value throws here, and the catch then empties the quote.
					DateTime sentLocalTime = TimeZoneInfo.ConvertTime(sent.Value, TimeZoneInfo.Utc, TimeZoneInfo.Local);
					MapiPropertyAccessor mpa = newProtectedMail.GetNativeMapiPropertyAccessor();
					// Placeholder text stands in for the sender so that Outlook's reply header
					// contains tokens that can be swapped for encoded values later.
					mpa.SetProperty(MapiProps.MailItem.PR_SENDER_NAME_W, "_FROM_NAME_PLACEHOLDER_");
					mpa.SetProperty(MapiProps.MailItem.PR_SENDER_EMAIL_ADDRESS_W, "_FROM_ADDRESS_PLACEHOLDER_");
					mpa.SetProperty(MapiProps.MailItem.PR_CLIENT_SUBMIT_TIME, sentLocalTime);
					mpa.SaveChanges();
					newProtectedMailEntryID = newProtectedMail.EntryID;
				}

				// The item is reopened by EntryID as a mail item so it can be replied to.
				_MailItem mailItem = (_MailItem)ApplicationWrapper.Current.Outlook.Session.GetItemFromID(newProtectedMailEntryID, Type.Missing);

				if (readFormRegion.ViewMessageControl.Message.BodyFormat == ContentFormat.Html)
				{
					// This is where we embed the rendered HTML and do text replacements to get it into the quoted HTML
					string renderedHtml = readFormRegion.ViewMessageControl.GetRenderedHtml();

					// crack open the HTML and wrap the body content
					// We assume that there's only one body tag in the message, enforced on PritaTo-side
					var rgBody = new Regex(@"^(.*?\<body.*?\>)(.*?)(\</body\>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
					Match matchBody = rgBody.Match(renderedHtml);
					if (matchBody.Success)
					{
						// inject the acutal body content into the existing HTML source:
						newBodyHtmlWrapped = matchBody.Groups[1] + "_BODY_PLACEHOLDER_" + matchBody.Groups[3];
						newBody = matchBody.Groups[2].Value; // just the body
					}
					else
					{
						// create HTML from nothing.  This shouldn't happen on PritaTo-sent mail, it should always have a <body> node.
						newBodyHtmlWrapped = "<html><body><div>_BODY_PLACEHOLDER_</div></body></html>";
						newBody = renderedHtml;
					}

					// On versions below 15 the image sources stay as they are.
					if (ApplicationWrapper.Current.MajorVersion >= 15)
					{
						// replace the inline images:
						newBody = HtmlAgility.ScrubHTML(newBody, false, delegate (object arg, string src, out string id)
						{
							id = null;
							// Local file image sources are re-attached to newItem, and each src is
							// rewritten to cid: plus the content ID of the attachment that was
							// added or reused.
							string fileName = src.Replace("file://", "");
							return "cid:" + GetDeduplicatedInlineImageContentID(newItem, inlineAttachmentHashToContentID, fileName);
						}, null);
					}
				}
				else
				{
					newBodyHtmlWrapped = "_BODY_PLACEHOLDER_";
					newBody = readFormRegion.ViewMessageControl.Message.Body;
				}

				using (new ComObjectScope(mailItem))
				{
					if (readFormRegion.ViewMessageControl.Message.BodyFormat == ContentFormat.Html)
					{
						// Need to always set it to HTML format first (even for reply) because we want Outlook to embed the images, not have them show up as remote images (which break in Outlook 2013 on Windows 8)
						mailItem.HTMLBody = newBodyHtmlWrapped; // Outlook generates the proper lax HTML if this is a 2003 HTML message
					}
					else
					{
						mailItem.BodyFormat = OlBodyFormat.olFormatPlain;
						mailItem.Body = newBodyHtmlWrapped;
					}
					mailItem.Subject = "_SUBJECT_PLACEHOLDER_";
					// This To placeholder feeds the reply header; the real To and Cc list replaces
					// it further down.
					mailItem.Recipients.Add("_TO_PLACEHOLDER_");
					_MailItem mailItemAfterReply;
					_MailItem replyItem = mailItem.Reply();
					using (new ComObjectScope(replyItem))
					{
						// Outlook's reply is moved to Drafts, and the header text it generated is
						// read from the moved copy.
						mailItemAfterReply = (_MailItem)replyItem.Move(draftsFolder);
					}

					// A missing sender placeholder means Outlook's header format did not carry the
					// sender; this is only logged, and the quote still goes ahead.
					if (!mailItemAfterReply.Body.Contains("_FROM_NAME_PLACEHOLDER_"))
					{
						ErrorHandling.Log("From Placeholder missing", false);
					}

					using (new ComObjectScope(mailItemAfterReply))
					{
						// {do the replacements in the new quoted email}
						newSubject = PrefixSubjectForMessageAction(readFormRegion.ViewMessageControl.Message.Subject, action);
						Recipient[] toRecipients = readFormRegion.ViewMessageControl.Message.Recipients.Where(r => r.RecipientType == RecipientType.To).ToArray();
						Recipient[] ccRecipients = readFormRegion.ViewMessageControl.Message.Recipients.Where(r => r.RecipientType == RecipientType.Cc).ToArray();

						if (readFormRegion.ViewMessageControl.Message.BodyFormat == ContentFormat.Html)
						{
							// In HTML the recipient and sender strings are HTML-encoded before
							// they replace the placeholders. The body is inserted as it is because
							// it is already HTML.
							string toRecipientList = AntiXssClientProfile.HtmlEncode(string.Join(", ", toRecipients.Select(r => StringFormatters.DisplayNameAndAddress(r)).ToArray()));
							if (ccRecipients.Length > 0)
							{
								toRecipientList = toRecipientList + "<br/><strong>Cc:</strong> " + AntiXssClientProfile.HtmlEncode(string.Join(", ", ccRecipients.Select(r => StringFormatters.DisplayNameAndAddress(r)).ToArray()));
							}

							newBodyHtmlWrapped = HtmlAgility.RemoveOutlookSpecifcHtml(mailItemAfterReply.HTMLBody).Html;
							// The body is inserted first, so any placeholder token that appears in
							// the original message text is also replaced by the later calls.
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_BODY_PLACEHOLDER_", newBody);
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_SUBJECT_PLACEHOLDER_", AntiXssClientProfile.HtmlEncode(readFormRegion.ViewMessageControl.Message.Subject));
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_FROM_NAME_PLACEHOLDER_", AntiXssClientProfile.HtmlEncode(StringFormatters.DisplayNameAndAddress(readFormRegion.ViewMessageControl.Message.From)));
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_FROM_ADDRESS_PLACEHOLDER_", AntiXssClientProfile.HtmlEncode(readFormRegion.ViewMessageControl.Message.From.EmailAddress ?? ""));
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_TO_PLACEHOLDER_", toRecipientList);
						}
						else
						{
							string toRecipientList = string.Join(", ", toRecipients.Select(r => StringFormatters.DisplayNameAndAddress(r)).ToArray());
							if (ccRecipients.Length > 0)
							{
								toRecipientList = toRecipientList + "\nCc: " + string.Join(", ", ccRecipients.Select(r => StringFormatters.DisplayNameAndAddress(r)).ToArray());
							}

							newBodyHtmlWrapped = mailItemAfterReply.Body;
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_BODY_PLACEHOLDER_", newBody);
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_SUBJECT_PLACEHOLDER_", readFormRegion.ViewMessageControl.Message.Subject);
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_FROM_NAME_PLACEHOLDER_", StringFormatters.DisplayNameAndAddress(readFormRegion.ViewMessageControl.Message.From));
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_FROM_ADDRESS_PLACEHOLDER_", readFormRegion.ViewMessageControl.Message.From.EmailAddress ?? "");
							newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("_TO_PLACEHOLDER_", toRecipientList);
						}

						// copy through inline images
						foreach (Attachment a in mailItemAfterReply.Attachments.AsList())
						{
							// Outlook's reply can carry inline images. Only those whose content ID
							// is referenced in the final body are copied to newItem, under a
							// deduplicated content ID.
							object result = a.PropertyAccessor.GetProperties(new string[] { MapiProps.Attachment.PR_ATTACH_CONTENT_ID });
							if (result is object[])
							{
								string contentId = (result as object[])[0] as string;

								if (newBodyHtmlWrapped.Contains("cid:" + contentId))
								{
									string temp = MailItemHelper.GetAttachmentPath(a, _tempFiles, Path.GetExtension(a.FileName));
									string newContentId = GetDeduplicatedInlineImageContentID(newItem, inlineAttachmentHashToContentID, temp);
									// the attachment content id is referenced in the body so we need to replace it
									newBodyHtmlWrapped = newBodyHtmlWrapped.Replace("cid:" + contentId, "cid:" + newContentId);
								}
							}
						}

						stdole.IUnknown replyMapiObject = (stdole.IUnknown)mailItemAfterReply.MAPIOBJECT;

						// Both scratch items, the reply and the placeholder source, are discarded
						// from Drafts through MAPI so neither is left behind.
						MapiNet.MapiDiscardMessage(replyMapiObject, (stdole.IUnknown)draftsFolder.MAPIOBJECT);
					}

					stdole.IUnknown sourceMapiObject = (stdole.IUnknown)mailItem.MAPIOBJECT;

					MapiNet.MapiDiscardMessage(sourceMapiObject, (stdole.IUnknown)draftsFolder.MAPIOBJECT);
				}
			}
			catch (Exception ex)
			{
				// On any failure the new item gets an empty subject and body, but it is still
				// marked for protection below.
				ErrorHandling.Handle(new ApplicationException("Unable to quote the original protected message. The quoted part of your reply will be empty.", ex), false);

				newBodyHtmlWrapped = "";
				newSubject = "";
			}

			newItem.Subject = newSubject;

			if (readFormRegion.ViewMessageControl.Message.BodyFormat == ContentFormat.Html)
			{
				// Need to always set it to HTML format first (even for reply) because we want Outlook to embed the images, not have them show up as remote images (which break in Outlook 2013 on Windows 8)
				newItem.HTMLBody = newBodyHtmlWrapped; // Outlook generates the proper lax HTML if this is a 2003 HTML message
			}
			else
			{
				newItem.BodyFormat = OlBodyFormat.olFormatPlain;
				newItem.Body = newBodyHtmlWrapped;
			}

			// These settings mark the draft for protection and link it to the original message by
			// pickup ID and EntryID.
			ComposeMessageSettings settings = ComposeMessageSettings.GetForItem(newItem);
			settings.ProtectMessage = true;
			settings.MessageAction = action;
			settings.OriginalPickupID = readFormRegion.ViewMessageControl.Message.PickupID;
			settings.OriginalEntryID = _mailItem.EntryID;

			ComposeMessageSettings.SetForItem(newItem, settings);
		}

		private string GetDeduplicatedInlineImageContentID(_MailItem newItem, Dictionary<string, string> inlineAttachmentHashToContentID, string path)
		{
			// A path that does not exist yields an empty content ID, which turns the reference
			// into a bare "cid:".
			if (File.Exists(path))
			{
				// Create a very basic hash of the contents of the file and check it against the list of already added inline images.
				// This prevents us from embedding hundreds of images inline if the user pastes the same image many times.
				// Instead, we will just embed each image once and reference it each time more than once:
				//
				string imgHash = ComputeFileHash(path);
				if (inlineAttachmentHashToContentID.ContainsKey(imgHash))
				{
					// Don't embed the duplicate image more than once (Outlook build fatigue):
					return inlineAttachmentHashToContentID[imgHash];
				}
				else
				{
					// Generate a unique random content ID for this image:
					string contentId = MakeRandomContentID();

					// Add this new attachment to new item, setting the content id is so that we can reference the new attachment in the html body
					newItem.Attachments.Add(path, Type.Missing, Type.Missing, Type.Missing).PropertyAccessor.SetProperty(MapiProps.Attachment.PR_ATTACH_CONTENT_ID_A, contentId);
					inlineAttachmentHashToContentID.Add(imgHash, contentId);
					return contentId;
				}
			}
			return "";
		}

		private string ComputeFileHash(string path)
		{
			byte[] finalHash;
			using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				// An MD5 hash is used only to spot identical image content, not for security.
				finalHash = HashAlgorithm.Create("MD5").ComputeHash(fs);
			}
			return Convert.ToBase64String(finalHash);
		}

		private string MakeRandomContentID()
		{
			var rngCsp = new RNGCryptoServiceProvider();
			byte[] randomBytes = new byte[16];
			rngCsp.GetBytes(randomBytes);
			string base64 = Convert.ToBase64String(randomBytes);
			// The content ID is 16 random bytes in base64 with '=', '/' and '+' removed, leaving
			// at most 22 characters after the "ptimage-" prefix.
			return "ptimage-" + base64.Replace("=", "").Replace("/", "").Replace("+", "");
		}

		static string[] RESPONSE_PREFIXES = new string[] { "re:", "fw:", "fwd:" };

		/// <summary>
		/// Only the first matching prefix is stripped, once, ignoring case. For example, "Re: Fw:
		/// Plan" becomes "Fw: Plan", and a null subject becomes an empty string.
		/// </summary>
		public static string GetConversationTopic(string subject)
		{
			string conversationTopic = subject ?? "";
			foreach (var prefix in RESPONSE_PREFIXES)
			{
				if (conversationTopic.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
				{
					conversationTopic = conversationTopic.Substring(prefix.Length).Trim();
					break;
				}
			}
			return conversationTopic;
		}

		/// <summary>
		/// Any leading re:, fw: or fwd: is replaced with a single "RE: " or "FW: "; for any other
		/// action the subject is returned with only its prefix removed.
		/// </summary>
		private static string PrefixSubjectForMessageAction(string originalSubject, MessageAction action)
		{
			string conversationTopic = GetConversationTopic(originalSubject);

			switch (action)
			{
				case MessageAction.Reply:
				case MessageAction.ReplyAll:
					return "RE: " + conversationTopic;
				case MessageAction.Forward:
					return "FW: " + conversationTopic;
				default:
					return conversationTopic;
			}
		}

		static void RemoveAllRecipients(Recipients olRecips)
		{
			while (olRecips.Count > 0)
				olRecips.Remove(1);
		}
		#endregion

		#region Spell Checking

		/// <summary>
		/// Ignore spelling in the original message thread using Word
		/// </summary>
		/// <param name="wordDoc"></param>
		static void IgnoreSpellingInOriginalMessageText(dynamic wordDoc)
		{
			// This Registry key does not exist prior to Outlook2007, and if it this 0 then don't do anything here:
			int officeVer = ApplicationWrapper.Current.MajorVersion;
			// A missing value defaults to 1, so the spelling is ignored unless the setting is
			// explicitly 0.
			object spellingReg = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + officeVer + @".0\Common\MailSettings\", "IgnoreReplySpelling", 1);
			if (0.Equals(spellingReg))
			{
				return;
			}

			dynamic range = wordDoc.Range(Type.Missing, Type.Missing);
			dynamic words = range.Words;

			// only check the first 20 words of each email - it doesn't appear to work past that anyway
			for (int i = 1; i < 20; i++)
			{
				dynamic word = words[i];
				// The first word "from" is taken as the start of the quoted header, and everything
				// from that point to the end of the document is marked NoProofing.
				if (string.Equals("from", ((string)word.Text), StringComparison.InvariantCultureIgnoreCase))
				{
					// start flagging as NoProof here:
					int start = word.Start;

					wordDoc.Range(start, Type.Missing).NoProofing = 1;
					return; // we're done
				}
			}
		}

		#endregion
	}
}
