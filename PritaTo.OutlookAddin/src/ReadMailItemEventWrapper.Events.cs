using Microsoft.Office.Interop.Outlook;

namespace PritaTo.OutlookAddin
{
	partial class ReadMailItemEventWrapper
	{
		/// <summary>
		/// Follows replies and forwards of a read message, so protected content is quoted into
		/// them.
		/// </summary>
		private ReadMailItemEventWrapper(string trackerKey, MailItem mailItem)
		{
			_trackerKey = trackerKey;
			_mailItem = mailItem;

			ItemEvents_10_Event events = mailItem;
			events.Reply += itemEvents_Reply;
			events.ReplyAll += itemEvents_ReplyAll;
			events.Forward += itemEvents_Forward;
		}

		/// <summary>
		/// Stops following the message and deletes the temp files its quoted replies used.
		/// </summary>
		public override void Dispose()
		{
			ItemEvents_10_Event events = _mailItem;
			events.Reply -= itemEvents_Reply;
			events.ReplyAll -= itemEvents_ReplyAll;
			events.Forward -= itemEvents_Forward;

			_tempFiles.Dispose();
			base.Dispose();
		}
	}
}
