using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.UI;
using PritaTo.Client.Common.Client;

namespace PritaTo.OutlookAddin.UI
{
    public partial class AttachmentItem : Button
    {
        /// <summary>
        /// Created per attachment by SetAttachment; null until then, so the open and save handlers
        /// assume SetAttachment has run.
        /// </summary>
        private SaveAttachmentHelper _helper;
        /// <summary>
        /// Created lazily on the first open, so buttons that are never opened own no temp files.
        /// </summary>
        private TempFileManager _tempFiles;
        private bool _shouldReportActivity = true;
        /// <summary>
        /// Maps each copied menu item to the parent's item it mirrors, so a click on the copy runs
        /// the parent's handler.
        /// </summary>
        private Dictionary<ToolStripMenuItem, ToolStripMenuItem> _parentContextMenuMapping = new Dictionary<ToolStripMenuItem, ToolStripMenuItem>();

        public AttachmentItem()
        {
            InitializeComponent();
        }

        private Attachment _attachment;

        /// <summary>
        /// Must be called before the button is clicked or its menu is used. The button's text, icon
        /// and save helper all come from this attachment.
        /// </summary>
        public void SetAttachment(Attachment attachment, ViewMessageManager manager, PritaToClient pt)
        {
            _helper = new SaveAttachmentHelper(attachment, manager, pt);
			_helper.ShouldReportActivity = _shouldReportActivity;

            _attachment = attachment;
            this.Text = attachment.Name + " (" + StringFormatters.DisplayFileSize(attachment.Size) + ")";

            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // The icon is looked up from the file name's extension alone; the attachment has not
            // been written to disk at this point.
            var fileInfo = Win32.SHGetFileInfoWrapper(attachment.Name, Win32.SHGFI.Icon | Win32.SHGFI.SmallIcon);

            if (fileInfo.hIcon != IntPtr.Zero)
            {
                // The bitmap is copied out of the icon before the native handle is destroyed,
                // because an Icon made by FromHandle does not own the handle.
                var icon = System.Drawing.Icon.FromHandle(fileInfo.hIcon);
                this.Image = ((System.Drawing.Image)icon.ToBitmap());
                Win32.DestroyIcon(fileInfo.hIcon);
            }
        }

        /// <summary>
        /// Copies the parent's context menu items into this button's own menu, since the button's
        /// menu replaces the parent's when the button is right-clicked. Each re-parenting adds a
        /// further set of copies.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            if (this.Parent != null && this.Parent.ContextMenuStrip != null)
            {
                foreach (ToolStripMenuItem item in this.Parent.ContextMenuStrip.Items)
                {
                    ToolStripMenuItem copy = new ToolStripMenuItem(item.Text, item.Image);
                    copy.Click += new EventHandler(copy_Click);
                    _parentContextMenuMapping.Add(copy, item);
                    this.contextMenu.Items.Add(copy);
                }
            }
        }

        /// <summary>
        /// Temp copies opened from this button are removed when its window handle goes away, for
        /// example when the reading pane switches to another message.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            //delete any temp files we created
            if (_tempFiles != null)
            {
                _tempFiles.Dispose();
            }

