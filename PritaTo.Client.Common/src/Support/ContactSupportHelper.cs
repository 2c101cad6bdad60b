/*
 * Composes a draft addressed to support, optionally attaching the client log file, and hands it to
 * SaveDraftHelper once the account is signed in. If nobody is signed in, a sign-in attempt with
 * the last used username runs first, and nothing further happens unless it succeeds. License
 * faults from saving go to the license handler; other exceptions from saving go to the general
 * error handler.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.Client.Common.UI;

namespace PritaTo.Client.Common.Support
{
    public class ContactSupportHelper
    {
        public ContactSupportHelper()
        {
        }

        private static Recipient CreateSupportRecipient()
        {
            return new Recipient()
            {
                EmailAddress = "support@vendor.example",
                RecipientType = RecipientType.To
            };
        }

        public static void ComposeDraftToSupport(bool attachLogFile = false)
        {
            bool signedIn = Account.Current.IsSignedIn;
            if (!signedIn)
            {
                SaveDraftMainForm signInForm = new SaveDraftMainForm();
                LoginManager signInLoginManager = new LoginManager(signInForm, signInForm, false);
                // signedIn is overwritten with the attempt's result, so the check below covers
                // both the already-signed-in and the newly-signed-in paths.
                signedIn = signInLoginManager.DoSignIn(Account.LastUsedUsername, false, null);
            }

            if (signedIn)
            {
                List<string> attachmentFilePaths = new List<string>();
                // Without this flag the attachment list stays empty.
                if (attachLogFile)
                {
                    attachmentFilePaths.Add(ErrorHandling.LogFilePath);
                }

                List<Recipient> recipients = new List<Recipient>();
                recipients.Add(CreateSupportRecipient());

                // The recipient list always holds exactly one entry, the support recipient built
                // above.
                DraftComposeState state = new DraftComposeState(string.Empty, string.Empty, recipients, attachmentFilePaths, "Windows Client");

                try
                {
                    // this will save the draft to the user's drafts folder
                    // and launch the browser to the webmail draft preview URL
                    // (and throw an exception if there is a branding licensing issue)
                    SaveDraftHelper helper = new SaveDraftHelper(state);
                    helper.SaveDraftMessageAndShowInBrowser();
                }
                catch (FaultException<LicenseFault> licenseFault)
                {
                    // A license fault is itself an Exception, so this catch must stay ahead of the
                    // general one or it would reach ErrorHandling instead.
                    InvalidLicenseHandler.HandleLicenseFault(null, licenseFault.Detail);
                }
                catch (Exception ex)
                {
                    ErrorHandling.Handle(ex, false);
                }
            }
        }
    }
}
