/*
 * Works out a usable SMTP address for an Outlook account. Exchange, IMAP, POP3 and EAS accounts
 * try three sources in turn: the account's SmtpAddress, then the first address parsed from its
 * DisplayName, then CurrentUser.Address. The first source that yields a value wins. Each failed
 * source is logged through ErrorHandling.LogOnce, and the method returns null if all three fail.
 * Every other account type is logged and returns null straight away.
 */
using System;
using System.Linq;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    internal static class AccountExtensions
    {
        public static string GetSmtpAddress(this Microsoft.Office.Interop.Outlook._Account a)
        {
            switch (a.AccountType)
            {
                case Microsoft.Office.Interop.Outlook.OlAccountType.olExchange:
                case Microsoft.Office.Interop.Outlook.OlAccountType.olImap:
                case Microsoft.Office.Interop.Outlook.OlAccountType.olPop3:
                case Microsoft.Office.Interop.Outlook.OlAccountType.olEas:
                    try
                    {
                        // A value counts as an address only if it contains "@". A non-empty value
                        // without it is logged and the next source is tried.
                        if (!string.IsNullOrEmpty(a.SmtpAddress) && a.SmtpAddress.Contains("@"))
                            return a.SmtpAddress;

                        ErrorHandling.LogOnce("SmtpAddress did not return an email address.  It returned " + a.SmtpAddress, false);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandling.LogOnce("Error getting SmtpAddress: " + ex.Message, false);
                    }

                    try
                    {
                        // Only the first parsed address is used, and it is not checked for "@". A
                        // parse exception falls through to the CurrentUser source.
                        var addr = EmailAddressHelper.ParseEmailAddresses(a.DisplayName).FirstOrDefault();
                        if (!string.IsNullOrEmpty(addr))
                            return addr;
                    }
                    catch (Exception)
                    {
                        ErrorHandling.LogOnce("DisplayName also does not have an email address.  It returned " + a.DisplayName, false);
                    }

                    try
                    {
                        // A null CurrentUser skips the check without logging and goes on to the
                        // final "Unable to determine" log.
                        var cu = a.CurrentUser;
                        if (cu != null)
                        {
                            if (!string.IsNullOrEmpty(cu.Address) && cu.Address.Contains("@"))
                                return cu.Address;

                            ErrorHandling.LogOnce("CurrentUser.Address did not return an email address.", false);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandling.LogOnce("Error geting CurrentUser.Address: " + ex.Message, false);
                    }

                    ErrorHandling.LogOnce("Unable to determine smtp address.", false);
                    return null;

                // Account types not listed above are never given an address, so UpdateUsernames
                // skips them.
                default:
                    ErrorHandling.LogOnce("Ignoring account with type " + a.AccountType, false);
                    return null;
            }
        }
    }
}
