// Stand-in for wyDay.Controls.Windows7Taskbar: shows a window's progress on its taskbar button
// through ITaskbarList3 on Windows 7 and later; elsewhere it does nothing.
using System;
using System.Runtime.InteropServices;

namespace wyDay.Controls
{
    public enum ThumbnailProgressState
    {
        NoProgress = 0,
        Indeterminate = 0x1,
        Normal = 0x2,
        Error = 0x4,
        Paused = 0x8,
    }

    public static class Windows7Taskbar
    {
        private static ITaskbarList3 _taskbarList;

        private static ITaskbarList3 TaskbarList
        {
            get
            {
                if (_taskbarList == null
                    && Environment.OSVersion.Platform == PlatformID.Win32NT
                    && Environment.OSVersion.Version >= new Version(6, 1))
                {
                    _taskbarList = (ITaskbarList3)new CTaskbarList();
                    _taskbarList.HrInit();
                }
                return _taskbarList;
            }
        }

        public static void SetProgressState(IntPtr hwnd, ThumbnailProgressState state)
        {
            TaskbarList?.SetProgressState(hwnd, state);
        }

        public static void SetProgressValue(IntPtr hwnd, ulong current, ulong maximum)
        {
            TaskbarList?.SetProgressValue(hwnd, current, maximum);
        }

        [ComImport]
        [Guid("56FDF344-FD6D-11D0-958A-006097C9A090")]
        [ClassInterface(ClassInterfaceType.None)]
        private class CTaskbarList
        {
        }

        /// <summary>
        /// Declares the methods of ITaskbarList3 only up to SetProgressState, in the order of the
        /// COM vtable. The real interface has more methods after these, and reordering these would
        /// call the wrong slots.
        /// </summary>
        [ComImport]
        [Guid("EA1AFB91-9E28-4B86-90E9-9E9F8A5EEFAF")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITaskbarList3
        {
            void HrInit();
            void AddTab(IntPtr hwnd);
            void DeleteTab(IntPtr hwnd);
            void ActivateTab(IntPtr hwnd);
            void SetActiveAlt(IntPtr hwnd);
            void MarkFullscreenWindow(IntPtr hwnd, [MarshalAs(UnmanagedType.Bool)] bool fFullscreen);
            void SetProgressValue(IntPtr hwnd, ulong ullCompleted, ulong ullTotal);
            void SetProgressState(IntPtr hwnd, ThumbnailProgressState tbpFlags);
        }
    }
}
