using Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using stdole;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
using Recipient = Microsoft.Office.Interop.Outlook.Recipient;
using StreamHelper = PritaTo.Client.Common.StreamHelper;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Static helpers that read and write an Outlook mail item's pickup ID, attachment contents,
    /// sender and recipient properties, and that resolve recipients and address entries to SMTP
    /// addresses.
    /// </summary>
    static class MailItemHelper
    {
        #region Pickup ID
        /// <summary>
        /// Group 1 is the run of letters and digits that ends at the first '@' after the header
        /// name. The lazy ".*?" lets any text, such as angle brackets or spaces, come between the
        /// colon and that run.
        /// </summary>
        const string PICKUPID_REGEX = @"X-PritaTo-PickupID:.*?([a-zA-Z0-9]*)@";

        /// <summary>
        /// Gets the sent pickup id.  Handles the restriction against Redemption accessing messages.
        /// </summary>
        /// <param name="mailItem">The mail item.</param>
        /// <returns></returns>
        public static string GetPickupID(_MailItem mailItem)
        {
            // Reads go through the Outlook PropertyAccessor, while SetPickupID writes through the
            // native MAPI accessor, so the two paths differ.
            var accessor = mailItem.PropertyAccessor;

            // the value needs to be saved via accessor.SetProperty.  native interop fails with E_INVALIDARG
            try
            {
                // A missing or unreadable stored value throws, and the empty catch passes control
                // on to the transport header lookup.
                string pickupId = accessor.GetProperty(MapiProps.MailItem.SentPickupID);
                if (pickupId != null) return pickupId;
            }
            catch { }

            // On a message that has no transport headers this call can throw or return null.
            // Either case is treated as a missing header, so the lookup goes on.
            string transportHeaders = null;
            try
            {
                transportHeaders = accessor.GetProperty(MapiProps.MailItem.PR_TRANSPORT_MESSAGE_HEADERS_W);
            }
            catch { }
            var match = transportHeaders == null ? null : Regex.Match(transportHeaders, PICKUPID_REGEX);
            // Failing to find the header is only logged, because the lookup goes on to the legacy
            // .prot attachment.
            if (match == null || !match.Success || match.Groups.Count < 2)
            {
                ErrorHandling.Log("Did not find pickup ID header.", true);
            }
            else
            {
                var pickupId = match.Groups[1].Value;
                if (String.IsNullOrEmpty(pickupId))
                {
                    ErrorHandling.Log("Pickup ID matching group was empty.", true);
                }
                else
                {
                    return pickupId;
                }
            }

            // if empty, the PID header may be missing because the MessageFormat has changed.   Check for the pid in the PROT file.
            // this is only used for legacy upgrades
            {
                // This is the last source that is tried. Null is returned only when the stored
                // property, the header and the .prot file name all give nothing.
                var pickupId = GetPickupIDFromLegacyProtFile(mailItem);
                if (String.IsNullOrEmpty(pickupId))
                {
                    ErrorHandling.Log("Did not find pickup ID in legacy .prot file.", true);
                }
                else
                {
                    return pickupId;
                }
            }

            // no match = reading the property failed
            return null;
        }

        public static void SetPickupID(_MailItem mailItem, string pickupId)
        {
            // This writes through the native MAPI accessor and not through
            // mailItem.PropertyAccessor. That matches the note in GetPickupID that the value must
            // be saved this way.
            var accessor = mailItem.GetNativeMapiPropertyAccessor();
            accessor.SetProperty(MapiProps.MailItem.SentPickupID, pickupId);
        }
        #endregion

        /// <summary>
        /// Gets the attachment data stream.  Stream may be null if Attach Method is cloud.
        /// </summary>
        /// <param name="olAttach">The ol attach.</param>
        /// <param name="tempFiles"></param>
        /// <returns></returns>
        /// <exception cref="System.ComponentModel.Win32Exception"></exception>
        public static Stream GetAttachmentDataStream(Attachment olAttach, TempFileManager tempFiles)
        {
            // The in-memory read is tried first. Only when it returns null is the attachment saved
            // to a temp file and opened from disk.
            var result = InternalGetAttachmentDataStream(olAttach);
            if (result != null)
            {
                return result;
            }
            // The temp file is registered with tempFiles, so it lives as long as that manager
            // allows while the returned FileStream is open.
            return WriteToTempFile(olAttach, tempFiles);

        }

        private static Stream InternalGetAttachmentDataStream(Attachment olAttach)
        {
            // MAPIOBJECT is the raw MAPI attachment that MapiGetAttachmentData reads from.
            IUnknown mapiAttach = (IUnknown)olAttach.MAPIOBJECT;

            int size = olAttach.Size;

            byte[] buffer = new byte[size];

            // When Size reports 0, the buffer starts at 32 KB and grows by 32 KB for each try.
            // Every try allocates a new buffer and reads again from the start.
            if (size == 0)
            {
                int bufferSize = 0;
                int dataRead;
                // size is unknown
                do
                {
                    // For example, 70,000 bytes of data fill the 32,768 and 65,536 byte buffers
                    // exactly and stop on the 98,304 byte buffer with dataRead = 70,000.
                    bufferSize += 32 * 1024;
                    buffer = new byte[bufferSize];

                    int result = MapiNet.MapiGetAttachmentData(mapiAttach, buffer, buffer.Length, out dataRead);

                    if (result != (int)PritaTo.Client.Common.MapiError.MAPI_OK)
                    {
                        ErrorHandling.Log("MapiGetAttachmentData guess failed with code " + result.ToString(), false);
                        return null;
                    }
                }
                while (dataRead == bufferSize); // continue to guess until a read is not equal to the buffer size

                // make sure the full data is read.  Slack from buffer is at the end

                return new MemoryStream(buffer, 0, dataRead, false, true);
            }

            // When the size is known, one read into a buffer of exactly Size bytes is expected to
            // be enough.
            int hr = MapiNet.MapiGetAttachmentData(mapiAttach, buffer, buffer.Length, out var dataBytesRead);

            if (hr != (int)PritaTo.Client.Common.MapiError.MAPI_OK)
            {
                ErrorHandling.Log("MapiGetAttachmentData failed with code " + hr.ToString(), false);
                return null;
            }

            // for the .RIP messages, this is the only time dataRead > buffer.Length
            // not sure why, dataRead is the total read, but the buffer only contains up to the size we passed in
            if (dataBytesRead > buffer.Length)
            {
                ErrorHandling.Log("MapiGetAttachmentData read more than the data in the buffer.  actual = " + dataBytesRead.ToString() + ", expected = " + buffer.Length.ToString(), false);
                return null;
            }


            // The stream is read-only and covers only the bytes actually read. publiclyVisible is
            // true, so GetBuffer works on it.
            return new MemoryStream(buffer, 0, dataBytesRead, false, true);
        }

        /// <summary>
        /// This replaces each character that is invalid in a file name with '_'. Path separators
        /// are included. Null or empty input is returned unchanged.
        /// </summary>
        public static string MakeSafeAttachmentFileName(string attachmentName)
        {

            if (string.IsNullOrEmpty(attachmentName)) return attachmentName;

            var invalidChars = Path.GetInvalidFileNameChars();
            var safeName = attachmentName;
            foreach (var badChar in invalidChars)
            {
                safeName = safeName.Replace(badChar, '_');
            }
            return safeName;
        }

        private static Stream WriteToTempFile(Attachment olAttach, TempFileManager tempFiles)
        {
            // write the attachment to disk
            // this will write the protected attachment
            // it will also handle the cloud attachment swap
            string tempFile = ApplicationWrapper.Current.GetTempFileName(null);

            // SaveAsFile does not required the extension
            olAttach.SaveAsFile(tempFile);

            // The file is registered before it is opened, so cleanup knows about it even if the
            // open fails.
            tempFiles.AddFile(tempFile);
            // open the file for read
            return new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read);


        }
        /// <summary>
        /// Gets the path to a file containing the attachment contents.
        /// </summary>
        /// <param name="olAttach">The ol attach.</param>
        /// <param name="tempFiles"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetAttachmentPath(Attachment olAttach, TempFileManager tempFiles, string extension = null)
        {
            string attachmentPath = null;

            // The attachment's own path is used only when it exists and can be opened. Otherwise
            // the contents are copied to a temp file.
            try // there are cases where this fails
            {
                attachmentPath = olAttach.PathName;
            }
            catch
            {
                attachmentPath = null;
            }

            if (String.IsNullOrEmpty(attachmentPath) || !CanReadFile(attachmentPath))
            {
                // get the attachments to a temp file
                attachmentPath = ApplicationWrapper.Current.GetTempFileName(extension);
                // The file is registered before anything is written, so a failed save still leaves
                // it tracked for cleanup.
                tempFiles.AddFile(attachmentPath);
                try
                {
                    olAttach.SaveAsFile(attachmentPath);
                }
                catch
                {
                    // This is the fallback when SaveAsFile throws. If the in-memory read also
                    // returns null, the copy is given a null source stream.
                    using (var attachmentStream = InternalGetAttachmentDataStream(olAttach))
                    using (var fileStream = new FileStream(attachmentPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        StreamHelper.CopyStream(fileStream, attachmentStream);
                    }
                }
                return attachmentPath;
            }

            return attachmentPath;
        }

        public static bool IsCloudAttachment(Attachment olAttach)
        {
            try
            {
                // An attachment counts as a cloud attachment when PR_ATTACH_METHOD is
                // by-web-reference. A failed property read counts as not cloud.
                if (olAttach.PropertyAccessor.GetProperty(MapiProps.Attachment.PR_ATTACH_METHOD) == (int)MapiNet.AttachMethod.afByWebReference)
                {
                    return true;                    
                }
            }
            catch { }
            return false;
        }

        public static void SetIsOriginatedInOutlookIfNotSet(this _MailItem mailItem, bool value)
        {
            ComposeMessageSettings settings = ComposeMessageSettings.GetForItem(mailItem);
            // Only the first value is kept. Later calls do not overwrite a value that is already
            // set.
            if (!settings.HasOriginatedInOutlookSet)
            {
                settings.OriginatedInOutlook = value;
                ComposeMessageSettings.SetForItem(mailItem, settings);
            }
        }

        public static bool GetIsOriginatedInOutlook(_MailItem mailItem)
        {
            return ComposeMessageSettings.GetForItem(mailItem).OriginatedInOutlook; // false if not set
        }
        private static bool CanReadFile(string path)
        {
            // This checks that the file exists and also that it can be opened for reading.
            // FileShare.ReadWrite lets the open succeed even while Outlook holds the file.
            if (!File.Exists(path)) return false;

            // try to open the file
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region SMTP Address Resolution
        public static string GetSmtpAddress(Recipient olRecip)
        {
            string address = olRecip.Address ?? "";
            // Exchange-style addresses, such as ones containing "/cn=", and values with no '@' are
            // resolved through the address entry. Anything else is returned as it is.
            if (address.IndexOf("/cn=", StringComparison.InvariantCultureIgnoreCase) != -1 ||
                !address.Contains("@"))
            {
                // use the addressentry to resolve the exchange server
                try
                {
                    var resolved = GetSmtpAddressFromAddressEntry(olRecip.Name, olRecip.Address, olRecip.AddressEntry);
                    // A directory entry may resolve to a 32-hex-character mailbox. In that case
                    // the real target address is read from the remote mail user.
                    if (IsObfuscatedExternalContactAddress(resolved))
                    {
                        return ResolveObfuscatedExternalContactAddress(olRecip.AddressEntry);
                    }
                    else
                    {
                        return resolved;
                    }
                }
                catch (Exception e)
                {
                    // fall back to nickname
                    try
                    {
                        // not the same as alias or display name!
                        // can get us to try and send to something like "CT sql06"
                        string email = olRecip.PropertyAccessor.GetProperty(MapiProps.Recipient.PT_NICK_NAME_W);
                        if (EmailAddressHelper.IsValidEmailAddress(email))
                        {
                            return email;
                        }
                        // A bare "throw" inside this nested catch rethrows e, which is the
                        // exception the inner try is handling. That means e2 is e, and the outer
                        // ApplicationException wraps the original error.
                        throw; // rethrow original ex.   if nickname fails to provide a valid email, throw the original ex
                    }
                    catch (Exception e2)
                    {
                        ErrorHandling.LogOnce(e);
                        ErrorHandling.LogOnce(e2);
                        throw new ApplicationException(e.Message, e);
                    }
                }

            }
            return address;
        }

        static string ResolveObfuscatedExternalContactAddress(AddressEntry addressEntry)
        {
            var accessor = new MapiPropertyAccessor(addressEntry.MAPIOBJECT, false);
            var displayType = accessor.GetProperty(MapiProps.Recipient.PR_DISPLAY_TYPE);
            // Only remote mail users carry a target address. Any other display type, a missing
            // address or an invalid address leads to the exception below.
            if (displayType != null && (int)displayType == MapiProps.Recipient.DT_REMOTE_MAILUSER)
            {
                string address = accessor.GetProperty(MapiProps.Recipient.PR_EMS_AB_TARGET_ADDRESS);
                if (!string.IsNullOrEmpty(address))
                {
                    // The "smtp:" prefix is matched after lowercasing, so "SMTP:" is removed too.
                    // The whole address is returned in lower case.
                    string result = address.ToLowerInvariant().Replace("smtp:", "");
                    if (EmailAddressHelper.IsValidEmailAddress(result))
                    {
                        return result;
                    }
                }
            }
            throw new ApplicationException("An external recipient, " + addressEntry.Name + ", could not be resolved to an SMTP address.");
        }

        public static string GetSmtpAddress(AddressEntry addressEntry)
        {
            var smtpAddress = GetSmtpAddressFromAddressEntry(addressEntry.Name, addressEntry.Address, addressEntry);
            if (IsObfuscatedExternalContactAddress(smtpAddress))
            {
                return ResolveObfuscatedExternalContactAddress(addressEntry);
            }
            else
            {
                return smtpAddress;
            }
        }

        /// <summary>
        /// The sources are tried in order: the entry's own SMTP address, the Exchange user's
        /// primary SMTP, PR_SMTP_ADDRESS, the proxy addresses, and then the original address book
        /// entry. A failure at one step is logged once, and the next step is tried.
        /// </summary>
        private static string GetSmtpAddressFromAddressEntry(string displayName, string displayAddress, AddressEntry addressEntry)
        {
            // handle easy case
            try
            {
                if (addressEntry.Type == "SMTP" && EmailAddressHelper.IsValidEmailAddress(addressEntry.Address))
                {
                    return addressEntry.Address;
                }
            }
            catch (Exception e)
            {
                ErrorHandling.LogOnce(e);
            }
            // try to handle exchange directory
            IUnknown mapiEntry;
            try
            {
                string smtpAddress = addressEntry.GetExchangeUser().PrimarySmtpAddress;
                if (EmailAddressHelper.IsValidEmailAddress(smtpAddress))
                {
                    return smtpAddress;
                }
            }
            catch (Exception e)
            {
                ErrorHandling.LogOnce(e);
            }

            try
            {
                var smtpAddress = addressEntry.PropertyAccessor.GetProperty(MapiProps.Recipient.PR_SMTP_ADDRESS);
                if (EmailAddressHelper.IsValidEmailAddress(smtpAddress))
                {
                    return smtpAddress;
                }
            }
            catch (Exception e)
            {
                ErrorHandling.LogOnce(e);
            }

            try
            {
                var address = GetSmtpAddressFromProxyAddresses(addressEntry);
                if (EmailAddressHelper.IsValidEmailAddress(address))
                {
                    return address;
                }
            }
            catch (Exception e)
            {
                ErrorHandling.LogOnce(e);
            }

            // try to get proper exchange entry
            try
            {
                int hr = MapiNet.MapiGetOriginalAddressBookEntry(addressEntry.Session.MAPIOBJECT,
                                                addressEntry.MAPIOBJECT, out mapiEntry);
                if (hr != 0)
                {
                    throw new Win32Exception(hr, "Failed loading original address book entry. " + hr.ToString());
                }
                var accessor = new MapiPropertyAccessor(mapiEntry, false);
                string smtpAddress = accessor.GetProperty(MapiProps.Recipient.PR_SMTP_ADDRESS);
                if (EmailAddressHelper.IsValidEmailAddress(smtpAddress))
                {
                    return smtpAddress;
                }
            }
            catch (Exception e)
            {
                ErrorHandling.LogOnce(e);
            }


            // This is reached only when every source fails or gives an invalid address. The
            // message tells the user how to work around it.
            ApplicationException ex = new ApplicationException("Failed to resolve SMTP address for " + displayName + ".  Try removing the entry and typing the e-mail address manually.  Otherwise, please report this problem to customer support.");
            ErrorHandling.LogOnce(ex, false);
            throw ex;
        }

        static string GetSmtpAddressFromProxyAddresses(AddressEntry addressEntry)
        {

            var value = addressEntry.PropertyAccessor.GetProperty(MapiProps.Recipient.PR_EMS_AB_PROXY_ADDRESSES);
            if (value != null)
            {
                var vals = ((IEnumerable<string>)value).ToArray();
                if (vals.Length == 1)
                {
                    return vals[0].Substring("smtp:".Length);
                }
                // look for a SMTP: value specifically
                foreach (var v in vals)
                {
                    // With several entries, only the uppercase "SMTP:" entry is chosen, because
                    // the match is case-sensitive. Uppercase marks the primary address, and
                    // lowercase "smtp:" aliases are skipped.
                    if (v.StartsWith("SMTP:"))
                    {
                        return v.Substring("smtp:".Length);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This is true only when the local part is exactly 32 hexadecimal digits in either case,
        /// for example "0123456789abcdef0123456789abcdef@x". The domain is not checked.
        /// </summary>
        private static bool IsObfuscatedExternalContactAddress(string smtpAddress)
        {
            if (string.IsNullOrEmpty(smtpAddress))
            {
                return false;
            }

            int atIndex = smtpAddress.IndexOf('@');
            if (atIndex < 0)
            {
                return false;
            }

            // Take the first part up until the @ symbol (the "mailbox")
            string addressPart = smtpAddress.Substring(0, atIndex).ToLowerInvariant();

            // Check if it has exactly 32 characters
            if (addressPart.Length != 32)
            {
                return false;
            }

            if (addressPart.All(c => c >= '0' && c <= '9' || (c >= 'a' && c <= 'f')))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Legacy upgrade

        /// <summary>
        /// The 4.x version of the plugin maked the message content and force the file name to the pickupID.
        /// This is a hack to get the pickup ID from the file name so existing messages can be resealed upon forwarding.
        /// 
        /// 5.x does not modify the content of a message and pickupID is stored in custom header data and mapi props
        /// </summary>
        /// <param name="mailItem"></param>
        /// <returns></returns>
        public static string GetPickupIDFromLegacyProtFile(_MailItem mailItem)
        {
            if (mailItem.Attachments.Count > 0)
            {
                // A failing attachment is logged and skipped. The first ".prot" name wins, and its
                // name without the extension, lowercased, is the pickup ID.
                foreach (Attachment attachment in mailItem.Attachments.AsList())
                {
                    try
                    {
                        string fileName = attachment.FileName.ToLowerInvariant();
                        if (fileName.EndsWith(".prot"))
                        {
                            return Path.GetFileNameWithoutExtension(fileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandling.Log(ex, true);
                        // continue to next attachment
                    }
                }
            }
            return null;
        }
        #endregion



        #region Writing Recipients to MapiProps
        public static void SetSender(_MailItem mailItem, EmailAddress address)
        {
            string formattedName = FormatRecipientForOutlook(address);
            // The recipient is created only to obtain an address book entry ID. When none can be
            // read, the ENTRYID properties are left unset.
            var recipient = ApplicationWrapper.Current.Outlook.Session.CreateRecipient(formattedName);
            byte[] senderEntryID = null;
            try
            {
                // this is failing on RIPs
                senderEntryID = recipient.AddressEntry.PropertyAccessor.GetProperty(MapiProps.AddressEntry.PR_ENTRYID);
            }
            catch (Exception e)
            {
                ErrorHandling.LogOnce(e);
            }

            var accessor = mailItem.GetNativeMapiPropertyAccessor();
            // The sender and sent-representing properties get the same values, so the message
            // shows this address both as the sender and as the one sent on behalf of.
            accessor.SetProperty(MapiProps.MailItem.PR_SENDER_ADDRTYPE_W, "SMTP");
            accessor.SetProperty(MapiProps.MailItem.PR_SENDER_EMAIL_ADDRESS_W, address.Address);
            accessor.SetProperty(MapiProps.MailItem.PR_SENDER_NAME_W, address.Name);

            if (senderEntryID != null)
            {
                accessor.SetProperty(MapiProps.MailItem.PR_SENDER_ENTRYID, senderEntryID);
            }

            accessor.SetProperty(MapiProps.MailItem.PR_SENT_REPRESENTING_ADDRTYPE_W, "SMTP");
            accessor.SetProperty(MapiProps.MailItem.PR_SENT_REPRESENTING_EMAIL_ADDRESS_W, address.Address);
            accessor.SetProperty(MapiProps.MailItem.PR_SENT_REPRESENTING_NAME_W, address.Name);

            if (senderEntryID != null)
            {
                accessor.SetProperty(MapiProps.MailItem.PR_SENT_REPRESENTING_ENTRYID, senderEntryID);
            }
        }

        public static void SetRecips(Recipients olRecipients, List<EmailAddress> list, OlMailRecipientType type)
        {
            // A null list adds nothing. Each entry is added and resolved separately, so a
            // duplicate address is added twice.
            if (list != null)
                foreach (var recip in list)
                {
                    string formattedName = FormatRecipientForOutlook(recip);

                    var recipient = olRecipients.Add(formattedName);
                    recipient.Type = (int)type;
                    // Resolve is called after Type is set, so the resolved recipient keeps the To,
                    // Cc or Bcc type.
                    recipient.Resolve(); // copies recip information to message properties (resolves email addresses?)

                    // there is always an Invalid Entry ID after resolve for Unknown people   
                }
        }

        // assumes address is not null
        private static string FormatRecipientForOutlook(EmailAddress address)
        {
            string formattedName;

            // if this doesn't get formatted correctly outlook will show an error saying the account does not support the selected type of trusted message
            if (!string.IsNullOrEmpty(address.Name) && !string.Equals(address.Name, address.Address, StringComparison.InvariantCultureIgnoreCase))
            {
                var displayName = CleanRecipientName(address.Name);
                formattedName = string.Format("{0} <{1}>", displayName, address.Address);
            }
            else
            {
                formattedName = address.Address;
            }

            return formattedName;
        }

        private static readonly char[] allowsChars = new char[] { ',', '\'', ' ', '.', '-', '_', '@', '&' };
        private static string CleanRecipientName(string displayName)
        {
            // Only letters, digits and the allowed punctuation are kept. Angle brackets, quotes
            // and other characters that could break the "Name <address>" form are removed.
            return String.Join("", displayName.Where(c => Char.IsLetterOrDigit(c) || allowsChars.Contains(c)));
        }

        #endregion
    }


}
