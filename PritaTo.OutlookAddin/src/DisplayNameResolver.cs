/*
 * Turns a display name or address into an SMTP address through Outlook, and caches each successful
 * result in a dictionary shared by the whole process. A lookup first checks the cache. On a miss
 * it tries to match the name against the mailbox behind each message store, and only if that
 * yields nothing does it fall back to Outlook's own recipient resolution. A store is matched by
 * pulling a mailbox DN out of its raw entry ID bytes and resolving that DN as a recipient. Only
 * results that pass the email validator are cached; anything else raises an ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using PritaTo.Client.Common;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    internal class DisplayNameResolver
    {
        /// <summary>
        /// Keys are the exact input strings compared case-sensitively, so one person given once by
        /// name and once by address takes two entries. The dictionary also serves as the lock
        /// object.
        /// </summary>
        private static Dictionary<string, string> _resolvedNames = new Dictionary<string, string>();
        public static string GetAddressForNameOrAddress(string nameOrAddress)
        {
            // Resolving a name every time could be slow,
            // so cache the result to minimize the performance penalty.
            lock (_resolvedNames)
            {
                string resolvedAddress;
                // A cache hit returns without touching Outlook at all.
                if (_resolvedNames.TryGetValue(nameOrAddress, out resolvedAddress))
                    return resolvedAddress;

                // Store matching returns null both when no store matches and when the scan fails,
                // so either case falls through to ResolveName. If ResolveName throws, the
                // exception leaves this method and the lock statement releases the lock.
                resolvedAddress = GetAddressForMessageStore(nameOrAddress);
                if (string.IsNullOrEmpty(resolvedAddress))
                    resolvedAddress = ResolveName(nameOrAddress);

                // Invalid results are not cached, so a later call with the same input repeats the
                // full resolution.
                if (Client.Common.EmailAddressHelper.IsValidEmailAddress(resolvedAddress))
                {
                    _resolvedNames.Add(nameOrAddress, resolvedAddress);
                    return resolvedAddress;
                }
                else
                {
                    throw new ApplicationException("The name '" + nameOrAddress + "' did not resolve to a valid email address: " + resolvedAddress);
                }
            }
        }

        /// <summary>
        /// One try block wraps the whole loop, so an exception from any store, including the
        /// InvalidDataException raised by entry ID parsing, ends the scan, is logged, and returns
        /// null without checking the remaining stores. Outlook versions below 12 skip the scan
        /// entirely.
        /// </summary>
        private static string GetAddressForMessageStore(string name)
        {
            try
            {
                if (ApplicationWrapper.Current.MajorVersion >= 12)
                {
                    var stores = ApplicationWrapper.Current.Outlook.Session.Stores.AsEnumerable();
                    foreach (Outlook.Store store in stores)
                    {
                        byte[] entryId = (byte[])store.PropertyAccessor.GetProperty(MapiProps.MessageStore.PR_STORE_ENTRYID);
                        // A store whose entry ID property comes back null is skipped.
                        if (entryId != null)
                        {
                            string mailboxDN = GetMailboxDNFromStoreEntryID(entryId);
                            if (!string.IsNullOrEmpty(mailboxDN))
                            {
                                Outlook.Recipient recipient = ApplicationWrapper.Current.Outlook.Session.CreateRecipient(mailboxDN);
                                // Resolve is only called when the recipient is not already
                                // resolved. A DN that will not resolve is logged and the next
                                // store is tried.
                                if (!recipient.Resolved && !recipient.Resolve())
                                {
                                    ErrorHandling.Log("Failed to resolve the Mailbox DN '" + mailboxDN + "' to an email address.", false);
                                    continue;
                                }

                                // The recipient's display name is compared case-insensitively, and
                                // the first matching store wins.
                                if (string.Equals(recipient.Name, name, StringComparison.InvariantCultureIgnoreCase))
                                    return MailItemHelper.GetSmtpAddress(recipient);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                ErrorHandling.Log("Could not get mailbox DN for the message store: " + name + ". " + ex.ToString(), false);
            }

            return null;
        }

        private static string ResolveName(string nameOrAddress)
        {
            // Unlike the store scan, a failure here throws, so the caller gets no address instead
            // of a silent null.
            Outlook.Recipient recipient = ApplicationWrapper.Current.Outlook.Session.CreateRecipient(nameOrAddress);
            if (!recipient.Resolved && !recipient.Resolve())
                throw new ApplicationException("Failed to resolve the name '" + nameOrAddress + "' to an email address.");

            return MailItemHelper.GetSmtpAddress(recipient);
        }

        /// <summary>
        /// Scanning starts at byte 60. The first zero byte at or after that position marks the DN
        /// start, and bytes are then copied until the next zero or the end of the array. If no zero
        /// byte exists from 60 onward, including any entry ID of 60 bytes or fewer, the method
        /// throws.
        /// </summary>
        private static string GetMailboxDNFromStoreEntryID(byte[] entryId)
        {
            int offset = 60;
            int mailboxDNStart = -1;
            for (int i = offset; i < entryId.Length; i++)
            {
                if (entryId[i] == 0)
                {
                    mailboxDNStart = i + 1;
                    break;
                }
            }
            if (mailboxDNStart == -1)
                throw new InvalidDataException("Could not parse entry ID for this data store.");

            string mailboxDN = "";
            for (int i = mailboxDNStart; i < entryId.Length; i++)
            {
                if (entryId[i] == 0)
                    break;

                // Each byte becomes the char with the same code, so the DN is read as single-byte
                // text.
                mailboxDN += ((char)entryId[i]).ToString();
            }

            // For example, if the copied bytes spell "abc", the string has no '=', so null is
            // returned and the caller moves on to the next store.
            if (!mailboxDN.Contains('='))
                return null;
            else
                return mailboxDN;
        }
    }
}
