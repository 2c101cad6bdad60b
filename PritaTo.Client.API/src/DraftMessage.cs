using PritaTo.Client.API;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Faults;
using System.Runtime.InteropServices;
using Message = PritaTo.Client.Common.DataContracts.Message;

// To generate a new GUID use the Visual Studio tool guidgen.exe with option -s for the registry script
// e.g. from the Visual Studio command prompt: guidgen -s -f:ReachOut.reg
namespace PritaTo.Client.API
{
    // This class is a .NET class that will be registered in the registry and accessed by the Mapi32 (MAPI) intervention.
    // The class - DraftMessage - receives the data about the message submitted via MAPI,
    // which is then passed along to ReachOut to be composed into a draft email.

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6C00D71B-80CC-41DB-9ACC-6B715E292916")] // This is the GUID of the DraftMessage class.
    public class DraftMessage : IDraftMsgInterface
    {
        #region fields

        private Message _unencryptedDraftMessage;
        private List<string> _fileAttachments;
        private List<Recipient> _recipients;
        #endregion

        private bool firstConnection = true;

        /// <summary>
        /// Creates a new DraftMessage object to create a new Secure Email draft within ReachOut
        /// when called through the MAPI protocol.
        /// </summary>
        public DraftMessage()
        {
            // A new instance always starts with firstConnection true, so every constructed
            // DraftMessage runs OnConnection once here.
            if (firstConnection)
            {
                OnConnection();
            }
            // OnConnection has already run at this point, so trace output from this line onward
            // also reaches the log file listener.
            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Initalize Draft Message via COM...");
            }
            _unencryptedDraftMessage = new Message();
            _fileAttachments = new List<string>();
            _recipients = new List<Recipient>();            
        }

