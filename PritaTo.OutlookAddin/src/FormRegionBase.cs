/*
 * Abstract base for a form region tied to a mail item. Subclasses supply the item and the handle
 * of its body area, and they call InvokeClosed to raise Close, which does nothing when no handler
 * is attached.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using FileInfo=System.IO.FileInfo;

namespace PritaTo.OutlookAddin
{
    abstract class FormRegionBase : DisposableBase
    {
        public event FormRegionEvents_CloseEventHandler Close;
        protected void InvokeClosed()
        {
            if (Close != null)
                Close();
        }

        public abstract _MailItem Item { get; }
        public abstract IntPtr BodyAreaHWND { get; }
    }
}
