/*
 * Shows the user what a license fault means. Trial expiry and the sends-to-free limit each open a
 * modal in-app browser on a marketing page, with the current username as a query parameter. Any
 * other reason shows the fault's own message in an error box.
 */
using System;
using System.Windows.Forms;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.Faults;
using PritaTo.Client.Common.UI;

namespace PritaTo.Client.Common
{
    public class InvalidLicenseHandler
    {
        /// <summary>
        /// Displays a message to the user for the fault.
        /// </summary>
        /// <param name="fault"></param>
        public static void HandleLicenseFault(IWin32Window owner, LicenseFault fault)
        {
            switch (fault.ReasonCode)
            {
                case InvalidLicenseReason.TrialExpired:
                    ShowTrialExpiredWindow(owner);
                    break;
                case InvalidLicenseReason.SendsToFreeLimitReached:
                    ShowSendsToFreeLimitReachedWindow(owner);
                    break;
                default:
                    MessageBox.Show(owner, fault.ReasonMessage, Branding.Current.ProductNameShort, 
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        private static void ShowTrialExpiredWindow(IWin32Window owner)
        {
            var form = new InAppBrowserForm()
            {
                InitialUrl = GetMarketingBaseUrl() + "/in-app/trial-expired" + GenerateQueryParameters()
            };
            // ShowDialog blocks until the user closes the browser window.
            form.ShowDialog(owner);
        }

        private static void ShowSendsToFreeLimitReachedWindow(IWin32Window owner)
        {
            var form = new InAppBrowserForm()
            {
                InitialUrl = GetMarketingBaseUrl() + "/in-app/guest-limit-reached" + GenerateQueryParameters()
            };
            form.ShowDialog(owner);
        }

        /// <summary>
        /// Lab accounts are sent to the staging site, all others to the live site.
        /// </summary>
        private static string GetMarketingBaseUrl()
        {
            if (Account.IsLab)
                return "https://staging.marketing.example";
            else
                return "https://www.marketing.example";
        }

        private static string GenerateQueryParameters()
        {
            // Escaped so that characters like @ and + stay inside one query value: a+b@c becomes
            // a%2Bb%40c.
            var username = Uri.EscapeDataString(Account.Current.Username);
            return "?username=" + username;
        }
    }
}
