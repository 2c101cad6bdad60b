using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// XML serialization as extension methods, over StringFormatters.
    /// </summary>
    internal static class XmlExtensions
    {
        public static string SerializeXml(this object obj)
        {
            return StringFormatters.SerializeXml(obj);
        }

        public static T DeserializeXml<T>(this string xml)
        {
            return StringFormatters.DeserializeXml<T>(xml);
        }
    }
}
