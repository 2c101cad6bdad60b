using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;
using PritaTo.OutlookAddin.Models;
using PritaTo.OutlookAddin.Properties;
using Account = PritaTo.Client.Common.Account;
using Exception = System.Exception;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// The add-in object Outlook loads: connects ApplicationWrapper to Outlook, serves the ribbon
    /// XML and the callbacks it names, and shows the read form region for protected messages.
    /// Ribbon callbacks find their window through IRibbonControl.Context (an Inspector or an
    /// Explorer) and go to the wrappers the add-in keeps for it.
    /// </summary>
    [ComVisible(true)]
    [Guid("6A0C5E2B-8F43-4D3A-9B6E-2C7D1F4A8E90")]
    [ProgId("PritaTo.OutlookAddin.Connect")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Connect : IDTExtensibility2, IRibbonExtensibility, FormRegionStartup
    {
        /// <summary>
        /// Outlook loads one ribbon per window type, each with its own IRibbonUI.
        /// </summary>
        private readonly List<IRibbonUI> _ribbons = new List<IRibbonUI>();

        #region IDTExtensibility2

        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            AssemblyBindingResolver.Install();
            SetUpLogAndUserAgent();
            Theme.Current = new OfficeTheme();
            // The new wrapper is not kept here; the lines after reach it through
            // ApplicationWrapper.Current.
            new ApplicationWrapper(this, (Microsoft.Office.Interop.Outlook.Application)Application);

            // An add-in loaded after startup gets no OnStartupComplete.
            if (ConnectMode == ext_ConnectMode.ext_cm_AfterStartup)
                ApplicationWrapper.Current.Start();
        }

        public void OnStartupComplete(ref Array custom)
        {
            // Start runs before OnStartupComplete.
            ApplicationWrapper.Current.Start();
            ApplicationWrapper.Current.OnStartupComplete();
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
            // OnBeginShutdown and OnDisconnection both dispose, so Dispose can run twice in one
            // session. The null check covers a connection that failed before the wrapper was
            // created.
            ApplicationWrapper.Current?.Dispose();
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            ApplicationWrapper.Current?.Dispose();
        }

        /// <summary>
        /// Logs to the shared log file and names the add-in to the server, as the other programs
        /// do; the server client refuses to work without a user agent.
        /// </summary>
        private static void SetUpLogAndUserAgent()
        {
            // This matches on the listener's Name. It stops a second listener on a repeated
            // connection only if the listener is named after the log path.
            if (!Trace.Listeners.Cast<TraceListener>().Any(l => l.Name == ErrorHandling.LogFilePath))
                Trace.Listeners.Add(new DiagnosticsLogTraceListener(ErrorHandling.LogFilePath));

            // The agent is set only when empty, so a value set earlier in the process is kept. An
            // OS string of "Microsoft Windows NT 6.1.7601 Service Pack 1" goes in as "Windows NT
            // 6.1.7601 Service Pack 1".
            if (string.IsNullOrEmpty(PritaToClientWrapper.ClientUserAgent))
                PritaToClientWrapper.ClientUserAgent = "PritaTo Outlook Add-in (PritaTo/" + Assembly.GetExecutingAssembly().GetName().Version + Environment.OSVersion.VersionString.Replace("Microsoft ", "") + " " + (Environment.Is64BitProcess ? "x64" : "x86") + "; .NET " + Environment.Version + ")";
            Trace.WriteLine(PritaToClientWrapper.ClientUserAgent);
        }

        #endregion

        #region Ribbon

        public string GetCustomUI(string RibbonID)
        {
            switch (RibbonID)
            {
                case "Microsoft.Outlook.Mail.Compose":
                    return Resources.RibbonCompose;
                case "Microsoft.Outlook.Mail.Read":
                    return Resources.RibbonRead;
                case "Microsoft.Outlook.Explorer":
                    return Resources.RibbonExplorer;
                // Any other window type, such as a non-mail inspector, gets the common ribbon.
                default:
                    return Resources.RibbonCommon;
            }
        }

        public void OnLoad(IRibbonUI ribbonUI)
        {
            // Outlook calls this once per ribbon it loads. The list is never trimmed, and every
            // invalidation reaches all ribbons.
            _ribbons.Add(ribbonUI);
        }

        public void InvalidateRibbon()
        {
            foreach (var ribbon in _ribbons)
                ribbon.Invalidate();
        }

        public void InvalidateRibbonControls(params string[] controlIDs)
        {
            foreach (var ribbon in _ribbons)
                foreach (var id in controlIDs)
                    ribbon.InvalidateControl(id);
        }

        /// <summary>
        /// "PritaTo" names the product button image.
        /// </summary>
        public stdole.IPictureDisp LoadImage(string imageId)
        {
            return Picture(imageId == "PritaTo" ? "PritaToButton" : imageId);
        }

        public string GetLabel(IRibbonControl control)
        {
            var account = Account.Current;
            switch (control.Id)
            {
                case "mnuAccount":
                    return account.IsSignedIn ? account.EmailAddress : "Not Signed In";
                case "btnSignIn":
                    return account.IsSignedIn ? "Sign into a Different Account..." : "Sign In...";
                case "PT_SendProtected":
                    var wrapper = ComposeWrapper(control.Context);
                    // With no compose wrapper, the label comes from a default policy.
                    return (wrapper != null ? wrapper.MessagePolicy : new MessagePolicyModel()).LabelOutlookAddin;
                case "btnRead":
                    return "Read " + Branding.Current.ProductNameShort + " Message";
                default:
                    return Branding.Current.ProductNameShort;
            }
        }

        public bool GetVisible(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "btnSignOut":
                case "btnEditProfile":
                    return Account.Current.IsSignedIn;
                case "tglReceiptNotification":
                    return ComposeWrapper(control.Context)?.MessagePolicy.ReceiptNotificationVisible ?? false;
                case "ddExpiration":
                    return ComposeWrapper(control.Context)?.MessagePolicy.ExpirationVisible ?? false;
                case "btnRead":
                    // ReadWrapperOf creates and tracks a wrapper for an inspector that has none,
                    // so this visibility check can hook the item's events.
                    return ReadWrapperOf(control)?.IsProtectedMessage ?? false;
                case "btnProofOfDelivery":
                    return ReadWrapperOf(control)?.Permissions.MessageLog ?? false;
                case "btnRevoke":
                    var permissions = ReadWrapperOf(control)?.Permissions;
                    return permissions != null && (permissions.RevokeMessage || permissions.RevokeRecipient);
                case "btnPrintProtected":
                    var region = ReadRegionOf(control);
                    // Print stays hidden until the region has decrypted the message.
                    return region != null && region.ViewMessageControl != null && region.IsDecrypted;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Compose controls are disabled while the message is being sent; the policy, receipt and
        /// expiry controls also while protection is off.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            var wrapper = ComposeWrapper(control.Context);
            // A null wrapper covers read windows and sent items. IsSending locks every compose
            // control.
            if (wrapper == null || wrapper.IsSending)
                return false;
            // PT_SendProtected stays enabled while protection is off, so protection can be turned
            // back on.
            return control.Id == "PT_SendProtected" || wrapper.ProtectMessage;
        }

        public bool GetPressed(IRibbonControl control)
        {
            var wrapper = ComposeWrapper(control.Context);
            if (wrapper == null)
                return false;
            switch (control.Id)
            {
                case "chkDisableMessageProtection":
                    // The check box is the inverse of ProtectMessage.
                    return !wrapper.ProtectMessage;
                case "PT_SendProtected":
                    return wrapper.ProtectMessage;
                case "tglReceiptNotification":
                    return ComposeMessageSettings.GetForItem(wrapper.MailItem).ReceiptNotification;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The check boxes and toggle buttons of the compose ribbon. The ribbon is refreshed even
        /// when nothing changed, so a refused change (protection required) shows again.
        /// </summary>
        public void OnAction(IRibbonControl control, bool pressed)
        {
            var wrapper = ComposeWrapper(control.Context);
            if (wrapper == null)
                return;
            switch (control.Id)
            {
                case "chkDisableMessageProtection":
                    wrapper.ProtectMessage = !pressed;
                    break;
                case "PT_SendProtected":
                    wrapper.ProtectMessage = pressed;
                    break;
                case "tglReceiptNotification":
                    // The settings are written back with SetForItem. Changing the returned object
                    // is not relied on to store them.
                    var settings = ComposeMessageSettings.GetForItem(wrapper.MailItem);
                    settings.ReceiptNotification = pressed;
                    ComposeMessageSettings.SetForItem(wrapper.MailItem, settings);
                    break;
            }
            // This refreshes even when ProtectMessage refused the change, so the controls show the
            // real state again.
            ApplicationWrapper.Current.InvalidateUI();
        }

        public stdole.IPictureDisp GetImage(IRibbonControl control)
        {
            var wrapper = ComposeWrapper(control.Context);
            // The receipt toggle shows its own on/off picture, not the policy icon.
            if (control.Id == "tglReceiptNotification")
                return Picture(GetPressed(control) ? "ReceiptNotificationOn" : "ReceiptNotificationOff");
            // A policy with IconID "X" gives "IconID_X_32x32". With protection off or no compose
            // wrapper, the name is "IconID_UNLOCKED_32x32".
            var iconId = wrapper != null && wrapper.ProtectMessage ? wrapper.MessagePolicy.IconID : "UNLOCKED";
            return Picture("IconID_" + iconId + "_32x32");
        }

        /// <summary>
        /// The two drop-downs of the compose ribbon: ddMessagePolicy lists the account's message
        /// policies, ddExpiration the expiry options of the message's policy.
        /// </summary>
        public int GetItemCount(IRibbonControl control)
        {
            if (control.Id == "ddMessagePolicy")
                return Policies().Count;
            // Every control other than ddMessagePolicy is counted as ddExpiration. With no compose
            // wrapper, the count is 0.
            return ExpirationOptions(ComposeWrapper(control.Context)).Count;
        }

        public string GetItemLabel(IRibbonControl control, int index)
        {
            if (control.Id == "ddMessagePolicy")
                return Policies()[index].Name;
            return ExpirationLabel(ExpirationOptions(ComposeWrapper(control.Context))[index]);
        }

        public stdole.IPictureDisp GetItemImage(IRibbonControl control, int index)
        {
            return Picture("IconID_" + Policies()[index].IconID + "_16x16");
        }

        public int GetSelectedItemIndex(IRibbonControl control)
        {
            var wrapper = ComposeWrapper(control.Context);
            if (wrapper == null)
                return 0;
            if (control.Id == "ddMessagePolicy")
                return Math.Max(0, Policies().FindIndex(p => p.ID == wrapper.MessagePolicy.ID));
            var expiration = ComposeMessageSettings.GetForItem(wrapper.MailItem).Expiration;
            // A stored expiry that is not among the policy's options also shows as the first item.
            return Math.Max(0, ExpirationOptions(wrapper).IndexOf(expiration));
        }

        public void OnSelectItem(IRibbonControl control, string selectedId, int selectedIndex)
        {
            var wrapper = ComposeWrapper(control.Context);
            if (wrapper == null)
                return;
            if (control.Id == "ddMessagePolicy")
            {
                // selectedIndex indexes a freshly built list, as GetItemLabel does.
                wrapper.MessagePolicy = Policies()[selectedIndex];
            }
            else
            {
                var settings = ComposeMessageSettings.GetForItem(wrapper.MailItem);
                settings.Expiration = ExpirationOptions(wrapper)[selectedIndex];
                ComposeMessageSettings.SetForItem(wrapper.MailItem, settings);
            }
            ApplicationWrapper.Current.InvalidateUI();
        }

        public void AttachLargeFileClicked(IRibbonControl control)
        {
            ComposeWrapper(control.Context)?.ShowAttachFileDialog();
        }

        public void NewProtectedMessageClicked(IRibbonControl control)
        {
            ExplorerWrapper.NewMessage(true);
        }

        /// <summary>
        /// Signed in already, the user is asked for another account; otherwise the last one is
        /// tried first.
        /// </summary>
        public void SignInClicked(IRibbonControl control)
        {
            // Sign-in and its dialogs run on the thread that owns ProcessMessagesForm.
            ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
            {
                // This path is for when the refresh reports a change and the user is now signed
                // in. The button then only reports the account and stops.
                if (ApplicationWrapper.Current.RefreshSignInStatusIfChanged() && Account.Current.IsSignedIn)
                {
                    System.Windows.Forms.MessageBox.Show(ApplicationWrapper.Current.ActiveWin32Window, "You are already signed in as " + Account.Current.EmailAddress + ".", Branding.Current.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    return;
                }

                var loginManager = new LoginManager(ApplicationWrapper.Current.ActiveWin32Window, ApplicationWrapper.Current.SynchronizeInvoke, false);
                loginManager.SignInStatusChanged += delegate { ApplicationWrapper.Current.SignInStatusChanged(); };
                string username = Account.LastUsedUsername;
                if (Account.Current.IsSignedIn)
                {
                    // Already signed in: an explicit login with no user name asks for a different
                    // account, not the last one used.
                    loginManager.UseExplicitLogin = true;
                    username = "";
                }
                loginManager.DoSignIn(username, false, null);
            });
        }

        public void SignOutClicked(IRibbonControl control)
        {
            ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
            {
                // The session is cleared before listeners are told, so they see the signed-out
                // state.
                Account.ClearSession();
                ApplicationWrapper.Current.SignInStatusChanged();
            });
        }

        public void EditProfileClicked(IRibbonControl control)
        {
            ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
            {
                WebSiteIntegration.ShowEditProfile(ApplicationWrapper.Current.ActiveWin32Window);
            });
        }

        public void OptionsClicked(IRibbonControl control)
        {
            ApplicationWrapper.Current.ProcessMessagesForm.InvokeIfRequired(delegate
            {
                ExplorerWrapper.ShowOptions();
            });
        }

        public void ReadMessageClicked(IRibbonControl control)
        {
            ReadWrapperOf(control)?.OnShowReadForm();
        }

        public void ProofOfDeliveryClicked(IRibbonControl control)
        {
            ReadWrapperOf(control)?.OnProofOfDelivery();
        }

        public void RevokeClicked(IRibbonControl control)
        {
            ReadWrapperOf(control)?.OnRevoke();
        }

        public void PrintClicked(IRibbonControl control)
        {
            bool cancelDefault = false;
            // This is the add-in's own button, so there is no default action to cancel and the
            // flag is dropped.
            ReadRegionOf(control)?.OnPrint(ref cancelDefault);
        }

        /// <summary>
        /// Outlook's own Quick Print and Forward as Attachment, taken over for protected messages.
        /// </summary>
        public void PrintCommand(IRibbonControl control, ref bool CancelDefault)
        {
            var region = ReadRegionOf(control);
            // Without a decrypted view control, CancelDefault is false and Outlook's own printing
            // goes ahead.
            if (region != null && region.ViewMessageControl != null)
                region.OnPrint(ref CancelDefault);
            else
                CancelDefault = false;
        }

        public void ForwardAsAttachmentCommand(IRibbonControl control, ref bool CancelDefault)
        {
            var region = ReadRegionOf(control);
            // With no region for the item, Outlook's own forward goes ahead.
            if (region != null)
                region.OnForwardAsAttachment(ref CancelDefault);
            else
                CancelDefault = false;
        }

        public bool DecryptMessageButtonGetVisible(IRibbonControl control)
        {
            return ReadFormRegion.ShouldShowRegion(SelectedMailItem(control));
        }

        public string DecryptMessageButtonGetLabel(IRibbonControl control)
        {
            return "Read " + Branding.Current.ProductNameShort + " Message";
        }

        public bool AnyMessageSelectedGetEnabled(IRibbonControl control)
        {
            return SelectedMailItem(control) != null;
        }

        public void DecryptMessageButtonClicked(IRibbonControl control)
        {
            // Displaying the item opens an inspector, where the read form region handles the
            // protected content.
            SelectedMailItem(control)?.Display();
        }

        public bool ReplyMessageButtonGetVisible(IRibbonControl control)
        {
            return ReadFormRegion.ShouldShowRegion(SelectedMailItem(control));
        }

        public bool ReplyAllMessageButtonGetVisible(IRibbonControl control)
        {
            return ReadFormRegion.ShouldShowRegion(SelectedMailItem(control));
        }

        /// <summary>
        /// Outlook raises the item's Reply event, where the add-in quotes the protected content.
        /// </summary>
        public void ReplyMessageButtonClicked(IRibbonControl control)
        {
            SelectedMailItem(control)?.Reply().Display();
        }

        public void ReplyAllMessageButtonClicked(IRibbonControl control)
        {
            SelectedMailItem(control)?.ReplyAll().Display();
        }

        /// <summary>
        /// The attachment context menu (Context is an AttachmentSelection, late-bound) in a
        /// message being written.
        /// </summary>
        public bool WriteMessageButtonGetVisible(IRibbonControl control)
        {
            // Parent of the attachment selection is the window, which ComposeWrapper takes as its
            // context.
            return ComposeWrapper(control.Context.Parent) != null;
        }

        public string RemoveInlineAttachmentButtonGetLabel(IRibbonControl control)
        {
            return "Remove Attachment";
        }

        public void RemoveInlineAttachmentButtonClicked(IRibbonControl control)
        {
            // Every selected attachment is deleted, not just the one clicked.
            foreach (dynamic attachment in control.Context)
                attachment.Delete();
        }

        public bool InsertAsProtectedReferenceButtonGetVisible(IRibbonControl control)
        {
            return ComposeWrapper(control.Context.Parent) != null;
        }

        public string InsertAsProtectedReferenceButtonGetLabel(IRibbonControl control)
        {
            return "Send as " + Branding.Current.ProductNameShort + " Large File";
        }

        /// <summary>
        /// Each selected attachment is saved to a folder of its own and replaced by a reference
        /// attachment, which turns protection on, as attaching a large file does.
        /// </summary>
        public void InsertAsProtectedReferenceButtonClicked(IRibbonControl control)
        {
            try
            {
                var wrapper = ComposeWrapper(control.Context.Parent);
                if (wrapper == null)
                    return;
                foreach (dynamic attachment in control.Context)
                {
                    // The temporary name is used as a folder, so two attachments with the same
                    // FileName do not overwrite each other, and each keeps its own name.
                    string folder = ApplicationWrapper.Current.GetTempFileName();
                    Directory.CreateDirectory(folder);
                    string path = Path.Combine(folder, (string)attachment.FileName);
                    // The file is saved, and the reference created, before the attachment is
                    // deleted. A failure leaves that attachment in place.
                    attachment.SaveAsFile(path);
                    ReferenceAttachment.CreateFromFile(path, wrapper.MailItem);
                    attachment.Delete();
                }
                // Protection is turned on only after the whole loop. A failure part way leaves
                // earlier attachments converted and protection unchanged.
                wrapper.ProtectMessage = true;
            }
            catch (Exception ex)
            {
                ErrorHandling.Handle(ex, false);
            }
        }

        /// <summary>
        /// The compose wrapper of a window: the message of a compose inspector, or an explorer's
        /// inline response; null for any other window.
        /// </summary>
        private static ComposeMailItemWrapper ComposeWrapper(object context)
        {
            var inspector = context as Inspector;
            if (inspector != null)
            {
                var item = inspector.CurrentItem as MailItem;
                // A sent item opens read-only, so it gets no compose wrapper.
                return item == null || item.Sent ? null : ComposeInspectorWrapper.Find(item)?.MailItemWrapper;
            }
            var explorer = context as Explorer;
            // An explorer with no inline response gives null.
            var inline = explorer?.ActiveInlineResponse as MailItem;
            return inline == null ? null : ComposeInlineResponseWrapper.Find(inline)?.MailItemWrapper;
        }

        private static ReadWrapper ReadWrapperOf(IRibbonControl control)
        {
            var inspector = control.Context as Inspector;
            return inspector == null ? null : ReadWrapper.FindOrCreate(inspector);
        }

        private static ReadFormRegion ReadRegionOf(IRibbonControl control)
        {
            var item = SelectedMailItem(control);
            // The second argument tells the inspector apart from the reading pane.
            return item == null ? null : ReadFormRegion.Find(item, control.Context is Inspector);
        }

        /// <summary>
        /// The message of an inspector, or the one message selected in an explorer.
        /// </summary>
        private static MailItem SelectedMailItem(IRibbonControl control)
        {
            object context = control.Context;
            var inspector = context as Inspector;
            if (inspector != null)
                return inspector.CurrentItem as MailItem;
            var explorer = context as Explorer;
            // Explorer selections are 1-based. No selection, or more than one, gives null.
            if (explorer == null || explorer.Selection.Count != 1)
                return null;
            return explorer.Selection[1] as MailItem;
        }

        private static List<MessagePolicyModel> Policies()
        {
            // A new cache is built on every call, so each ribbon callback reads the policies
            // again.
            return new MessagePolicyCache(Account.Current).GetMessagePolicies().ToList();
        }

        private static List<TimeSpan> ExpirationOptions(ComposeMailItemWrapper wrapper)
        {
            return wrapper == null ? new List<TimeSpan>() : wrapper.MessagePolicy.ExpirationOptions.ToList();
        }

        private static string ExpirationLabel(TimeSpan expiration)
        {
            // TimeSpan.Zero means no expiry.
            if (expiration == TimeSpan.Zero)
                return "Never";
            // Values are truncated: 1 day gives "1 day", 36 hours gives "1 day", 12 hours gives
            // "12 hours", and 30 minutes gives "0 hours".
            if (expiration.TotalDays >= 1)
                return (int)expiration.TotalDays + ((int)expiration.TotalDays == 1 ? " day" : " days");
            return (int)expiration.TotalHours + ((int)expiration.TotalHours == 1 ? " hour" : " hours");
        }

        private static stdole.IPictureDisp Picture(string resourceName)
        {
            // A missing resource, or one that is not a Bitmap, gives null, and Outlook shows no
            // picture.
            var bitmap = Resources.ResourceManager.GetObject(resourceName, Resources.Culture) as Bitmap;
            return bitmap == null ? null : PictureHelper.ConvertToIPictureDisp(bitmap);
        }

        #endregion

        #region FormRegionStartup

        /// <summary>
        /// The region is stored for the add-in's message classes only; Outlook shows no region
        /// for an item it gets no storage for.
        /// </summary>
        public dynamic GetFormRegionStorage(string FormRegionName, object Item, int LCID, OlFormRegionMode FormRegionMode, OlFormRegionSize FormRegionSize)
        {
            // Returning null storage keeps Outlook from showing the region for that item.
            return ReadFormRegion.ShouldShowRegion(Item) ? Resources.ReadFormRegion : null;
        }

        public void BeforeFormRegionShow(FormRegion FormRegion)
        {
            try
            {
                // Preview mode is the reading pane; any other mode is an inspector.
                ReadFormRegion.Create(new NativeFormRegion(FormRegion), FormRegion.FormRegionMode == OlFormRegionMode.olFormRegionPreview);
            }
            catch (Exception ex)
            {
                // A failure here is logged only, and the item shows without the add-in's region.
                ErrorHandling.Log(ex);
            }
        }

        public dynamic GetFormRegionManifest(string FormRegionName, int LCID)
        {
            // The addin element must equal the ProgId on this class. The region is separate, and
            // shown only in read inspectors and the reading pane, never in compose.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<FormRegion xmlns=\"http://schemas.microsoft.com/office/outlook/12/formregion.xsd\">" +
                "<name>" + FormRegionName + "</name><title>" + Branding.Current.ProductNameShort + "</title>" +
                "<formRegionType>separate</formRegionType><showInspectorCompose>false</showInspectorCompose>" +
                "<showInspectorRead>true</showInspectorRead><showReadingPane>true</showReadingPane>" +
                "<addin>PritaTo.OutlookAddin.Connect</addin></FormRegion>";
        }

        public dynamic GetFormRegionIcon(string FormRegionName, int LCID, OlFormRegionIcon Icon)
        {
            // Major version 15 and later take the "2013" variants; at version 16, the replied icon
            // is "ProtectedMessageRepliedIcon2013".
            string suffix = ApplicationWrapper.Current.MajorVersion >= 15 ? "2013" : "";
            switch (Icon)
            {
                case OlFormRegionIcon.olFormRegionIconRead:
                    return Picture("ProtectedMessageReadIcon");
                case OlFormRegionIcon.olFormRegionIconReplied:
                    return Picture("ProtectedMessageRepliedIcon" + suffix);
                case OlFormRegionIcon.olFormRegionIconForwarded:
                    return Picture("ProtectedMessageForwardedIcon" + suffix);
                case OlFormRegionIcon.olFormRegionIconWindow:
                    return Picture("ProtectedMessageWindowIcon");
                default:
                    return Picture("ProtectedMessageDefaultIcon" + suffix);
            }
        }

        #endregion
    }
}
