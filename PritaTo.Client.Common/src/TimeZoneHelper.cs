/*
 * Formats the local time zone at a given moment as an abbreviation plus UTC offset. It picks the
 * daylight or the standard name by whether that moment falls in daylight saving time.
 */
namespace PritaTo.Client.Common
{
    using System;

    public class TimeZoneHelper
    {
        /// <summary>
        /// Returns a string like "PST (UTC-08:00)" or "PDT (UTC-07:00)" representing the current time zone.
        /// </summary>
        public static string CurrentTimeZoneWithUtcOffset(DateTime time)
        {
            string utcOffset = FormatTimeSpanAsUtcOffset(TimeZone.CurrentTimeZone.GetUtcOffset(time));
            return AbbreviatedTimeZone(time) + " (UTC" + utcOffset +")";
        }

        private static string AbbreviatedTimeZone(DateTime time)
        {
            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(time))
            {
                return AbbreviateTimeZone(TimeZone.CurrentTimeZone.DaylightName);
            }
            else
            {
                return AbbreviateTimeZone(TimeZone.CurrentTimeZone.StandardName); ;
            }
        }

        private static string AbbreviateTimeZone(string timeZone)
        {
            // Takes the first character of each space-separated word and upper-cases the result,
            // so 'Pacific Standard Time' gives 'PST'.
            string result = "";
            foreach (string part in timeZone.Split(' '))
            {
                result += part[0];
            }
            return result.ToUpperInvariant();
        }

        private static string FormatTimeSpanAsUtcOffset(TimeSpan time)
        {
            // The hh format carries no sign, so one is prepended: -8 hours gives '-08:00' and zero
            // gives '+00:00'.
            return (time < TimeSpan.Zero ? "-" : "+") + time.ToString(@"hh\:mm");
        }
    }
}
