/*
 * Runs actions on a form's UI thread, either synchronously through Invoke when called from another
 * thread or queued without waiting.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;
using Action=System.Action;

namespace PritaTo.OutlookAddin
{
    public static class FormExtensions
    {
      public static void InvokeIfRequired(this System.Windows.Forms.Form form, Action action)
      {
        if (form.InvokeRequired)
        {
          // Invoke blocks the calling thread until the action has finished on the form's thread.
          form.Invoke(action);
        }
        else
        {
          action();
        }
      }

      #region BeginInvoke With control on closed/closing form

      public static void BeginInvoke(this Form form, Action action)
      {
        // The action is passed as the argument of the private BeginInvokeHandler delegate, which
        // calls it on the form's thread; this call returns at once.
        form.BeginInvoke(new BeginInvokeDelegate(BeginInvokeHandler), action);
      }

        private delegate void BeginInvokeDelegate(Action action);

        private static void BeginInvokeHandler(Action action)
        {
            action();
        }

      #endregion BeginInvoke With control on closed/closing form
    }
}
