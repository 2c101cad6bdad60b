using System;

using PritaTo.Client.Common;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.API;

namespace PritaTo.Windows.Client
{
    /// <summary>
    /// This class is responsible for processing a Mailto link and showing a compose form
    /// </summary>
    internal static class MailToHandler
    {
        /// <summary>
        /// The draft is static and shared, so recipients and fields added by one Compose call stay
        /// on it for any later call in the same process.
        /// </summary>
        private static DraftMessage _draft = new DraftMessage();

        /// <summary>
        /// Opens a compose form by using the mailto link specified
        /// </summary>
        /// <param name="mailToUrl"></param>
        public static void Compose(string mailToUrl)
        {
            BuildDraftMessage(mailToUrl);
            _draft.SetAgentName(PritaToClientWrapper.ClientUserAgent);
            _draft.ShowCompose();
        }

        /// <summary>
        /// Builds a draft message that will be used in the call to ShowCompose
        /// </summary>
        /// <param name="mailToUrl"></param>
        private static void BuildDraftMessage(string mailToUrl)
        {
            if (string.IsNullOrEmpty(mailToUrl))
                return;

            // Each part is decoded only after splitting, so an encoded '?', '&' or ',' inside a
            // value stays part of that value.
            int headerStartIndex = mailToUrl.IndexOf('?');

            if (headerStartIndex < 0)
            {
                ProcessTo(mailToUrl);
                return;
            }

            ProcessTo(mailToUrl.Substring(0, headerStartIndex));

            // A trailing '?' with nothing after it adds no headers.
            if (mailToUrl.Length > headerStartIndex + 1)
            {
                ProcessHeaders(mailToUrl.Substring(headerStartIndex + 1));
            }
        }

        /// <summary>
        /// Process the To part of a mailTo link and populates the recipients list in the draft message
        /// </summary>
        /// <param name="to"></param>
        private static void ProcessTo(string to)
        {
            // string the starting mailto:
            const string strStartingString = "mailto:";

            // The prefix check is case sensitive, so "MAILTO:" stays in the recipient text.
            if (to.StartsWith(strStartingString))
            {
                to = to.Substring(strStartingString.Length);
            }

            AddRecipientsToDraftMessage(to, RecipientType.To);
        }

        /// <summary>
        /// Adds recipients to draft mesage by splitting the comma delimited string and adding each to the draft message
        /// </summary>
        /// <param name="recipients"></param>
        /// <param name="type"></param>
        private static void AddRecipientsToDraftMessage(string recipients, RecipientType type)
        {
            foreach (string recipient in recipients.Split(','))
            {
                if (!string.IsNullOrEmpty(recipient))
                {
                    _draft.AddRecipient(Uri.UnescapeDataString(recipient), (int)type);
                }
            }
        }

        /// <summary>
        /// Process mailto link headers matches them to a draft message parameter
        /// </summary>
        /// <param name="headers"></param>
        private static void ProcessHeaders(string headers)
        {
            // Process "key=value" blocks
            foreach (string block in headers.Split('&'))
            {
                int indexOfEquals = block.IndexOf('=');
                // A block with no '=' or starting with '=' has no key and is ignored.
                if (indexOfEquals > 0)
                {
                    string key = block.Substring(0, indexOfEquals);
                    // Only the first '=' splits, so a value may itself contain '='.
                    string value = block.Substring(indexOfEquals + 1);
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        PopulateDraftMessageValues(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a a mailto key value and adds it to the appropriate place in the draft message
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private static void PopulateDraftMessageValues(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Keys match case-insensitively; unknown keys are ignored, and a repeated subject or
            // body is overwritten by the later one.
            switch (Uri.UnescapeDataString(key).ToLower())
            {
                case "to":
                    AddRecipientsToDraftMessage(value, RecipientType.To);
                    break;
                case "cc":
                    AddRecipientsToDraftMessage(value, RecipientType.Cc);
                    break;
                case "bcc":
                    AddRecipientsToDraftMessage(value, RecipientType.Bcc);
                    break;
                case "subject":
                    _draft.SetSubject(Uri.UnescapeDataString(value));
                    break;
                case "body":
                    _draft.SetBody(Uri.UnescapeDataString(value));
                    break;
            }
        }
    }
}
