/*
 * Adds an extension that wraps an Outlook post item in a new MapiPropertyAccessor on each call.
 */
using System.Linq.Expressions;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    internal static class OutlookPostItemExtensions
    {
        public static MapiPropertyAccessor GetNativeMapiPropertyAccessor(this Outlook._PostItem postItem)
        {
            return new MapiPropertyAccessor(postItem);
        }
    }
}
