using System;
using System.Collections.Generic;
using System.Linq;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;

using User = PritaTo.Client.Common.DataContracts.User;


namespace PritaTo.Client.Common
{
    public static class StringFormatters
    {
        #region TimeSpans

        /// <summary>
        /// Inventory of the generated markup that our data contracts produce when serialized.
        /// </summary>
        private static Dictionary<Type, Tuple<string, string, string, string>> s_rootMarkup =
            new Dictionary<Type, Tuple<string, string, string, string>>();

        
        #endregion

        /// <summary>
        /// Converts a timespan to a human-readable string.
        /// Example:
        /// time_span  = 2940 minutes (2 days, 1 hour, 0 minutes)
        /// usePlural  = true : return "2 days 1 hour"
        /// usePlural  = false: return "2 day 1 hour"
        /// roundToDay = true : return "2 days"
        /// The purpose is to produce messages such as 'The password will expire in X days.'
        /// which will display a consistent output.
        /// </summary>
        public static string DisplayTimeSpan(TimeSpan option, bool usePlural = true, bool roundToDay = false)
        {
            // Under a minute returns early, so all later parts have at least one minute.
            if (option.TotalSeconds < 60)
                return "less than 1 minute";
            

            else if (roundToDay && option > TimeSpan.FromHours(23))
                option = TimeSpan.FromDays((int)Math.Round(option.TotalDays));

            List<string> parts = new List<string>();

            // Years are 365-day blocks with no leap days; 400 days gives 1 year 35 days.
            int years = (int)Math.Floor(option.TotalDays / 365);
            int days  = option.Days - (years * 365);
            if (days < 0)
                days = 0;

            int hours   = option.Hours;
            int minutes = option.Minutes;

            if (years == 1)
                parts.Add("1 year");
            else if (years != 0)
                parts.Add(string.Format("{0} years", years));

            if (days == 1)
                parts.Add("1 day");
            else if (days != 0)
                parts.Add(string.Format("{0} days", days));

            if (hours == 1)
                parts.Add("1 hour");
            else if (hours != 0)
                parts.Add(string.Format("{0} hours", hours));

            if (minutes == 1)
                parts.Add("1 minute");
            else if (minutes != 0)
                parts.Add(string.Format("{0} minutes", minutes));

            if (!usePlural)
            {
                // Dropping a trailing 's' turns "2 days" into "2 day"; singular parts have no 's'
                // and stay as they are.
                for (int i = 0; i < parts.Count; ++i)
                {
                    var s = parts[i];
                    if (s.Last() == 's')
                        parts[i] = s.Substring(0, s.Length - 1);
                }
            }

            return string.Join(" ", parts.ToArray());
        }

        /// <summary>
        /// Converts a UTC DateTime into a long date and short time in the given time zone, optionally on two lines.
        /// The zone's UTC offset is appended when it is not the local time zone.
        /// </summary>
        public static string DisplayLongDateTime(DateTime utcTime, TimeZoneInfo tz, bool multiLine = false)
        {
            // utcTime is taken as UTC; a local-kind value makes ConvertTime throw.
            DateTime timeInTz = TimeZoneInfo.ConvertTime(utcTime, TimeZoneInfo.Utc, tz);
            string output = timeInTz.ToLongDateString();

            if (multiLine)
                output += "\n";

            output += " " + timeInTz.ToShortTimeString();
            // The offset is the zone's base offset and ignores daylight saving; UTC+5:30 shows
            // "5.50".
            if (tz != TimeZoneInfo.Local)
                output += " " + tz.BaseUtcOffset.TotalHours.ToString("f");

            return output;
        }

        /// <summary>
        /// Converts a UTC DateTime into a short date and short time in the given time zone, optionally on two lines.
        /// The zone's UTC offset is appended when it is not the local time zone.
        /// </summary>
        public static string DisplayShortDateTime(DateTime utcTime, TimeZoneInfo tz, bool multiLine = false)
        {
            DateTime timeInTz = TimeZoneInfo.ConvertTime(utcTime, TimeZoneInfo.Utc, tz);
            string output = timeInTz.ToShortDateString();

            if (multiLine)
                output += "\n";

            output += " " + timeInTz.ToShortTimeString();
            if (tz != TimeZoneInfo.Local)
                output += " " + tz.BaseUtcOffset.TotalHours.ToString("f");

            return output;
        }

