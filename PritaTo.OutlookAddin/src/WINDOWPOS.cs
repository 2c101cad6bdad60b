using System;
using System.Runtime.InteropServices;
using static PritaTo.Client.Common.Win32;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// The structure WM_WINDOWPOSCHANGING and WM_WINDOWPOSCHANGED point to in lParam.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPOS
    {
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public SWP flags;
    }
}
