using System.Net;

namespace PritaTo.Client.Common
{
    public static class AntiXssClientProfile
    {
        /// <summary>
        /// Encodes text for use as HTML element content; null stays null.
        /// </summary>
        public static string HtmlEncode(string text)
        {
            return WebUtility.HtmlEncode(text);
        }
    }
}
