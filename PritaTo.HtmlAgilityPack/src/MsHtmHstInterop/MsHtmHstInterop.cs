/*
 * Declares managed views of COM interfaces and structs so .NET code can install its own document
 * host UI handler: a caller casts a document object to ICustomDoc and passes an IDocHostUIHandler
 * implementation to SetUIHandler, after which the document calls back into that handler. Every
 * method uses PreserveSig, so an HRESULT comes back as a plain int instead of being turned into an
 * exception. The structs are passed by reference across the COM boundary, so their field order and
 * packing must match the native layouts.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MsHtmHstInterop
{
	/// <summary>
	/// ComImport with this Guid binds the interface to the existing COM interface of that IID, and
	/// TypeIdentifier lets it be treated as type-equivalent with other declarations of the same
	/// interface; InterfaceIsIUnknown means calls go straight through the vtable.
	/// </summary>
	[ComImport]
	[Guid("3050F3F0-98B5-11CF-BB82-00AA00BDCE0B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface ICustomDoc
	{
		/// <summary>
		/// The int result is the raw HRESULT, where zero means success.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int SetUIHandler([In, MarshalAs(UnmanagedType.Interface)] IDocHostUIHandler pUIHandler);
	}

	/// <summary>
	/// Method order here is the vtable order the native caller uses, so reordering, adding or
	/// removing a member shifts every later slot and the caller would invoke the wrong method.
	/// </summary>
	[ComImport]
	[Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A")]
	[TypeIdentifier]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDocHostUIHandler
	{
		/// <summary>
		/// The point is passed by reference, so the callee reads the caller's struct directly; the
		/// two reserved parameters are marshaled as raw IUnknown and IDispatch pointers.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int ShowContextMenu([In] uint dwID, [In] ref tagPOINT ppt, [In, MarshalAs(UnmanagedType.IUnknown)] object pcmdtReserved, [In, MarshalAs(UnmanagedType.IDispatch)] object pdispReserved);

		/// <summary>
		/// Passed in and out, so the implementer edits the caller's struct in place and any field
		/// it leaves alone keeps the value the caller set.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int GetHostInfo([In, Out] ref _DOCHOSTUIINFO pInfo);

		/// <summary>
		/// Each of the four object parameters arrives as a COM interface pointer wrapped by the
		/// runtime.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		[PreserveSig]
		int ShowUI([In] uint dwID, [In, MarshalAs(UnmanagedType.Interface)] IOleInPlaceActiveObject pActiveObject, [In, MarshalAs(UnmanagedType.Interface)] IOleCommandTarget pCommandTarget, [In, MarshalAs(UnmanagedType.Interface)] IOleInPlaceFrame pFrame, [In, MarshalAs(UnmanagedType.Interface)] IOleInPlaceUIWindow pDoc);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int HideUI();

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int UpdateUI();

		/// <summary>
		/// BOOL-style flag carried as an int: nonzero means true.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		[PreserveSig]
		int EnableModeless([In] int fEnable);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		[PreserveSig]
		int OnDocWindowActivate([In] int fActivate);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int OnFrameWindowActivate([In] int fActivate);

		/// <summary>
		/// The rectangle is passed by reference and fRameWindow is another BOOL-style int.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		[PreserveSig]
		int ResizeBorder([In] ref tagRECT prcBorder, [In, MarshalAs(UnmanagedType.Interface)] IOleInPlaceUIWindow pUIWindow, [In] int fRameWindow);

		/// <summary>
		/// The message and command group Guid are both passed by reference, so no copy of the
		/// native struct is built on the way in.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Error)]
		int TranslateAccelerator([In] ref tagMSG lpmsg, [In] ref Guid pguidCmdGroup, [In] uint nCmdID);

		/// <summary>
		/// The out string is marshaled back as a wide-character pointer; returning null hands the
		/// caller a null pointer.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int GetOptionKeyPath([MarshalAs(UnmanagedType.LPWStr)] out string pchKey, [In] uint dw);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int GetDropTarget([In, MarshalAs(UnmanagedType.Interface)] IDropTarget pDropTarget, [MarshalAs(UnmanagedType.Interface)] out IDropTarget ppDropTarget);

		/// <summary>
		/// Whatever object the implementer returns is marshaled as an IDispatch pointer.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Error)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object ppDispatch);

		/// <summary>
		/// The input URL arrives as a wide string and the output is marshaled back the same way.
		/// </summary>
		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int TranslateUrl([In] uint dwTranslate, [In, MarshalAs(UnmanagedType.LPWStr)] string pchURLIn, [MarshalAs(UnmanagedType.LPWStr)] out string ppchURLOut);

		[PreserveSig]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Error)]
		int FilterDataObject([In, MarshalAs(UnmanagedType.Interface)] IDataObject pDO, [MarshalAs(UnmanagedType.Interface)] out IDataObject ppDORet);
	}

	/// <summary>
	/// Sequential with Pack 4: four ints back to back, 16 bytes in total.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[TypeIdentifier("47F05070-FD66-45CC-AD99-74260F94A16B", "MsHtmHstInterop.tagRECT")]
	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>
	/// Two ints, 8 bytes; also embedded by value inside tagMSG.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[TypeIdentifier("47F05070-FD66-45CC-AD99-74260F94A16B", "MsHtmHstInterop.tagPOINT")]
	public struct tagPOINT
	{
		public int x;
		public int y;
	}

	/// <summary>
	/// With Pack 8 the two IntPtr fields align to pointer size: on 64-bit the uints sit at offsets
	/// 0, 4 and 8, four padding bytes follow, then pointers at 16 and 24 for 32 bytes in all; on
	/// 32-bit the pointers sit at 12 and 16 for 20 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[TypeIdentifier("47F05070-FD66-45CC-AD99-74260F94A16B", "MsHtmHstInterop._DOCHOSTUIINFO")]
	public struct _DOCHOSTUIINFO
	{
		public uint cbSize;
		public uint dwFlags;
		public uint dwDoubleClick;
		public IntPtr pchHostCss;
		public IntPtr pchHostNS;
	}

	/// <summary>
	/// The pt field holds a tagPOINT inline, not a pointer to one.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[TypeIdentifier("47F05070-FD66-45CC-AD99-74260F94A16B", "MsHtmHstInterop.tagMSG")]
	public struct tagMSG
	{
		public IntPtr hwnd;
		public uint message;
		public uint wParam;
		public int lParam;
		public uint time;
		public tagPOINT pt;
	}
}
