/*
 * Shows a message's attachments as AttachmentItem buttons in a wrapping flow layout, draws
 * theme-colored separator lines above and below, and offers a Save All command. SetAttachments
 * disposes the previous children and adds one item per attachment. Save All asks for a folder,
 * then AskAboutExistingFiles counts name collisions once and asks whether to overwrite, before the
 * PleaseWaitForm's DoWork handler saves each item. The Save All code casts every child control to
 * AttachmentItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


using Outlook = Microsoft.Office.Interop.Outlook;
using PritaTo.Client.Common;
using PritaTo.Client.Common.UI;
using PritaTo.Client.Common.Client;
using PritaTo.Client.Common.DataContracts;

namespace PritaTo.OutlookAddin.UI
{
    public partial class AttachmentsControl : FlowLayoutPanel
    {
        /// <summary>
        /// Backing field for ReadingPaneLayout; it is read only through the ThemeWindow property
        /// when choosing separator colors and dash style.
        /// </summary>
        private bool _readingPaneLayout;

        /// <summary>
        /// Whether to draw a border above the panel.
        /// </summary>
        public bool ShowTopBorder { get; set; }

        /// <summary>
        /// Whether to draw a border below the panel
        /// </summary>
        public bool ShowBottomBorder { get; set; }
            
        /// <summary>
        /// The layout of the attachments panel, whether inline with the attachments bar or with the reading pane bar.
        /// Setting this influences the theme colors used for drawing.
        /// </summary>
        public bool ReadingPaneLayout
        {
            get { return _readingPaneLayout; }
            set { _readingPaneLayout = value; }
        }

        public AttachmentsControl()
        {
            InitializeComponent();

            //Add an attachment when creating the control so that
            //the reading pane is aware of the height of an attachment.
            //This item will be removed as soon as we bind to a message.
            AttachmentItem placeholder = new AttachmentItem();
            placeholder.Text = "[attachments]";
            this.Controls.Add(placeholder);
        }

        #region Attachments display

        public void SetAttachments(IEnumerable<Attachment> attachments, ViewMessageManager manager, PritaToClient pt)
        {
			// The children are copied to a list before Clear so they can still be reached
			// afterwards. Controls.Clear does not dispose removed controls, so each is disposed
			// here, and disposal destroys each AttachmentItem's handle, which deletes its temp
			// files.
			var oldControls = this.Controls.Cast<Control>().ToList();
			this.Controls.Clear();
			foreach (var oldControl in oldControls)
			{
				oldControl.Dispose();
			}

            // Items are added in the order the attachments are enumerated. An empty sequence
            // leaves the panel empty, which also removes the placeholder.
            foreach (var att in attachments)
            {
                var item = new AttachmentItem();
                item.SetAttachment(att, manager, pt);
                // This replaces the item's designer margin of (0, 1, 1, 1).
                item.Margin = new Padding(0, 2, 1, 3);
                this.Controls.Add(item);
            }
        }

        #endregion

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            System.Drawing.Pen pen;

            // In the designer a red bottom line is always drawn and no top line, whatever
            // ShowTopBorder and ShowBottomBorder say.
            if (this.DesignMode)
            {
                pen = new System.Drawing.Pen(System.Drawing.Color.Red, 1);
            }
            else
            {
                pen = new System.Drawing.Pen(Theme.Current.GetColor(ThemeElement.Separator, this.ThemeWindow), 1f);
            }

            if (!this.DesignMode && Theme.Current.GetFlag(ThemeFlag.SeparatorLineDashed, this.ThemeWindow))
            {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            }

            if (!this.DesignMode && this.ShowTopBorder)
            {
                e.Graphics.DrawLine(pen, 0, 0, this.ClientRectangle.Width, 0);
            }

            if (this.DesignMode || this.ShowBottomBorder)
            {
                // The line sits at Height - 1 because that is the last visible pixel row; a line
                // at Height would be clipped.
                e.Graphics.DrawLine(pen, 0, this.ClientRectangle.Height - 1, this.ClientRectangle.Width, this.ClientRectangle.Height - 1);
            }
        }

        private ThemeWindow ThemeWindow
        {
            get
            {
                // True selects the ReadingPane theme colors; false selects the Inspector colors.
                return this.ReadingPaneLayout ? ThemeWindow.ReadingPane : ThemeWindow.Inspector;
            }
        }

        #region Save All Attachments

        private void miSaveAll_Click(object sender, EventArgs e)
        {
            var dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            dlg.Description = "Select the folder to save all attachments in.";

            var ret = dlg.ShowDialog(this);
            if (ret == DialogResult.OK)
            {
                bool overwriteExisting;
                // Returns false when the user chooses Cancel, or chooses No while every attachment
                // already exists; either case ends Save All before anything is written.
                if(!this.AskAboutExistingFiles(dlg.SelectedPath, out overwriteExisting))
                {
                    return;
                }

                // Paths written in this batch, compared case-insensitively like Windows file
                // names. For example, "Report.pdf" and "report.pdf" count as the same file here.
                var savedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                var progressDlg = new PleaseWaitForm();
                progressDlg.DoWork += (sender2, e2) =>
                {
                    // For each item, the inner loop retries the save. Each pass breaks to go to
                    // the next item, continues to retry the same item, or returns to end the whole
                    // batch.
                    foreach (AttachmentItem item in this.Controls)
                    {
                        while (true)
                        {
                            try
                            {
                                var savePath = item.GetSaveToDirectoryPath(dlg.SelectedPath);

                                // The on-disk check uses the path before any batch renaming, so
                                // with overwriting off a file that already exists is skipped
                                // rather than saved under a new name.
                                if (!overwriteExisting)
                                {
                                    if (System.IO.File.Exists(savePath))
                                    {
                                        //if overwrite existing is false, then we skip existing files
                                        break;
                                    }
                                }

                                // Example: if two attachments both become "report.pdf", the second
                                // is saved as "report (2).pdf" in the same folder.
                                savePath = MakeUniqueInBatch(savePath, savedPaths);

                                savedPaths.Add(savePath);

                                item.SaveToFile(savePath, progressDlg);
                                break;
                            }
                            catch(System.IO.IOException ex)
                            {
                                // ret is reused from the folder dialog's result. Retry saves the
                                // same item again, Abort stops all remaining items, and Ignore
                                // moves on to the next item.
                                ret = MessageBox.Show(this, "There was an error saving an attachment: " + ex.Message + "\n\nHow would you like to continue?", Client.Common.Branding.Current.ProductNameShort, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
                                if (ret == DialogResult.Retry)
                                {
                                    continue;
                                }
                                else if(ret == DialogResult.Abort)
                                {
                                    return;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            catch(OperationCanceledException)
                            {
                                // Cancelling stops the whole batch; files already saved stay on
                                // disk.
                                return;
                            }
                        }
                    }
                };

                // Show is modeless, so this method returns while the form runs its DoWork handler.
                progressDlg.Show(this);
            }
        }

        /// <summary>
        /// Look for existing files in the attachment save directory, and prompt the
        /// user to overwrite them if any collisions are found.
        /// </summary>
        /// <param name="dir">Directory path to prompt about.</param>
        /// <param name="overwriteExisting">True if the user wants to overwrite existing attachmetns, or false to save only new attachments.</param>
        /// <returns>True to continue with the operation, or false to cancel the operation.</returns>
        private bool AskAboutExistingFiles(string dir, out bool overwriteExisting)
        {
            // Set first because it is an out parameter. When nothing collides, true is returned
            // and the value has no effect.
            overwriteExisting = true;

            var numExisting = 0;
            string firstExisting = null;

            foreach (AttachmentItem item in this.Controls)
            {
                var path = item.GetSaveToDirectoryPath(dir);
                if(System.IO.File.Exists(path))
                {
                    if(firstExisting == null)
                    {
                        firstExisting = System.IO.Path.GetFileName(path);
                    }

                    numExisting++;
                }
            }

            // No collisions means there is nothing to ask, so the save goes ahead without a
            // prompt.
            if(numExisting == 0)
            {
                return true;
            }

            string prompt;

            // Example: with 3 attachments of which 2 exist, the text reads "2 of the 3 attachments
            // already exist…", and the No hint below is added.
            if (numExisting == 1)
            {
                prompt = "'" + firstExisting + "' already exists in this folder.  Would you like to overwrite it?";
            }
            else if (numExisting == this.Controls.Count)
            {
                prompt = "All " + numExisting + " attachments already exist in this folder.  Would you like to overwrite them?";
            }
            else
            {
                prompt = numExisting + " of the " + this.Controls.Count + " attachments already exist in this folder.  Would you like to overwrite them?";
            }

            // The hint about No is shown only when at least one attachment would still be saved.
            if(numExisting < this.Controls.Count)
            {
                prompt += "\n\nChoose No to save only the attachments that are not there yet.";
            }

            var ret = MessageBox.Show(this, prompt, Client.Common.Branding.Current.ProductNameShort, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

            if(ret == DialogResult.Cancel)
            {
                return false;
            }
            else if(ret == DialogResult.Yes)
            {
                overwriteExisting = true;
                return true;
            }
            else
            {
                // No means existing files are skipped; only files not yet on disk will be written.
                overwriteExisting = false;
                
                //If we don't overwrite, we'll be skipping all the files.
                //Just take that as a cancel to avoid a confusing no-op dialog.
                if(numExisting == this.Controls.Count)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the path unchanged if this batch has not used it. Otherwise it tries the
        /// suffixes " (2)" through " (999)" before the extension, checking only the batch set and
        /// not the disk. If all of them are taken, it returns the original path.
        /// </summary>
        private static string MakeUniqueInBatch(string path, HashSet<string> taken)
        {
            if (!taken.Contains(path))
            {
                return path;
            }

            var dirname = System.IO.Path.GetDirectoryName(path);
            var fileName = System.IO.Path.GetFileNameWithoutExtension(path);
            var extension = System.IO.Path.GetExtension(path);

            for (int i = 2; i < 1000; ++i)
            {
                var tryPath = System.IO.Path.Combine(dirname, fileName + " (" + i + ")" + extension);
                if(!taken.Contains(tryPath))
                {
                    return tryPath;
                }
            }

            return path;
        }

        #endregion
    }
}
