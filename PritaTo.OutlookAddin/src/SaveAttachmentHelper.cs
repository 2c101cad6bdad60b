using System;
using System.IO;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.Enums;
using PritaTo.Client.Common.MessageContracts;
using PritaTo.Client.Common.UI;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Decrypts one attachment of a loaded message to a file: embedded ones from the message
    /// package, remote ones from storage. A completed save is reported to the service as a download
    /// unless ShouldReportActivity is off.
    /// </summary>
    public class SaveAttachmentHelper
    {
        private readonly Attachment _attachment;
        private readonly ViewMessageManager _manager;
        private readonly PritaToClient _pt;

        public SaveAttachmentHelper(Attachment attachment, ViewMessageManager manager, PritaToClient pt)
        {
            _attachment = attachment;
            _manager = manager;
            _pt = pt;
            ShouldReportActivity = true;
        }

        public bool ShouldReportActivity { get; set; }

        /// <summary>
        /// Runs on the caller's thread. When the progress dialog has been cancelled, the file is
        /// removed and OperationCanceledException is thrown.
        /// </summary>
        public void SaveToDisk(string path, PleaseWaitForm progressDlg)
        {
            if (progressDlg != null)
            {
                if (progressDlg.CancellationPending)
                    throw new OperationCanceledException();
                progressDlg.Message = "Saving " + _attachment.Name + "...";
            }

            // The manager's serializer has no storage resolver, so remote attachments are decoded
            // by one that reads them from storage.
            var serializer = _manager.GetSerializer();
            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                if (string.IsNullOrEmpty(_attachment.StorageObjectID))
                {
                    using (var input = _manager.GetEncryptedStream())
                        serializer.DecodeAttachment(_attachment, input, output);
                }
                else
                {
                    new SecureMessageSerializer(serializer.Message, null, new ClientStorageResolver(_pt)).DecodeAttachment(_attachment, null, output);
                }
            }

            if (progressDlg != null && progressDlg.CancellationPending)
            {
                File.Delete(path);
                throw new OperationCanceledException();
            }

            if (ShouldReportActivity)
            {
                try
                {
                    _pt.Messages.ReportMessageActivity(new ReportMessageActivityRequest
                    {
                        PickupID = _manager.PickupID,
                        AttachmentIndex = _attachment.Index,
                        Action = ActivityLogAction.DownloadAttachment
                    });
                }
                catch (Exception ex)
                {
                    ErrorHandling.Log(ex, false);
                }
            }
        }

        /// <summary>
        /// Saves behind a wait dialog the user can cancel; completed gets the path once the file is
        /// written. Errors are shown by the dialog.
        /// </summary>
        public void SaveToDiskAsync(string path, Action<string> completed)
        {
            using (var waitForm = new PleaseWaitForm())
            {
                waitForm.SupportsCancellation = true;
                waitForm.DoWork += delegate
                {
                    try
                    {
                        SaveToDisk(path, waitForm);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                };

                if (waitForm.ShowDialog(ApplicationWrapper.Current.ActiveWin32Window) == DialogResult.OK)
                    completed(path);
            }
        }
    }
}
