/*
 * Makes a window fully transparent while the scope lives by adding the WS_EX_LAYERED extended
 * style and setting its alpha to 0. Dispose sets alpha back to 255, removes the layered style and
 * forces a redraw of the window, its frame and its children. A zero handle skips both steps.
 */
using System;
using PritaTo.Client.Common;
using static PritaTo.Client.Common.Win32;

namespace PritaTo.OutlookAddin
{
    public class MakeWindowTransparentScope : IDisposable
    {
        IntPtr _hWnd = IntPtr.Zero;

        public MakeWindowTransparentScope(IntPtr hWnd)
        {
            _hWnd = hWnd;
            if (_hWnd != IntPtr.Zero)
            {
                // The current extended style is read and ORed with WS_EX_LAYERED, so other
                // extended styles are kept; the alpha set on the next line applies only once this
                // style is present.
                Win32.SetWindowLongPtr(_hWnd, (int)GWLIndex.GWL_EXSTYLE, (IntPtr)((long)Win32.GetWindowLongPtr(_hWnd, (int)GWLIndex.GWL_EXSTYLE) | (int)WindowStyleEx.WS_EX_LAYERED));
                Win32.SetLayeredWindowAttributes(_hWnd, 0, 0, (uint)LayeredWindowFlags.LWA_ALPHA);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (_hWnd != IntPtr.Zero)
            {
                Win32.SetLayeredWindowAttributes(_hWnd, 0, 255, (uint)LayeredWindowFlags.LWA_ALPHA);
                Win32.SetWindowLongPtr(_hWnd, (int)GWLIndex.GWL_EXSTYLE, (IntPtr)((long)Win32.GetWindowLongPtr(_hWnd, (int)GWLIndex.GWL_EXSTYLE) & ~(int)WindowStyleEx.WS_EX_LAYERED));

                Win32.RedrawWindow(_hWnd, IntPtr.Zero, IntPtr.Zero, RedrawWindowFlags.Invalidate | RedrawWindowFlags.Erase | RedrawWindowFlags.AllChildren | RedrawWindowFlags.Frame);
            }
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