        /// <summary>
        /// Sets the unencrypted draft message subject. Initializes drafts if needed.
        /// </summary>
        public void SetSubject(string subject)
        {
            if (firstConnection)
            {
                OnConnection();
            }
            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Set subject via COM...");
            }
            _unencryptedDraftMessage.Subject = subject;            
        }

        /// <summary>
        /// Sets the Unencrypted draft message body.  Initializes drafts if needed.
        /// </summary>
        public void SetBody(string body)
        {
            if (firstConnection)
            {
                OnConnection();
            }
            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Set body via COM...");
            }
            _unencryptedDraftMessage.Body = body;
        }

        /// <summary>
        /// Adds a new one-off recipient to teh message.
        /// </summary>
        /// <param name="address">Email address for the recipient</param>
        /// <param name="type">Number corresponding to the RecipientType enum</param>
        public void AddRecipient(string address, int type)
        {
            if (firstConnection)
            {
                OnConnection();
            }
            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Add recipient via COM...");
            }
            Recipient recip = new Recipient();
            recip.EmailAddress = address;
            // Numbers outside 1 to 3 are not rejected; they become RecipientType.Unknown and the
            // recipient is still added.
            recip.RecipientType = SetRecipientType(type);

            // The recipient goes into both collections, and ShowCompose builds the draft from
            // _recipients only.
            _unencryptedDraftMessage.Recipients.Add(recip);
            _recipients.Add(recip);
        }

        /// <summary>
        /// Sets a file to be attached to the message draft. Shows a message and
        /// skips the file if it doesn't exist or can't be accessed.
        /// </summary>
        public void AddAttachment(string fileAttachment)
        {
            if (firstConnection)
            {
                OnConnection();
            }
            // This check happens when the file is added; a file removed or locked after this point
            // is not caught here.
            if (File.Exists(fileAttachment))
            {
                _fileAttachments.Add(fileAttachment);
            }
            else
            {
                if (firstConnection)
                {
                    OnConnection();
                }
                string msg = fileAttachment + " does not exist.  The message draft will be created without the attachment.";
                Trace.WriteLine(msg);
                // This modal box blocks the COM caller until the user dismisses it, and no error
                // is returned to the caller.
                MessageBox.Show(msg);
            }
        }

        /// <summary>
        /// Maps the recipient type number passed through COM to a RecipientType.
        /// </summary>
        private RecipientType SetRecipientType(int type)
        {
            switch (type)
            {
                case (int)RecipientType.Cc: return RecipientType.Cc;
                case (int)RecipientType.Bcc: return RecipientType.Bcc;
                case (int)RecipientType.To: return RecipientType.To;
                default: return RecipientType.NotSet;
            }
        }

        /// <summary>
        /// Fires when the DraftMessage object is first used.  
        /// </summary>
        public void OnConnection()
        {
            // Idempotent; ensures trace listener and assembly resolution are installed
            // regardless of which path first touches the API assembly.
            InitializationSingleton.EnsureInitialized();
            Trace.WriteLine("Start DraftMessage");
            // ClientUserAgent is set once; later instances keep the first value even if
            // SetAgentName gives a different name.
            if (String.IsNullOrEmpty(PritaToClientWrapper.ClientUserAgent) && !String.IsNullOrEmpty(_agentName))
            {
                // Set the User-Agent / VersionString for API calls to the PritaTo web service.
                PritaToClientWrapper.ClientUserAgent = _agentName + " ";
                PritaToClientWrapper.ClientUserAgent += " (PritaTo/" + Assembly.GetExecutingAssembly().GetName().Version.ToString() +
                            Environment.OSVersion.VersionString.Replace("Microsoft ", "") + " " + (Environment.Is64BitProcess ? "x64" : "x86") +"; .NET " + Environment.Version.ToString() + ")";
            }
            Trace.Write(PritaToClientWrapper.ClientUserAgent);
            // This is cleared last, so an exception during setup leaves it true and the next call
            // runs OnConnection again.
            firstConnection = false;
        }

        private string _agentName;


        /// <summary>
        /// Sets the agent name for logging within the Draft Manager data.
        /// </summary>
        public void SetAgentName(string agentName)
        {
            // The name is stored before OnConnection so that the first connection builds the user
            // agent from it.
            _agentName = agentName;
            if (firstConnection || String.IsNullOrEmpty(PritaToClientWrapper.ClientUserAgent))
            {
                OnConnection();
            }
            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Set agent via COM=" + agentName);
            }
        }

        /// <summary>
        /// Presents the main form from the existing plugin library to save this
        /// Draft Secure Email message to the server and open that message in the user's web browser.
        /// Prompts for sign-in first if the user is not already signed in.
        /// </summary>
        public bool ShowCompose()
        {
            if (string.IsNullOrEmpty(_agentName))
            {
                // A caller that never set a name still gets a non-empty agent name in the compose
                // state; this also names the user agent if it has not been built yet.
                _agentName = "PritaTo MAPI Provider";
            }
            if (firstConnection || String.IsNullOrEmpty(PritaToClientWrapper.ClientUserAgent))
            {
                OnConnection();
            }

            bool isSignedIn = Account.Current.IsSignedIn;
            if (!isSignedIn)
            {
                // Present sign-in BEFORE saving the draft. The window's handle is created here
                // on the calling thread so the sign-in form has an owner to anchor against.
                SaveDraftMainForm signInAnchor = new SaveDraftMainForm();
                // Reading Handle forces the window handle to be created on this thread without
                // showing the form.
                var anchorHandle = signInAnchor.Handle;
                if (PritaToSettings.CurrentUser.AdvancedLogging)
                {
                    Trace.Write("Sign-in owner window created on calling thread, handle=" + anchorHandle.ToInt64());
                }
                LoginManager loginManager = new LoginManager(signInAnchor, signInAnchor, true);

                // Pre-fill the most recently used account (if any).
                string defaultEmail = Account.LastUsedUsername;
                Trace.Write("ShowCompose: prompting for sign-in, LastUsedUsername=" +
                            (string.IsNullOrEmpty(defaultEmail) ? "(none, straight to password form)" : defaultEmail));
                // A false result covers a cancelled or failed sign-in and stops the method before
                // anything is sent to the server.
                isSignedIn = loginManager.DoSignIn(defaultEmail, false, null);
                Trace.Write("ShowCompose: DoSignIn returned " + isSignedIn.ToString());
            }
            
            if (!isSignedIn)
            {
                Trace.WriteLine("ShowCompose: sign-in was not completed, no draft was saved.");
                return false;
            }

            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Setting Compose State via COM...");
            }

            // The lists are passed by reference, so the compose state holds the same lists this
            // object keeps filling.
            var draftComposeState = new DraftComposeState(_unencryptedDraftMessage.Subject, _unencryptedDraftMessage.Body, _recipients, _fileAttachments, _agentName);

            if (PritaToSettings.CurrentUser.AdvancedLogging)
            {
                Trace.Write("Initalize Save Draft Helper via COM...");
            }

            try
            {
                SaveDraftHelper draft = new SaveDraftHelper(draftComposeState);

                bool draftSaved = draft.SaveDraftMessageAndShowInBrowser();
                if (!draftSaved)
                {
                    // The helper logs and shows its own error UI; make the failure explicit
                    // to the caller of the COM method.
                    Trace.WriteLine("ShowCompose: the draft was not saved; reporting failure to the caller.");
                }
                // Every path after sign-in returns a bool and no exception reaches the COM caller.
                return draftSaved;

            }
            // This should do nothing now since the SaveDraftHelper handles errors, but just in case.
            // UnexpectedExceptions return the generic error response.
            catch (FaultException<LicenseFault> ex)
            {
                // A license fault is reported with no owner window, unlike the sign-in form that
                // has one.
                InvalidLicenseHandler.HandleLicenseFault(null, ex.Detail);
                return false;
            }
            catch (Exception ex)
            {
                ErrorHandling.Handle(ex, false);
                return false;
            }
        }
    }
}
