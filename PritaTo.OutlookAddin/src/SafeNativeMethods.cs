/*
 * Declares the user32 calls used to find, reparent, show, position and measure windows, along with
 * the structs they marshal. POINT and RECT use sequential layout to match the native structs. RECT
 * stays private because only GetWindowRectange reads it, and that method turns it into a
 * Rectangle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// The user32 window calls CustomChildWindow makes to host a control in another window.
    /// </summary>
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// These are the Win32 SW_HIDE and SW_SHOW show commands.
        /// </summary>
        public enum WindowShowStyle
        {
            Hide = 0,
            Show = 5,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// The Unicode charset makes the class and window names marshal as UTF-16 strings.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// The 4-byte Win32 BOOL is marshalled to a .NET bool.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ScreenToClient(IntPtr hWnd, ref POINT lpPoint);

        /// <summary>
        /// hWndInsertAfter is declared as an int rather than a handle, so z-order values are passed
        /// as plain numbers.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// The window's bounds in screen coordinates; empty if the handle is not a window.
        /// </summary>
        public static Rectangle GetWindowRectange(IntPtr hWnd)
        {
            RECT rect;
            // A false return, for example for an invalid handle, yields Rectangle.Empty instead of
            // an unset rect.
            if (!GetWindowRect(hWnd, out rect))
                return Rectangle.Empty;
            // A Win32 RECT stores edges rather than a size, so FromLTRB derives the size from
            // them. For example, left 10 and right 110 give a width of 100.
            return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }
    }
}
