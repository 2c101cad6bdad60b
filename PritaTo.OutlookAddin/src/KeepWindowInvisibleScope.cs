/*
 * Keeps a native window hidden for the lifetime of the scope by subclassing it and rewriting each
 * WM_WINDOWPOSCHANGING request so that a show becomes a hide. A zero handle makes the whole scope
 * a no-op.
 */
using System;
using System.Windows.Forms;
using PritaTo.Client.Common;
using static PritaTo.Client.Common.Win32;
using Message = System.Windows.Forms.Message;
using System.Runtime.InteropServices;

namespace PritaTo.OutlookAddin
{
    public class KeepWindowInvisibleScope : IDisposable
    {
        KeepWindowInvisibleNativeWindow _wnd;

        public KeepWindowInvisibleScope(IntPtr hWnd)
        {
            if (hWnd != IntPtr.Zero)
            {
                _wnd = new KeepWindowInvisibleNativeWindow();
                _wnd.AssignHandle(hWnd);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_wnd != null)
            {
                // The handle is captured first because ReleaseHandle clears it. The subclass is
                // then removed before the window is shown, so that final show is not itself turned
                // into a hide.
                IntPtr hWnd = _wnd.Handle;
                _wnd.ReleaseHandle();
                Win32.ShowWindow(hWnd, 5); //WindowShowStyle.Show
                _wnd = null;
            }
            GC.SuppressFinalize(this);
        }
        #endregion

        private class KeepWindowInvisibleNativeWindow : NativeWindow
        {
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == (int)WM.WINDOWPOSCHANGING)
                {
                    base.WndProc(ref m);

                    WINDOWPOS lParam = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
                    // The default handling runs first, and then the caller's WINDOWPOS is edited
                    // in place: the show flag is cleared and the hide flag is set, so the position
                    // change still happens but the window stays hidden.
                    lParam.flags &= ~SWP.SWP_SHOWWINDOW;
                    lParam.flags |= SWP.SWP_HIDEWINDOW;
                    Marshal.StructureToPtr(lParam, m.LParam, false);
                }
                else
                    base.WndProc(ref m);
            }
        }
    }
}