        /// <summary>
        /// Encodes an item to be used in a url path. The escaped string has its % symbols replaced with '.' symbols.
        /// </summary>
        public static string UrlMyPathEncode(string raw)
        {
            // Raw dots are escaped as "%2E" first, so every '.' in the output stands for a '%'.
            return Uri.EscapeUriString(raw).Replace(".", "%2E").Replace("%", ".");
        }

        /// <summary>
        /// Decodes an item encoded by UrlMyPathEncode, turning '.' symbols back into % before unescaping.
        /// </summary>
        public static string UrlMyPathDecode(string encoded)
        {
            // Every '.' becomes '%', so input must come from UrlMyPathEncode.
            return Uri.UnescapeDataString(encoded.Replace(".", "%"));
        }

        /// <summary>
        /// Serialize a data contract object into an XML string
        /// </summary>
        public static string SerializeDataContract(object obj, bool removeRootMarkup, bool prettyFormat = false)
        {
            if (obj == null)
                return "";

            var type = obj.GetType();
            var ser = new System.Runtime.Serialization.DataContractSerializer(type);
            var ms = new MemoryStream();
            string xml;
            if (prettyFormat) {
                var settings = new System.Xml.XmlWriterSettings() { Indent = true, OmitXmlDeclaration = removeRootMarkup };
                var xw = System.Xml.XmlWriter.Create(ms, settings);
                ser.WriteObject(xw, obj);
                xw.Flush();
            } else {
                ser.WriteObject(ms, obj);
            }
            // Rewound so the reader starts from the beginning of the written XML.
            ms.Seek(0, SeekOrigin.Begin);

            xml  = new StreamReader(ms).ReadToEnd();

            if (removeRootMarkup)
            {
                var tuple = DiscoverRootMarkup(type);
                var start = tuple.Item1;
                var end   = tuple.Item2;

                // XML equal to the null-value or empty-object form means nothing to keep, so the
                // result is empty.
                if (String.Equals(xml, tuple.Item3))
                {
                    // There is  no data in this object. (empty string!).
                    xml = "";
                }
                else if (String.Equals(xml, tuple.Item4))
                {
                    // There is no data in this object. (empty tag!).
                    xml = "";
                }
                else
                {
                    // Remove it.
                    xml = xml.Substring(start.Length, xml.Length - start.Length - end.Length);
                }
            }

            return xml;
        }

        /// <summary>
        /// Deserialize a data contract object from an XML string
        /// </summary>
        /// <param name="xml">The XML, with or without root markup.</param>
        /// <param name="rootMarkupMissing">true if there is no root markup.</param>
        public static T DeserializeDataContract<T>(string xml, bool rootMarkupMissing)
        {
            object ret = DeserializeDataContract(xml, typeof(T), rootMarkupMissing);
            return (T)ret;
        }

        /// <summary>
        /// Deserialize a data contract object from an XML string, with the type specified at call time.
        /// </summary>
        /// <param name="xml">The XML, with or without root markup.</param>
        /// <param name="rootMarkupMissing">true if there is no root markup.</param>
        public static object DeserializeDataContract(string xml, Type type, bool rootMarkupMissing)
        {
            // An empty string yields the type's default value.
            if (string.IsNullOrEmpty(xml))
            {
                // Empty input gives null for reference types and a zeroed instance for value
                // types.
                return DefaultValueForType(type);
            }

            if (rootMarkupMissing)
            {
                var tuple = DiscoverRootMarkup(type);
                var start = tuple.Item1;
                var end   = tuple.Item2;

                // Rewraps the body with the same tags SerializeDataContract stripped.
                xml = start + xml + end;
            }

