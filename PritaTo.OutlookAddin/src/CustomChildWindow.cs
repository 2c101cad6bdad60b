/*
 * Covers an existing native window with a WinForms user control. Child windows that are visible at
 * construction are recorded and hidden, and the control is reparented into the window and
 * stretched over its whole area. The window is subclassed so that each size or position change
 * reruns ArrangeWindows, which keeps the control aligned and on top. Disposing disposes the
 * control, detaches the subclass and shows the recorded children again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PritaTo.Client.Common;
using static PritaTo.Client.Common.Win32;

namespace PritaTo.OutlookAddin
{
    class CustomChildWindow : DisposableBase
    {
        UserControl _customControl;
        bool _changingSize;
        SubclassedWindow _subclassedWindow = new SubclassedWindow();
        /// <summary>
        /// Holds only the children that were visible before the control was inserted; these are the
        /// ones hidden while it is shown and re-shown on dispose.
        /// </summary>
        List<IntPtr> _oldChildren = new List<IntPtr>();

        public CustomChildWindow(IntPtr window, UserControl customControl)
        {
            IntPtr hChild = IntPtr.Zero;
            // Passing the previous child as the start point makes FindWindowEx return the next
            // direct child each time, and the loop ends when it returns zero.
            for (IntPtr curChild = IntPtr.Zero; (curChild = SafeNativeMethods.FindWindowEx(window, hChild, null, null)) != IntPtr.Zero; hChild = curChild)
            {
                if (SafeNativeMethods.IsWindowVisible(curChild))
                    _oldChildren.Add(curChild);
            }

            _customControl = customControl;
            SafeNativeMethods.SetParent(_customControl.Handle, window);

            // Subclassing routes the host window's messages through _subclassedWindow, so its size
            // and position events can be raised below.
            _subclassedWindow.AssignHandle(window);

            _subclassedWindow.SizeChanged += subclassedWindow_SizeChanged;
            _subclassedWindow.WindowPositionChanged += subclassedWindow_WindowPositionChanged;

            ArrangeWindows();
        }

        void ArrangeWindows()
        {
            // Moving, resizing and reordering the control can make the host send more size or
            // position notifications. The flag turns those nested calls into no-ops, and the
            // finally block clears it even if a call throws.
            if (_changingSize)
                return;

            _changingSize = true;
            try
            {
                // The children are hidden on every pass, so a recorded child that was shown again
                // in the meantime is hidden once more.
                foreach (IntPtr oldChild in _oldChildren)
                    SafeNativeMethods.ShowWindow(oldChild, SafeNativeMethods.WindowShowStyle.Hide);

                var windowRect = SafeNativeMethods.GetWindowRectange(_subclassedWindow.Handle);
                SafeNativeMethods.POINT pt = new SafeNativeMethods.POINT(windowRect.Left, windowRect.Top);
                // The window's outer rectangle is in screen coordinates, so its top-left corner is
                // converted into the window's own client coordinates to get the control's offset.
                // For example, with the outer corner at screen (100, 200) and the client origin at
                // (108, 230), the control is placed at (-8, -30) with the full outer width and
                // height.
                SafeNativeMethods.ScreenToClient(_subclassedWindow.Handle, ref pt);

                _customControl.Left = pt.X;
                _customControl.Top = pt.Y;
                _customControl.Height = windowRect.Height;
                _customControl.Width = windowRect.Width;

                // With zero as the insert-after handle and SWP_NOSIZE plus SWP_NOMOVE, this only
                // raises the control to the top of the sibling z-order and leaves the bounds set
                // above untouched.
                SafeNativeMethods.SetWindowPos(
                    _customControl.Handle,
                    0,
                    0,
                    0,
                    0,
                    0,
                    (uint)(SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE));
            }
            finally
            {
                _changingSize = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (_customControl != null && !_customControl.Disposing)
                _customControl.Dispose();

            if (_subclassedWindow != null)
            {
                // Releasing the handle stops the subclass from receiving the host's messages, so
                // ArrangeWindows is no longer triggered by it.
                _subclassedWindow.ReleaseHandle();
                _subclassedWindow = null;
            }

            // The recorded children are shown again as the last step, after the control has been
            // disposed.
            foreach (IntPtr oldChild in _oldChildren)
                SafeNativeMethods.ShowWindow(oldChild, SafeNativeMethods.WindowShowStyle.Show);
        }

        void subclassedWindow_WindowPositionChanged(object sender, EventArgs e)
        {
            ArrangeWindows();
        }

        void subclassedWindow_SizeChanged(object sender, EventArgs e)
        {
            ArrangeWindows();
        }

        void oldChild_SizeChanged(object sender, EventArgs e)
        {
            ArrangeWindows();
        }

        void oldChild_WindowPositionChanged(object sender, EventArgs e)
        {
            ArrangeWindows();
        }
    }
}
