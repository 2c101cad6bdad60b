using System;
using System.Windows.Forms;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Lets a native window handle, such as an Outlook window, own a dialog or message box.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        readonly IntPtr _handle;

        public Win32Window(IntPtr handle)
        {
            _handle = handle;
        }

        public IntPtr Handle => _handle;
    }
}