            DataContractSerializer ser = new DataContractSerializer(type);
            return ser.ReadObject(XmlReader.Create(new StringReader(xml)));
        }

        /// <summary>
        /// Default "empty" object instance for the given type (to be used when deserializing empty strings from xml).
        /// </summary>
        private static object DefaultValueForType(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Determine the empty serialization mark-up for our data contract objects, to be used when serializing partial objects.
        /// </summary>
        private static System.Tuple<string, string, string, string> DiscoverRootMarkup(Type t)
        {
            // The lock also covers the nested SerializeDataContract calls made while discovering.
            lock (s_rootMarkup)
            {
                Tuple<string, string, string, string> tuple;
                if (!s_rootMarkup.TryGetValue(t, out tuple))
                {
                    // Construct a dummy string markup, to be varied in a subsequent test.
                    object obj;
                    if (t == typeof(string))
                    {
                        obj = "foobar";
                    }
                    else
                    {
                        // An uninitialized object runs no constructor, so all members hold default
                        // values.
                        obj = FormatterServices.GetUninitializedObject(t);
                    }
                    string rawXml = SerializeDataContract(obj, false, false);
                    string emptyXml;

                    // A self-closing root tag has no separate start and end, so one member is set
                    // to force a full element.
                    if (rawXml.EndsWith("/>"))
                    {
                        // Initialize the dummy object to make the parsing algorithm work below.
                        emptyXml = rawXml;
                        // Find the first and last attributes that will emit any xml.
                        var propInfos = t.GetProperties();
                        foreach (var pi in propInfos)
                        {
                            var dma = (DataMemberAttribute)pi.GetCustomAttributes(typeof(DataMemberAttribute), true).FirstOrDefault();
                            if (dma != null)
                            {
                                // Check to see if this gets transmitted normally, we stop looking at this point.
                                if (dma.EmitDefaultValue)
                                {
                                    break;
                                }
                                else
                                {
                                    // Nope, set it to something non-default.
                                    if (pi.PropertyType == typeof(string))
                                    {
                                        pi.GetSetMethod().Invoke(obj, new object[] { "barfoo" });
                                        break;
                                    }
                                    else if (!pi.PropertyType.IsValueType)
                                    {
                                        // Child type instance.
                                        var propObj = Activator.CreateInstance(pi.PropertyType);
                                        pi.GetSetMethod().Invoke(obj, new object[] { propObj });
                                        break;
                                    }
                                    else if (pi.PropertyType == typeof(Int32))
                                    {
                                        pi.GetSetMethod().Invoke(obj, new object[] { 1 });
                                        break;
                                    }
                                    else if (pi.PropertyType == typeof(bool))
                                    {
                                        pi.GetSetMethod().Invoke(obj, new object[] { true });
                                        break;
                                    }
                                    else if (pi.PropertyType == typeof(TimeSpan))
                                    {
                                        pi.GetSetMethod().Invoke(obj, new object[] { System.TimeSpan.FromDays(1) });
                                        break;
                                    }
                                }
                            }
                        }

                        rawXml = SerializeDataContract(obj, false, false);
                        // Still self-closing means no supported member type could be set.
                        if (rawXml.EndsWith("/>"))
                        {
                            // In case we can't ever figure out a suitable value
                            throw new InvalidOperationException("Could not determine root markup for type " + t.ToString());
                        }
                    }
                    else
                    {
                        emptyXml = null;
                    }

                    // Parse the representative root markup from the raw tag-set.
                    var re = new Regex("<.*?>");
                    var rm = re.Matches(rawXml);
                    string start = null, end = null;
                    if (rm.Count >= 1)
                    {
                        start = rm[0].Value;
                    }
                    else
                    {
                        start = "";
                    }
                    if (rm.Count >= 2)
                    {
                        end = rm[rm.Count - 1].Value;
                    }
                    else
                    {
                        end = "";
                    }
                    if (t == typeof(string))
                    {
                        obj = "";
                    }
                    else
                    {
                        obj = null;
                    }
                    // For reference types this serializes null and yields ""; for strings it
                    // yields the empty-string element.
                    string nullValueXml = SerializeDataContract(obj, false, false);
                    tuple = Tuple.Create(start, end, nullValueXml, emptyXml);
                    s_rootMarkup[t] = tuple;
                }
                return tuple;
            }
        }

        /// <summary>
        /// Serialize an object into an XML string
        /// </summary>
        public static string SerializeXml(object obj)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the xsi and xsd declarations
            // being written.
            namespaces.Add("", "");
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            StringBuilder builder = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = false
            };
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                serializer.Serialize(writer, obj, namespaces);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Deserialize an object from an XML string
        /// </summary>
        public static T DeserializeXml<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();

