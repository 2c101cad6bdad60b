/*
 * Gets an Outlook window object's native handle through IOleWindow, or IntPtr.Zero when the object
 * doesn't implement that interface.
 */
using System;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
	static class OutlookWindowHelper
	{
		public static IntPtr GetWindowHandle(object outlookWindow)
		{
			var oleWindow = outlookWindow as PritaTo.Client.Common.Win32.IOleWindow;
			if (oleWindow == null) return IntPtr.Zero;

			IntPtr windowHandle = IntPtr.Zero;
			oleWindow.GetWindow(out windowHandle);
			return windowHandle;
		}
	}
}
