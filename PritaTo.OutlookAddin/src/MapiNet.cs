using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Wrapper for .NET interop to native MAPI methods
    /// </summary>
    internal class MapiNet
    {
        //Constants
        public static Int32 MAPI_TO = 1;
        public static Int32 MAPI_CC = 2;
        public static Int32 MAPI_BCC = 3;
        public static int MAPI_W_ERRORS_RETURNED = 0x40380;

        /// <summary>
        /// Clear type, using a AND for a mask. This is a hack to clear the low half of the word (in this case).
        /// </summary>
        private const uint PROP_TYPE_MASK = 0xFFFF;

        /// <summary>
        /// The proxy to the native library, loaded on demand.
        /// 
        /// Also we are loading this DLL from a "shadow" directory in the %TEMP% folder. This is necessary because there's a potential for the 
        /// same installation path to be used across multiple versions due to user changing MSI install path. MapiNet's COM registrations are
        /// AppDomain unaware so it just confuses itself if it gets loaded twice from the same path -- this was the root of a lot of customer install/
        /// uninstall issues.
        /// </summary>
        private static IntPtr hMapiNetDll
        {
            get
            {
                if (_hMapiNetDll != IntPtr.Zero)
                {
                    return _hMapiNetDll;
                }

                // The native library is resolved once per process; later calls return the cached
                // handle, and a failed load leaves it zero so the next access retries.
                var appBaseDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                // The file name follows the process bitness, so a 64-bit host loads the 64-bit
                // build and a 32-bit host the 32-bit one.
                var dllName = (IntPtr.Size == 8) ? "MapiNet64.dll" : "MapiNet.dll";
                var origPath = System.IO.Path.Combine(appBaseDir, dllName);
                var digest = default(byte[]);
                // The SHA1 digest of the installed file names the shadow folder, so each distinct
                // build gets its own folder and identical builds share one.
                using (var fs = new FileStream(origPath, FileMode.Open, FileAccess.Read))
                {
                    using (var sha = new SHA1CryptoServiceProvider())
                    {
                        digest = sha.ComputeHash(fs);
                    }
                }

                // Only letters and digits of the Base64 digest are kept, because '/' and '+' would
                // break the path and '=' is padding. A 20-byte SHA1 gives 28 Base64 characters, of
                // which about 27 survive.
                var shadowDirName = string.Join("", Convert.ToBase64String(digest).Where(c => char.IsLetterOrDigit(c)));
                var sourceDllShadowDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"Shadow{shadowDirName}");

                // CreateDirectory also succeeds when the folder already exists, so a concurrent
                // creation between the check and the call is harmless.
                if (!Directory.Exists(sourceDllShadowDir))
                {
                    Directory.CreateDirectory(sourceDllShadowDir);
                }

                var sourceDllShadowPath = System.IO.Path.Combine(sourceDllShadowDir, dllName);
                // An existing shadow copy is reused only when its content hashes to the same
                // digest; otherwise it is overwritten from the installed file.
                var shadowFile = OpenIfDigestMatches(sourceDllShadowPath, digest);
                if (shadowFile == null)
                {
                    File.Copy(origPath, sourceDllShadowPath, true);
                    // The copy is re-verified under a read lock, because another process could
                    // write the same path between the copy and the open.
                    shadowFile = OpenIfDigestMatches(sourceDllShadowPath, digest);
                    if (shadowFile == null)
                    {
                        throw new DllNotFoundException($"Failed to load {sourceDllShadowPath}: content does not match {origPath}");
                    }
                }

                // Keep the shadow copy open for reading so that it cannot be replaced while it is being loaded
                using (shadowFile)
                {
                    // The handle is held with FileShare.Read only until LoadLibrary returns; after
                    // that the loader's own mapping protects the file.
                    _hMapiNetDll = Win32.LoadLibrary(sourceDllShadowPath);
                }

                if (_hMapiNetDll == IntPtr.Zero)
                {
                    // LoadLibrary reports failure through the thread's last Win32 error, which
                    // must be read before any other call can overwrite it.
                    var lastError = Marshal.GetLastWin32Error();
                    throw new DllNotFoundException($"Failed to load {sourceDllShadowPath}: 0x{lastError:X} - {new Win32Exception(lastError).Message}");
                }

                return _hMapiNetDll;
            }
        }

        /// <summary>
        /// DLL Wrapper logic - get the address within MapiNet.dll of the named function
        /// </summary>
        /// <param name="name">DLL function name</param>
        /// <returns>Delegate</returns>
        private static Delegate GetProc(string name, Type t)
        {
            // Delegates are cached by export name, so every wrapper must always pass the same
            // delegate type for the same name.
            if (_functionPtrs.ContainsKey(name))
            {
                return _functionPtrs[name];
            }

            // A missing export yields a zero address, and GetDelegateForFunctionPointer throws on
            // zero instead of returning null.
            var fn = Marshal.GetDelegateForFunctionPointer(Win32.GetProcAddress(hMapiNetDll, name), t);
            _functionPtrs[name] = fn;
            return fn;
        }

        /// <summary>
        /// Opens the file for reading, denying writes by others, if its SHA1 digest equals the expected one; otherwise returns null.
        /// </summary>
        private static FileStream OpenIfDigestMatches(string path, byte[] digest)
        {
            // A missing file returns null, which the caller treats the same as a digest mismatch
            // and answers by copying.
            if (!File.Exists(path))
            {
                return null;
            }

            // FileShare.Read lets other readers in but denies writers while the stream is open.
            var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using (var sha = new SHA1CryptoServiceProvider())
            {
                // On a match the stream is returned still open and its ownership passes to the
                // caller; on a mismatch it is disposed here.
                if (sha.ComputeHash(fs).SequenceEqual(digest))
                {
                    return fs;
                }
            }

            fs.Dispose();
            return null;
        }

        private static IntPtr _hMapiNetDll = IntPtr.Zero;

        private static Dictionary<string, Delegate> _functionPtrs = new Dictionary<string, Delegate>();

        #region C# wrappers and .NET helpers
        /// <summary>
        /// Get the type by removing custom type flags. See PROP_TYPE_MASK for an explanation on the AND.
        /// The types map well to C# data types, not all types are supported by the code overhead.
        /// </summary>
        /// <param name="propTag">Numeric property tag</param>
        /// <returns>Property/data type (from enum)</returns>
        public static PropType GetPropType(uint propTag)
        {
            // Only the low 16 bits of a tag hold the type. For example, 0x001A001F gives 0x001F,
            // which is PT_UNICODE.
            return (PropType) (propTag & PROP_TYPE_MASK);
        }

        /// <summary>
        /// Returns proper address entry by copying enough of entry IDs to allow us to get the full DN/SMTP.
        /// </summary>
        /// <param name="pSessionUnk"></param>
        /// <param name="pAddressEntryUnk"></param>
        /// <param name="pOriginalAddressEntryUnk"></param>
        /// <returns></returns>
        public static int MapiGetOriginalAddressBookEntry(stdole.IUnknown pSessionUnk, stdole.IUnknown pAddressEntryUnk, out stdole.IUnknown pOriginalAddressEntryUnk)
        { 
            return ((MapiGetOriginalAddressBookEntryDelegate)GetProc("MapiGetOriginalAddressBookEntry", typeof(MapiGetOriginalAddressBookEntryDelegate))).Invoke(pSessionUnk, pAddressEntryUnk, out pOriginalAddressEntryUnk);
        }

        /// <summary>
        /// Sets a 32-bit int on a MAPI object
        /// </summary>
        /// <param name="pUnk"></param>
        /// <param name="propTag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int MapiSetOnePropLong(stdole.IUnknown pUnk, uint propTag, Int32 value)
        {
            return ((MapiSetOnePropLongDelegate) GetProc("MapiSetOnePropLong", typeof(MapiSetOnePropLongDelegate))).Invoke(pUnk, propTag, value);
        }

        /// <summary>
        /// Sets a boolean value on a MAPI object
        /// </summary>
        /// <param name="pUnk"></param>
        /// <param name="propTag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int MapiSetOnePropBool(stdole.IUnknown pUnk, uint propTag, bool value)
        {
            // The native side receives an Int32, so true is sent as -1 (all bits set) and false as
            // 0.
            return ((MapiSetOnePropBoolDelegate) GetProc("MapiSetOnePropBool", typeof(MapiSetOnePropBoolDelegate))).Invoke(pUnk, propTag, value ? -1 : 0);
        }

        /// <summary>
        /// Sets a string on a MAPI object
        /// </summary>
        /// <param name="pUnk"></param>
        /// <param name="propTag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int MapiSetOnePropString(stdole.IUnknown pUnk, uint propTag, string value)
        {
            return ((MapiSetOnePropStringDelegate) GetProc("MapiSetOnePropString", typeof(MapiSetOnePropStringDelegate))).Invoke(pUnk, propTag, value);
        }

        /// <summary>
        /// Sets a byte[] on a MAPI object, passing the array together with its length
        /// </summary>
        /// <param name="pUnk"></param>
        /// <param name="propTag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int MapiSetOnePropBinary(stdole.IUnknown pUnk, uint propTag, byte[] value)
        {
            // A null value throws here, before any native call is made.
            return ((MapiSetOnePropBinaryDelegate) GetProc("MapiSetOnePropBinary", typeof(MapiSetOnePropBinaryDelegate))).Invoke(pUnk, propTag, value, value.Length);
        }

        /// <summary>
        /// Sets a SYSTIME property on a MAPI object
        /// </summary>
        /// <param name="pUnk"></param>
        /// <param name="propTag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int MapiSetOnePropSysTime(stdole.IUnknown pUnk, uint propTag, DateTime value)
        { 
            // The time is sent as a FILETIME, which counts 100 ns ticks since 1601 in UTC.
            // ToFileTime converts a local DateTime to UTC first.
            return ((MapiSetOnePropSysTimeDelegate) GetProc("MapiSetOnePropSysTime", typeof(MapiSetOnePropSysTimeDelegate))).Invoke(pUnk, propTag, value.ToFileTime());
        }

        public static int MapiSaveChanges(stdole.IUnknown pUnk)
        {
            return ((MapiSaveChangesDelegate) GetProc("MapiSaveChanges", typeof(MapiSaveChangesDelegate))).Invoke(pUnk);
        }

        public static int MapiGetAttachmentData(stdole.IUnknown pAttachmentUnk, byte[] buffer, int bufferSize, out int bytesRead)
        {
            return ((MapiGetAttachmentDataDelegate)GetProc("MapiGetAttachmentData", typeof(MapiGetAttachmentDataDelegate))).Invoke(pAttachmentUnk, buffer, bufferSize, out bytesRead);
        }

        public static int MapiAddAttachment(stdole.IUnknown pMessage, string fileName, string contentId, string mimeType, byte[] data, int dataSize)
        {
            // The entry is logged before the native call, so it is written even when the add
            // fails.
            ErrorHandling.LogIfMapi($"MapiAddAttachment: file={fileName} cid={contentId} mime={mimeType} size={dataSize}", true);
            return ((MapiAddAttachmentDelegate)GetProc("MapiAddAttachment", typeof(MapiAddAttachmentDelegate))).Invoke(pMessage, fileName, contentId, mimeType, data, dataSize);
        }

        public static int MapiDiscardMessage(stdole.IUnknown pMessage, stdole.IUnknown pFolder)
        {
            return ((MapiDiscardMessageDelegate) GetProc("MapiDiscardMessage", typeof(MapiDiscardMessageDelegate))).Invoke(pMessage, pFolder);
        }

        /// <summary>
        /// Advise notifications of changes in message store
        /// </summary>
        /// <param name="pMsgStore"></param>
        /// <param name="callback"></param>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        public static int MapiMessageStoreAdivse(stdole.IUnknown pMsgStore, MapiStoreEventDelegate callback, out IntPtr connectionId)
        {
            // The callback delegate is marshalled to a native function pointer; it must stay
            // referenced for as long as the connection is advised, or it can be collected while
            // native code still calls it.
            return ((MapiMessageStoreAdivseDelegate)GetProc("MapiMessageStoreAdivse", typeof(MapiMessageStoreAdivseDelegate))).Invoke(pMsgStore, callback, out connectionId);
        }

        public static int MapiMessageStoreAdviseAll(stdole.IUnknown pSessionUnk, MapiStoreEventDelegate callback, out IntPtr[] connectionIDs, out stdole.IUnknown[] pMsgStoreUnks)
        {
            var fn = (MapiMessageStoreAdviseAllDelegate)GetProc("MapiMessageStoreAdviseAll", typeof(MapiMessageStoreAdviseAllDelegate));
            // At most 20 stores are reported. The native call lowers dimSize to the count it
            // actually filled, and only that many entries are copied out.
            var dimSize = 20U;
            IntPtr[] pULConnections = new IntPtr[dimSize];
            IntPtr[] ppMsgStoreUnks = new IntPtr[dimSize];

            var err = fn(pSessionUnk, callback, ref dimSize, pULConnections, ppMsgStoreUnks);

            if (err != 0)
            {
                connectionIDs = null;
                pMsgStoreUnks = null;
                return err;
            }
            else
            {
                connectionIDs = new IntPtr[dimSize];
                pMsgStoreUnks = new stdole.IUnknown[dimSize];
                for (var i = 0U; i < dimSize; i++)
                {
                    connectionIDs[i] = pULConnections[i];
                    // Each raw pointer is wrapped in a runtime callable wrapper; this method never
                    // calls Release on the raw pointer itself.
                    pMsgStoreUnks[i] = (stdole.IUnknown) Marshal.GetObjectForIUnknown(ppMsgStoreUnks[i]);
                }
            }

            return 0;
        }

        /// <summary>
        /// Unadvise notifications
        /// </summary>
        /// <param name="pMsgStore"></param>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        public static int MapiMessageStoreUnadivse(stdole.IUnknown pMsgStore, IntPtr connectionId)
        {
            return ((MapiMessageStoreUnadivseDelegate)GetProc("MapiMessageStoreUnadivse", typeof(MapiMessageStoreUnadivseDelegate))).Invoke(pMsgStore, connectionId);
        }

        /// <summary>
        /// Get the numeric property ID for a given Guid/name property - use this for anything interesting, because Outlook sucks
        /// </summary>
        /// <param name="pUnk"></param>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="propType"></param>
        /// <param name="propTag"></param>
        /// <returns></returns>
        public static int MapiGetIDFromName(stdole.IUnknown pUnk, Guid guid, string name, PropType propType, out uint propTag)
        { 
            var fn = (MapiGetIDFromNameDelegate) GetProc("MapiGetIDFromName", typeof(MapiGetIDFromNameDelegate));
            var guidBits = guid.ToByteArray();
            // The GUID goes as its 16 bytes in Guid.ToByteArray order, which is the in-memory GUID
            // layout that native code expects.
            var ret = fn(pUnk, guidBits, name, (uint) propType, out propTag);
            // The call is logged whether it succeeds or fails, with the resolved tag in 8-digit
            // hexadecimal.
            ErrorHandling.LogIfMapi($"MapiGetIDFromName: {guid}/{name} type={propType} -> 0x{propTag:X8} err={ret}", true);
            return ret;
        }

        /// <summary>
        /// Get one property from a property bag. This handles a variety of string/long/float/double/guid/time types, but does not handle attachments or embedded messages.
        /// There is a lot odd parameterization going on because dynamic allocation of strings is hard to coordinate across a PInvoke.
        /// </summary>
        /// <param name="pUnk">Property bag (e.g. message, recipient)</param>
        /// <param name="propTag">Property type</param>
        /// <param name="value">Extracted value</param>
        /// <returns></returns>
        public static int MapiGetOneProp(stdole.IUnknown pUnk, uint propTag, out object value)
        {
            MapiGetOnePropDelegate fn = (MapiGetOnePropDelegate) GetProc("MapiGetOneProp", typeof(MapiGetOnePropDelegate));
            
            // The call begins with a 1024-character buffer. A string result whose needed length
            // does not fit makes the loop retry once with neededLen + 1 characters.
            var strLen = 1024;
            StringBuilder sb;
            while (true)
            {
                sb = new StringBuilder(strLen);
                int neededLen = 0;
                var hr = fn(pUnk, propTag, out var propType, out var longValue, sb, sb.Capacity, out neededLen);
                if (hr != 0)
                {
                    value = null;
                    return hr;
                }

                var t = (PropType)propType;
                switch (t)
                {
                    case PropType.PT_UNICODE:
                        // neededLen counts characters without the terminator, so a string of
                        // exactly the capacity's length still triggers a retry.
                        if (neededLen >= sb.Capacity)
                        {
                            var newStrLen = (neededLen + 1);
                            // Strings needing more than 64 * 1024 characters are refused with
                            // E_TOO_BIG rather than allocating a larger buffer.
                            if (newStrLen > (64 * 1024))
                            {
                                // Don't ask for strings greater than 64KB
                                value = null;
                                return unchecked((int) (0x80040305)); // E_TOO_BIG
                            }
                            strLen = newStrLen;
                            continue;
                        }
                        value = sb.ToString();
                        break;
                    case PropType.PT_BOOLEAN:
                        value = (longValue != 0);
                        break;
                    case PropType.PT_SYSTIME:
                        // FromFileTime returns local time, which mirrors the UTC-to-local
                        // conversion used by MapiSetOnePropSysTime.
                        value = DateTime.FromFileTime(longValue);
                        break;
                    default:
                        // Every other type, including 64-bit types, is truncated to the low 32
                        // bits of the returned value.
                        value = (int) (longValue);
                        break;
                }

                break;
            }

            return 0;
        }

        public static int MapiDeleteProp(stdole.IUnknown pUnk, uint propTag)
        {
            return ((MapiDeletePropDelegate) GetProc("MapiDeleteProp", typeof(MapiDeletePropDelegate))).Invoke(pUnk, propTag);
        }

        /// <summary>
        /// Remove a custom message form from the registry by class name.
        /// </summary>
        /// <param name="messageClass"></param>
        /// <returns></returns>
        public static int MapiRemoveForm(string messageClass)
        {
            return ((MapiRemoveFormDelegate) GetProc("MapiRemoveForm", typeof(MapiRemoveFormDelegate))).Invoke(messageClass);
        }

        /// <summary>
        /// Install a custom message form from the given path - this is a wrapper for MAPIDeveloperInstallForm. This only applies to 64-bit COM hosting DLLs.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int MapiInstallForm(string path)
        {
            return ((MapiInstallFormDelegate) GetProc("MapiInstallForm", typeof(MapiInstallFormDelegate))).Invoke(path);
        }

        public static int MapiAnyPOP3Accounts(stdole.IUnknown pSessionUnk, out int anyPOP3)
        {
            return ((MapiAnyPOP3AccountsDelegate) GetProc("MapiAnyPOP3Accounts", typeof(MapiAnyPOP3AccountsDelegate))).Invoke(pSessionUnk, out anyPOP3);
        }

        /// <summary>
        /// Delegate function signature for communicating about changes to a message store
        /// </summary>
        /// <param name="entryId"></param>
        /// <param name="parentId"></param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void MapiStoreEventDelegate(string entryId, string parentId);

        #endregion

        #region Native Properties/dynamic function pointers

        // These use CharSet.Unicode for public facing interfaces that deal in strings (which is how we use it)
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)] 
        private delegate int MapiAddAttachmentDelegate(stdole.IUnknown pMessage, string fileName, string contentId, string mimeType, byte[] data, int dataSize);

        /// <summary>
        /// The wrappers use Cdecl, while the store-notification callback uses StdCall; each must
        /// match its export or the stack is corrupted.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiAnyPOP3AccountsDelegate(stdole.IUnknown pSessionUnk, out int anyPOP3);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiDeletePropDelegate(stdole.IUnknown pUnk, uint propTag);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] 
        private delegate int MapiDiscardMessageDelegate(stdole.IUnknown pMessage, stdole.IUnknown pFolder);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiGetAttachmentDataDelegate(stdole.IUnknown pAttachmentUnk, byte[] buffer, int bufferSize, out int bytesRead);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiGetIDFromNameDelegate(stdole.IUnknown pUnk, byte[] guid, string name, uint propType, out uint pPropTag);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiGetOnePropDelegate(stdole.IUnknown pUnk, uint propTag, out uint propType, out Int64 value, StringBuilder stringValue,
            Int32 cpStringValue, out Int32 stringNeededLength);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiGetOriginalAddressBookEntryDelegate(stdole.IUnknown pSessionUnk, stdole.IUnknown pAddressEntryUnk, out stdole.IUnknown pOriginalAddressEntryUnk);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiInstallFormDelegate(string path);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiMessageStoreAdivseDelegate(stdole.IUnknown pMsgStore, MapiStoreEventDelegate callback, out IntPtr connectionId);

        /// <summary>
        /// pcbULConnections is in/out. On input it gives the capacity of both arrays, and on output
        /// the number of entries filled.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiMessageStoreAdviseAllDelegate(stdole.IUnknown pSessionUnk, MapiStoreEventDelegate callback,
            ref uint pcbULConnections, IntPtr[] pULConnections, IntPtr[] ppMsgStoreUnks);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiMessageStoreUnadivseDelegate(stdole.IUnknown pMsgStore, IntPtr connectionId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiRemoveFormDelegate(string messageClass);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiSaveChangesDelegate(stdole.IUnknown pUnk);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiSetOnePropBinaryDelegate(stdole.IUnknown pUnk, uint propTag, byte[] value, Int32 length);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiSetOnePropBoolDelegate(stdole.IUnknown pUnk, uint propTag, Int32 value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiSetOnePropLongDelegate(stdole.IUnknown pUnk, uint propTag, Int32 value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate int MapiSetOnePropStringDelegate(stdole.IUnknown pUnk, uint propTag, string value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MapiSetOnePropSysTimeDelegate(stdole.IUnknown pUnk, uint propTag, Int64 value);

        #endregion

        #region Helper enums

        /// <summary>
        /// Type of properties we know about. This is not complete, and the native wrapper will properly return string and integer values 99% of the time.
        /// </summary>
        public enum PropType : uint
        {
            /// <summary>
            /// Zero leaves the type open, so the native side chooses it. A mask-wide 0xFFFF would
            /// instead be read as untyped.
            /// </summary>
            PT_UNSPECIFIED = 0x0000, /* Property type is unknown to the caller.
								   * isn't 0xffff, so it matches any type in our mask
								   * Inside MAPI, 0xffff means "untyped" and this confuses
								   * SET_NAMED_PROP function.
								   */
            PT_NULL = 0x0001, /* NULL property value */
            PT_I2 = 0x0002, /* Signed 16-bit value */
            PT_SHORT = 0x0002, /* Signed 16-bit value */
            PT_LONG = 0x0003, /* Signed 32-bit value */
            PT_I4 = 0x0003, /* Signed 32-bit value */
            PT_R4 = 0x0004, /* 4-byte floating point */
            PT_FLOAT = 0x0004, /* 4-byte floating point */
            PT_DOUBLE = 0x0005, /* Floating point double */
            PT_R8 = 0x0005, /* Floating point double */
            PT_CURRENCY = 0x0006, /* Signed 64-bit int (decimal w/	4 digits right of decimal pt) */
            PT_APPTIME = 0x0007, /* Application time */
            PT_ERROR = 0x000a, /* 32-bit error value */
            PT_BOOLEAN = 0x000b, /* 16-bit boolean (non-zero true) */
            PT_OBJECT = 0x000d, /* Embedded object in a property */
            PT_I8 = 0x0014, /* 8-byte signed integer */
            PT_LONGLONG = 0x0014, /* 8-byte signed integer */
            PT_STRING8 = 0x001e, /* Null terminated 8-bit character string */
            PT_UNICODE = 0x001f, /* Null terminated Unicode string */
            PT_SYSTIME = 0x0040, /* FILETIME 64-bit int w/ number of 100ns periods
								   * since Jan 1,1601 */
            PT_CLSID = 0x0048, /* OLE GUID */
            PT_BINARY = 0x0102, /* Uninterpreted (counted byte array) */
        }

        /// <summary>
        /// Values of PR_ATTACH_METHOD.
        /// </summary>
        public enum AttachMethod
        {
            afByWebReference = 7,
        }
        #endregion
    }
}
