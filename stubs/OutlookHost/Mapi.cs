// Stand-in for Outlook's MAPI store: the in-memory Outlook keeps the MAPI properties of its
// objects in MapiNet64.dll (stubs/native/mapinet.c), the library the add-in loads, keyed by
// each object's MAPIOBJECT, so both see the same properties; binary values, which that library
// cannot hand back, are kept on the object. It also raises the store's new-mail notification.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using PritaTo.Client.Common;

namespace PritaTo.Stubs.OutlookHost
{
    /// <summary>
    /// The MAPI object behind an Outlook object (its MAPIOBJECT); its COM identity keys the
    /// properties.
    /// </summary>
    public class MapiObject : stdole.IUnknown
    {
        public readonly Dictionary<uint, byte[]> BinaryProperties = new Dictionary<uint, byte[]>();
    }

    static class Mapi
    {
        const uint PT_LONG = 0x0003, PT_BOOLEAN = 0x000B, PT_UNICODE = 0x001F, PT_SYSTIME = 0x0040, PT_BINARY = 0x0102;
        public const uint PR_TRANSPORT_MESSAGE_HEADERS_W = 0x007D001F;
        public const uint PR_ATTACH_DATA_BIN = 0x37010102;
        public const uint PR_MAX_SUBMIT_MESSAGE_SIZE = 0x666D0003;
        public const uint PR_SENDER_NAME_W = 0x0C1A001F;
        public const uint PR_CLIENT_SUBMIT_TIME = 0x00390040;
        public const uint PR_SENDER_EMAIL_ADDRESS_W = 0x0C1F001F;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        delegate int GetOnePropDelegate(stdole.IUnknown obj, uint tag, out uint type, out long value, StringBuilder text, int capacity, out int needed);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        delegate int SetStringDelegate(stdole.IUnknown obj, uint tag, string value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SetIntDelegate(stdole.IUnknown obj, uint tag, int value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SetSysTimeDelegate(stdole.IUnknown obj, uint tag, long value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SetBinaryDelegate(stdole.IUnknown obj, uint tag, byte[] value, int length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int DeletePropDelegate(stdole.IUnknown obj, uint tag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        delegate int GetIDFromNameDelegate(stdole.IUnknown obj, byte[] guid, string name, uint type, out uint tag);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        delegate int NotifyNewMailDelegate(stdole.IUnknown store, string entryId, string parentId);

        static IntPtr _module;

        /// <summary>
        /// The MapiNet64.dll the add-in loaded (a copy of its own), which it loads on first use.
        /// </summary>
        static T Export<T>(string name) where T : class
        {
            if (_module == IntPtr.Zero)
                _module = (IntPtr)Type.GetType("PritaTo.OutlookAddin.MapiNet, PritaTo.OutlookAddin").GetProperty("hMapiNetDll", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return Marshal.GetDelegateForFunctionPointer(Win32.GetProcAddress(_module, name), typeof(T)) as T;
        }

        /// <summary>
        /// The tag of a property schema name: ".../proptag/0x0037001F", or a named property
        /// ".../string/{guid}/name" or ".../id/{guid}/0x8514000B" resolved as the add-in does.
        /// </summary>
        static uint Tag(MapiObject obj, string schemaName, uint type)
        {
            var parts = schemaName.Substring("http://schemas.microsoft.com/mapi/".Length).Split('/');
            if (parts[0] == "proptag")
                return Convert.ToUInt32(parts[1].Substring(2), 16);
            uint tag;
            Export<GetIDFromNameDelegate>("MapiGetIDFromName")(obj, Guid.Parse(parts[1]).ToByteArray(), parts[2], type, out tag);
            return tag;
        }

        public static object GetProperty(MapiObject obj, string schemaName)
        {
            return GetProperty(obj, Tag(obj, schemaName, 0));
        }

        public static object GetProperty(MapiObject obj, uint tag)
        {
            byte[] binary;
            if (obj.BinaryProperties.TryGetValue(tag >> 16, out binary))
                return binary;
            var text = new StringBuilder(64 * 1024);
            uint type;
            long value;
            int needed;
            if (Export<GetOnePropDelegate>("MapiGetOneProp")(obj, tag, out type, out value, text, text.Capacity, out needed) != 0)
                return null;
            switch (type)
            {
                case PT_UNICODE: return text.ToString();
                case PT_BOOLEAN: return value != 0;
                case PT_SYSTIME: return DateTime.FromFileTime(value);
                default: return (int)value;
            }
        }

        public static void SetProperty(MapiObject obj, string schemaName, object value)
        {
            uint type = value is string ? PT_UNICODE : value is bool ? PT_BOOLEAN : value is byte[] ? PT_BINARY : PT_LONG;
            SetProperty(obj, Tag(obj, schemaName, type), value);
        }

        public static void SetProperty(MapiObject obj, uint tag, object value)
        {
            if (value is string)
                Export<SetStringDelegate>("MapiSetOnePropString")(obj, tag, (string)value);
            else if (value is bool)
                Export<SetIntDelegate>("MapiSetOnePropBool")(obj, tag, (bool)value ? 1 : 0);
            else if (value is DateTime)
                Export<SetSysTimeDelegate>("MapiSetOnePropSysTime")(obj, tag, ((DateTime)value).ToFileTime());
            else if (value is byte[])
            {
                obj.BinaryProperties[tag >> 16] = (byte[])value;
                Export<SetBinaryDelegate>("MapiSetOnePropBinary")(obj, tag, (byte[])value, ((byte[])value).Length);
            }
            else
                Export<SetIntDelegate>("MapiSetOnePropLong")(obj, tag, Convert.ToInt32(value));
        }

        public static void DeleteProperty(MapiObject obj, string schemaName)
        {
            uint tag = Tag(obj, schemaName, 0);
            obj.BinaryProperties.Remove(tag >> 16);
            Export<DeletePropDelegate>("MapiDeleteProp")(obj, tag);
        }

        /// <summary>
        /// MAPI's new-mail notification: calls what the add-in advised on the store.
        /// </summary>
        public static int NotifyNewMail(MapiObject store, string entryId, string parentId)
        {
            return Export<NotifyNewMailDelegate>("PritaToStub_NotifyNewMail")(store, entryId, parentId);
        }
    }
}
