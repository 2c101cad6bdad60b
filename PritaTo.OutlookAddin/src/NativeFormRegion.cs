/*
 * Adapts an Outlook form region to FormRegionBase. The region's Close event is forwarded to
 * InvokeClosed, and the region's item is exposed as a mail item. The window handle of the native
 * body area is found lazily and cached. Dispose detaches the Close handler and drops the region
 * reference.
 */
using System;
using PritaTo.Client.Common;
using Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
    internal class NativeFormRegion : FormRegionBase
    {
        private Microsoft.Office.Interop.Outlook.FormRegion _nativeRegion;
        private IntPtr _bodyAreaHWND;

        public NativeFormRegion(Microsoft.Office.Interop.Outlook.FormRegion nativeRegion)
        {
            _nativeRegion = nativeRegion;
            ((FormRegionEvents_Event)_nativeRegion).Close += _nativeRegion_CloseEvent;
        }

        private void _nativeRegion_CloseEvent()
        {
            InvokeClosed();
        }

        #region FormRegion Members

        public override Microsoft.Office.Interop.Outlook._MailItem Item
        {
            get { return _nativeRegion.Item; }
        }

        public override IntPtr BodyAreaHWND
        {
            get
            {
                // The handle is cached once found. If no FormHost control exists, it stays zero
                // and the lookup runs again on the next get.
                if (_bodyAreaHWND == IntPtr.Zero)
                {
                    var region = (Microsoft.Vbe.Interop.Forms.UserForm)_nativeRegion.Form;
                    var host = region.Controls.Item("FormHost");
                    if (host != null)
                    {
                        _bodyAreaHWND = Win32.GetParent((IntPtr)host.HWND); // Return the parent of FormHost in the wrapper userform, which is the native non-managed body area
                    }
                }
                return _bodyAreaHWND;
            }
        }

        #endregion


        protected override void Dispose(bool disposing)
        {
            // A finalizer-driven call does nothing. Only explicit disposal unsubscribes from the
            // region's Close event.
            if (!disposing)
            {
                return;
            }
            if (_nativeRegion != null)
            {
                ((FormRegionEvents_Event)_nativeRegion).Close -= _nativeRegion_CloseEvent;
                _nativeRegion = null;
            }
        }
    }
}