            base.OnHandleDestroyed(e);
        }

        void copy_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem originalMenuItem = _parentContextMenuMapping[(ToolStripMenuItem)sender];
            originalMenuItem.PerformClick();
        }

        /// <summary>
        /// Widens the button by half the image width so that the icon and the auto-sized text fit
        /// side by side; a 16 px icon adds 8 px.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            var ret = base.GetPreferredSize(proposedSize);

            if(this.Image != null)
            {
                ret.Width += (this.Image.Width / 2);
            }

            return ret;
        }

        #region Click to open attachments

        private void miOpen_Click(object sender, EventArgs e)
        {
            var dlg = new OpenAttachmentForm(_attachment.Name, _attachment.Size);
            if(dlg.ShowDialog(this) == DialogResult.OK)
            {
                switch(dlg.ActionRequested)
                {
                    case OpenAttachmentForm.RequestedAction.Open:
                        OpenAttachment();
                        break;

                    case OpenAttachmentForm.RequestedAction.Save:
                        PromptForSave(dlg.OpenAfterSave);
                        break;
                }
            }
        }

        /// <summary>
        /// The temp path is registered before the save begins, so a file from a save that fails or
        /// is still running is cleaned up too.
        /// </summary>
        private void OpenAttachment()
        {
            if (_tempFiles == null)
            {
                _tempFiles = new TempFileManager();
            }

            var outPath = TempFileManager.GetTempFilePath(MailItemHelper.MakeSafeAttachmentFileName(_attachment.Name));
            _tempFiles.AddFile(outPath);

            // The file is started only from the completion callback, once the asynchronous save
            // has finished writing it.
            _helper.SaveToDiskAsync(outPath, (result) =>
            {
                System.Diagnostics.Process.Start(outPath);
            });
        }

        /// <summary>
        /// Get the destination path for given the directory to save into.
        /// Just does a simple combination, abstracted for testing.
        /// </summary>
        /// <param name="dir">Parent directory</param>
        /// <returns>Combination of the parent directory and the name of the file we'd save.</returns>
        public string GetSaveToDirectoryPath(string dir)
        {
            return System.IO.Path.Combine(dir, MailItemHelper.MakeSafeAttachmentFileName(_attachment.Name));
        }

        /// <summary>
        /// Save this attachment to the given file name.
        /// Wraps exceptions and calls ErrorHandling.Handle(...).
        /// </summary>
        /// <param name="path">Path for the newly saved file.</param>
        /// <param name="progressDlg">PleaseWait Form to update progress on, or null if there isn't one.</param>
        public void SaveToFile(string path, PleaseWaitForm progressDlg)
        {
            try
            {
                _helper.SaveToDisk(path, progressDlg);
            }
            catch(Exception ex)
            {
                ErrorHandling.Handle(ex, false);
            }
        }

        private void miSave_Click(object sender, EventArgs e)
        {
            this.PromptForSave(false);
        }

        private void PromptForSave(bool openAfterSave)
        {
            // The filter offers the attachment's own extension first: "report.pdf" gives "All .pdf
            // files|*.pdf|All Files|*.*||". A name without an extension gets only the all-files
            // entry.
            var dlg = new SaveFileDialog();

            var safeName = MailItemHelper.MakeSafeAttachmentFileName(_attachment.Name);

            var extension = System.IO.Path.GetExtension(safeName);

            if (!string.IsNullOrEmpty(extension))
            {
                dlg.Filter = "All " + extension + " files|*" + extension + "|All Files|*.*||";
            }
            else
            {
                dlg.Filter = "All Files|*.*||";
            }

            dlg.FileName = safeName;
            // The title shows the raw attachment name; the default file name uses the sanitized
            // one.
            dlg.Title = "Save attachment " + this._attachment.Name + " as...";

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                _helper.SaveToDiskAsync(dlg.FileName, (result) =>
                {
                    if (openAfterSave)
                    {
                        System.Diagnostics.Process.Start(dlg.FileName);
                    }
                });
            }
        }

        /// <summary>
        /// A plain click shows the same open-or-save prompt as the bold Open menu item.
        /// </summary>
        private void AttachmentItem_Click(object sender, EventArgs e)
        {
            this.miOpen_Click(sender, e);
        }

        #endregion
    }

    /// <summary>
    /// An EventArgs to give the consumer access to the stream giving
    /// the attachment data. This event will be raised serially for each
    /// attachment of a mail message, and will be finished by the time
    /// the operation is complete.
    /// </summary>
    public class SaveAttachmentEventArgs : EventArgs
    {
        private System.IO.Stream _outputStream;
        private int _index;

        /// <summary>
        /// Creates the event arguments for one attachment.
        /// </summary>
        /// <param name="outputStream">Stream the attachment should be saved to</param>
        /// <param name="index">Index of the attachment</param>
        public SaveAttachmentEventArgs(System.IO.Stream outputStream, int index)
        {
            _outputStream = outputStream;
            _index = index;
        }

        /// <summary>
        /// Stream the attachment should be written to.
        /// </summary>
        public System.IO.Stream OutputStream
        {
            get { return _outputStream; }
        }

        /// <summary>
        /// Index of this attachment in the ordered list of attachments.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }
    }

}
