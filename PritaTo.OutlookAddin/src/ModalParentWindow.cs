using Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;

namespace PritaTo.OutlookAddin
{
	class ModalParentWindow : NativeWindow
	{
		/// <summary>
		/// WndProc watches only this message to pull the dialog back in front.
		/// </summary>
		private const int WM_ACTIVATE = 0x0006;

		// Needs to be non-null if we want to focus it
		private Form _modalDialog = null;

		public Form ModalDialog
		{
			get { return _modalDialog; }
			set
			{
				_modalDialog = value;
			}
		}

		protected override void WndProc(ref Message m)
		{
			// Once the dialog is disposed the reference is dropped, so later messages pass through
			// untouched.
			if (ModalDialog != null)
			{
				if (ModalDialog.IsDisposed)
				{
					ModalDialog = null;
				}
				else
				{
					// Outlook when in "Always On Top" mode will put itself at the top
					// every time it gets activated, drawing on top of our dialog.
					if (m.Msg == WM_ACTIVATE)
					{
						ModalDialog.Focus();
					}
				}
			}
			base.WndProc(ref m);
		}
	}
}