            using (XmlReader reader = XmlReader.Create(new StringReader(xml), xmlReaderSettings))
            {
                
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Formats a user as "display name &lt;email address&gt;", or just the email address
        /// when there is no distinct display name.
        /// </summary>
        public static string DisplayNameAndAddress(this User user)
        {
            string ans;
            // Case-insensitive, so a display name equal to the address apart from case is left
            // out.
            if (!string.IsNullOrEmpty(user.DisplayName) && !string.Equals(user.DisplayName, user.EmailAddress, StringComparison.InvariantCultureIgnoreCase))
                ans = user.DisplayName + " <" + user.EmailAddress + ">";
            else
                ans = user.EmailAddress;
            return ans;
        }

        /// <summary>
        /// Formats a recipient as "display name &lt;email address&gt;", or just the email address
        /// when there is no distinct display name.
        /// </summary>
        public static string DisplayNameAndAddress(this Recipient user)
        {
            string ans;
            if (!string.IsNullOrEmpty(user.DisplayName) && !string.Equals(user.DisplayName, user.EmailAddress, StringComparison.InvariantCultureIgnoreCase))
                ans = user.DisplayName + " <" + user.EmailAddress + ">";
            else
                ans = user.EmailAddress;
            return ans;
        }

        /// <summary>
        /// Returns a string representation of a file size, with B, KB, MB or GB formatting
        /// </summary>
        /// <param name="bytes">The number of bytes</param>
        public static string DisplayFileSize(long bytes)
        {
            // Below 1 MB the KB figure truncates; 1536 bytes shows "1 KB".
            if (bytes < 1024)
                return bytes.ToString() + " B";
            if (bytes < 1024 * 1024)
                return (bytes / 1024).ToString()+ " KB";
            if (bytes < 1024 * 1024 * 1024)
                return (bytes / 1024 / 1024.0).ToString("0.#") + " MB";

            // Integer division first, so whole MB are dropped before the fraction; 1.5 GB shows
            // "1.5", 1 GB plus 5 MB shows "1".
            double bytesGb = bytes / 1024 / 1024 / 1024.0;
            return bytesGb.ToString("0.##") + " GB";
        }

        /// <summary>
        /// Formats a phone number nicely with country code
        /// </summary>
        /// <param name="phone">The phone number</param>
        /// <returns>A string with formated phone number or empty string</returns>
        public static string FormatPhoneNumber(PhoneNumber phone)
        {
            if (string.IsNullOrEmpty(phone.CountryCode) && string.IsNullOrEmpty(phone.Number))
                return string.Empty;

            // A country code alone gives nothing to show.
            if (string.IsNullOrEmpty(phone.Number))
                return string.Empty;

            string numberStr;
            if (phone.CountryCode == "1" && phone.Number.Length == 10)
            {
                StringBuilder sb = new StringBuilder(phone.Number);
                // Insertions run right to left so earlier positions stay valid; "5551234567"
                // becomes "(555) 123-4567".
                sb.Insert(6, "-");
                sb.Insert(3, " ");
                sb.Insert(3, ")");
                sb.Insert(0, "(");
                numberStr = sb.ToString();
            }
            else if (string.IsNullOrEmpty(phone.CountryCode))
            {
                numberStr = phone.Number;
            }
            else
            {
                numberStr = "+" + phone.CountryCode + phone.Number;
            }

            if (!string.IsNullOrEmpty(phone.Extension))
                numberStr += " x" + phone.Extension;

            return numberStr;
        }
        
        /// <summary>
        /// Returns a string containing the original message formatted for forwarding or replying.
        /// </summary>
        public static string FormatQuotedMessage(Message origMessage, string body)
        {
            Recipient[] toRecipients = origMessage.Recipients.Where(r => r.RecipientType == RecipientType.To).ToArray();
            Recipient[] ccRecipients = origMessage.Recipients.Where(r => r.RecipientType == RecipientType.Cc).ToArray();

            // A null or empty body falls back to the original body.
            if (string.IsNullOrEmpty(body))
                body = origMessage.Body;
            
            if (origMessage.BodyFormat == ContentFormat.Html)
            {
                // Format the header.
                string preHeader = "<p>&nbsp;</p><p>&nbsp;</p><div style=\"border-top: solid 1px #AAAAAA;\">";
                // Each header value is HTML-encoded, as names and subjects may hold markup
                // characters.
                preHeader += "<strong>From:</strong> " + AntiXssClientProfile.HtmlEncode(origMessage.From.DisplayNameAndAddress()) + "<br/>";

                if (toRecipients.Length != 0)
                    preHeader += "<strong>To:</strong> " + AntiXssClientProfile.HtmlEncode(string.Join(", ", toRecipients.Select(r => r.DisplayNameAndAddress()).ToArray())) + "<br/>";

                if (ccRecipients.Length != 0)
                    preHeader += "<strong>Cc:</strong> " + AntiXssClientProfile.HtmlEncode(string.Join(", ", ccRecipients.Select(r => r.DisplayNameAndAddress()).ToArray())) + "<br/>";

                if (origMessage.Sent.HasValue)
                    preHeader += "<strong>Sent:</strong> " + AntiXssClientProfile.HtmlEncode(DisplayLongDateTime(origMessage.Sent.Value, TimeZoneInfo.Local)) + "<br/>";

                preHeader += "<strong>Subject:</strong> " + AntiXssClientProfile.HtmlEncode(origMessage.Subject) + "</div><br/>";

                // The header goes at the top of the body, before the quoted HTML.
                string html = HtmlAgility.InsertInTopOfBody(preHeader, body);
                html = HtmlAgility.InsertStyle("body { font-family: Tahoma, sans-serif; font-size: 10pt; } p { margin: 0; }", html);
                return html;
            }
            else
            {
                string text = "\n\n\n-----------Original Message-----------\n";
                if (toRecipients.Length != 0)
                    text += "To: " + string.Join(", ", toRecipients.Select(r => r.DisplayNameAndAddress()).ToArray()) + "\n";
                if (ccRecipients.Length != 0)
                    text += "Cc: " + string.Join(", ", ccRecipients.Select(r => r.DisplayNameAndAddress()).ToArray()) + "\n"; 
                if (origMessage.Sent.HasValue)
                    text += "Sent: " + DisplayLongDateTime(origMessage.Sent.Value, TimeZoneInfo.Local) + "\n";
                
                text += "Subject: " + origMessage.Subject + "\n";
                return text + body;
            }
        }

        /// <summary>
        /// A generic means of converting strings to various other types.
        /// </summary>
        public static T ConvertStringTo<T>(string val, T defaultValue)
        {
            var type = typeof(T);

            if (string.IsNullOrEmpty(val))
            {
                return defaultValue;
            }
            else if (type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(Int64))
            {
                // Convert.ChangeType uses the current culture and throws on bad input; only the
                // Parse path below falls back to the default.
                return (T)Convert.ChangeType(val, type);
            }
            else if (type.IsEnum)
            {
                return (T)Enum.Parse(type, val);
            }
            else
            {
                try
                {
                    dynamic wrapper = new StaticMembersDynamicWrapper(type);
                    // Calls a public static Parse(string) found by runtime type; any failure
                    // yields the default.
                    return (T)wrapper.Parse(val);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

    }
}
