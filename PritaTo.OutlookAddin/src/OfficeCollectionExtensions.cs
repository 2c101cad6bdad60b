/*
 * Turns Outlook's one-based COM collections into .NET sequences by indexing from 1 through Count.
 * Explorers, accounts, stores, inspectors and recipients are lazy iterators that fetch each item
 * only as it is enumerated. Attachments are copied eagerly into a List. The store iterator skips
 * any store whose fetch throws, logging the error once instead of ending the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    internal static class OfficeCollectionExtensions
    {
        public static IEnumerable<Microsoft.Office.Interop.Outlook._Explorer> AsEnumerable(this Microsoft.Office.Interop.Outlook._Explorers col)
        {
            // Count is reread on every pass, so a collection that grows or shrinks during
            // enumeration changes the range.
            for (int i = 1; i <= col.Count; i++)
            {
                yield return col[i];
            }
        }

        public static IEnumerable<Microsoft.Office.Interop.Outlook._Account> AsEnumerable(this Microsoft.Office.Interop.Outlook._Accounts col)
        {
            for (int i = 1; i <= col.Count; i++)
            {
                yield return col[i];
            }
        }

        public static IEnumerable<Microsoft.Office.Interop.Outlook._Store> AsEnumerable(this Microsoft.Office.Interop.Outlook._Stores col)
        {
            for (int i = 1; i <= col.Count; i++)
            {
                Microsoft.Office.Interop.Outlook._Store store;
                // C# forbids yield inside a try that has a catch, so the store is fetched inside
                // the try and yielded after it.
                try
                {
                    store = col[i];
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogOnce(ex, false);
                    continue;
                }
                yield return store;
            }
        }

        public static IEnumerable<Microsoft.Office.Interop.Outlook._Inspector> AsEnumerable(this Microsoft.Office.Interop.Outlook._Inspectors col)
        {
            for (int i = 1; i <= col.Count; i++)
            {
                yield return col[i];
            }
        }

        public static List<Microsoft.Office.Interop.Outlook.Attachment> AsList(this Microsoft.Office.Interop.Outlook.Attachments col)
        {
            // Every attachment is fetched before returning. With three attachments, indexes 1, 2
            // and 3 land at list positions 0, 1 and 2.
            List<Microsoft.Office.Interop.Outlook.Attachment> list = new List<Microsoft.Office.Interop.Outlook.Attachment>();
            for (int i = 1; i <= col.Count; i++)
            {
                list.Add(col[i]);
            }
            return list;
        }

        public static IEnumerable<Microsoft.Office.Interop.Outlook.Recipient> AsEnumerable(this Microsoft.Office.Interop.Outlook.Recipients col)
        {
            for (int i = 1; i <= col.Count; i++)
            {
                yield return col[i];
            }
        }
    }
}
