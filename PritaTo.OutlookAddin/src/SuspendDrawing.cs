using System;
using System.Windows.Forms;

using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
	/// <summary>
	/// This is meant to be used ONLY where a using block is defined 
	///	e.g.
	///	using (SuspendDrawing disableDrawing = new SuspendDrawing(this))
	///		{
	///		...COMMAND
	///		}
	///
	///	This allows the controls to disable drawing while being set and then 
	///	re-enable drawing, and repaint the whole form at the end, once the using block ends
	/// 
	/// </summary>
	public class SuspendDrawing : IDisposable
    {
        #region -- Private Variables --

        private Control _parent;

        private IWin32Window _parentNativeWindow;

        #endregion ///-- Private Variables --


        #region -- Constructors --

        /// <summary>
        /// With wholeForm set, drawing is suspended on the top-level ancestor rather than on the
        /// control itself.
        /// </summary>
        public SuspendDrawing(Control parent, bool wholeForm)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            this._parent = parent;

            if (wholeForm)
            {
                while (this._parent.Parent != null)
                {
                    this._parent = this._parent.Parent;
                }
            }

            // disable drawing
            Win32.SendMessage(this._parent.Handle, (uint)Win32.Message.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

            this._parent.SuspendLayout();
        }

        /// <summary>
        /// For native windows there is no layout to suspend, only redraw.
        /// </summary>
        public SuspendDrawing(IWin32Window parentNativeWindow)
        {
            if (parentNativeWindow == null)
            {
                throw new ArgumentNullException("parentNativeWindow");
            }

            this._parentNativeWindow = parentNativeWindow;

            Win32.SendMessage(this._parentNativeWindow.Handle, (uint)Win32.Message.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }
        
        #endregion ///-- Constructors --



        #region -- Private Methods --

		/// <summary>
		/// NOTE - this gets called automatically at the end of the using block
		/// Generally speaking this method will cause the controls which were supsended drawng due to 
		/// setting e.g. a bunch of labels to NEW caption text, to all re-Draw now 
		/// </summary>
        public void Dispose()
        {
            if (this._parent != null)
            {
                this._parent.ResumeLayout(true);

                // enable drawing
                Win32.SendMessage(this._parent.Handle, (uint)Win32.Message.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);

                this._parent.Invalidate(true);
            }
            else if (this._parentNativeWindow != null)
            {
                // enable drawing
                Win32.SendMessage(this._parentNativeWindow.Handle, (uint)Win32.Message.WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
                // Window content and the frame, including all child windows, are repainted at once
                // because WM_SETREDRAW does not invalidate on its own.
                Win32.RedrawWindow(this._parentNativeWindow.Handle, IntPtr.Zero, IntPtr.Zero, Win32.RedrawWindowFlags.Invalidate | Win32.RedrawWindowFlags.AllChildren | Win32.RedrawWindowFlags.UpdateNow | Win32.RedrawWindowFlags.Frame);
            }
        }
        
        #endregion ///-- Private Methods --
    }
}
