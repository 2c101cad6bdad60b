using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Recognises plain SMTP addresses such as "name@example.com".
    /// </summary>
    public static class EmailAddressHelper
    {
        private const string AddressPattern = @"[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)+";

        private static readonly Regex s_address = new Regex(AddressPattern);
        private static readonly Regex s_wholeAddress = new Regex("^" + AddressPattern + "$");

        public static bool IsValidEmailAddress(string address)
        {
            return !string.IsNullOrEmpty(address) && s_wholeAddress.IsMatch(address);
        }

        /// <summary>
        /// The addresses found in a text such as "Jane Doe (jane@example.com)", in order.
        /// </summary>
        public static IEnumerable<string> ParseEmailAddresses(string text)
        {
            if (string.IsNullOrEmpty(text))
                return Enumerable.Empty<string>();
            return s_address.Matches(text).Cast<Match>().Select(m => m.Value);
        }
    }
}
