using Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
	internal partial class ComposeMailItemWrapper
	{
		/// <summary>
		/// Gives the item its wrapper key, so inspector and inline wrappers can find it, and
		/// follows its receipt and expiry changes.
		/// </summary>
		public ComposeMailItemWrapper(_MailItem mailItem)
		{
			_mailItem = mailItem;
			_wrapperKey = GetOrAssignWrapperKey(mailItem);
			((ItemEvents_10_Event)mailItem).PropertyChange += MailItem_PropertyChange;
		}

		/// <summary>
		/// Safe to call more than once: a send in progress is stopped and the temp copies of the
		/// attachments are deleted the first time.
		/// </summary>
		public void Dispose()
		{
			((ItemEvents_10_Event)_mailItem).PropertyChange -= MailItem_PropertyChange;
			if (_sendController != null)
			{
				_sendController.Dispose();
				_sendController = null;
			}
			if (_outlookRawComposeState != null)
			{
				_outlookRawComposeState.Dispose();
				_outlookRawComposeState = null;
			}
		}
	}
}
