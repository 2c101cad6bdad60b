/*
 * Handles the "-printer" command. It takes the file from the third argument or from a file dialog,
 * checks that the file exists, starts a background sweep of stale temporary PDFs, and opens a
 * compose window with the file attached. Print returns 1 when the user cancels or the file is
 * missing, and 0 once compose is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

using PritaTo.Client.API;
using PritaTo.Client.Common;

namespace PritaTo.Windows.Client
{
    public class Printer
    {
        private const string TEMP_PDF_SUBDIR = @"PritaTo\SendAsProtectedMessage";

        public static int Print(List<string> arguments)
        {
            string file;

            if (arguments[1] != "-printer")
            {
                throw new ArgumentException("Invalid argument. Must use -printer switch.");
            }

            // With only the executable and "-printer", as in ["app.exe", "-printer"], there is no
            // path, so the user picks a file; any arguments after the third are ignored.
            if (arguments.Count < 3)
            {
                // Open file dialog
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "PDF Files|*.pdf|All Files|*.*||";
                dlg.Title = "Select a file to send with PritaTo";

                var result = dlg.ShowDialog();
                if (result != DialogResult.OK)
                {
                    return 1;
                }

                file = dlg.FileName;
            }
            else
            {
                file = arguments[2];
            }

            if (!File.Exists(file))
            {
                MessageBox.Show("The file to be sent was not found.\n(" + file + ")", Branding.Current.ProductNameShort, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            // The sweep runs on a thread-pool task that is not awaited, so compose opens while old
            // files are still being removed.
            Task.Factory.StartNew(DeleteOldTempFiles);

            DraftMessage draft = new DraftMessage();
            draft.SetAgentName(PritaToClientWrapper.ClientUserAgent);
            draft.AddAttachment(file);
            draft.ShowCompose();

            return 0;
        }

        private static void DeleteTempPDF(string tempPDF)
        {
            // Both paths go through FileInfo.FullName, so relative or differently written paths
            // are compared as full paths; the prefix test ignores case.
            string prepTemp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), TEMP_PDF_SUBDIR);
            string pdfFullPath = new System.IO.FileInfo(tempPDF).FullName;
            string tempFolderFullPath = new System.IO.FileInfo(prepTemp).FullName;
            // only delete if we are in the prep temp folder
            if (pdfFullPath.StartsWith(tempFolderFullPath, StringComparison.InvariantCultureIgnoreCase))
            {
                // Clean up temp file
                try
                {
                    File.Delete(tempPDF);
                }
                catch
                { }
            }
        }

        private static void DeleteOldTempFiles()
        {
            try
            {
                string prepTemp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), TEMP_PDF_SUBDIR);
                if (Directory.Exists(prepTemp))
                {
                    foreach (string tempFile in Directory.GetFiles(prepTemp, "*.pdf"))
                    {
                        DateTime modified = File.GetLastWriteTime(tempFile);
                        // A file counts as old once a full day has passed since its last write:
                        // written at 10:00 on one day, it is deleted by sweeps after 10:00 the
                        // next day. Any exception ends the whole sweep silently and leaves the
                        // remaining files for a later run.
                        if (modified.AddDays(1).CompareTo(DateTime.Now) < 0)
                        {
                            File.Delete(tempFile);
                        }
                    }
                }
            }
            catch
            { }
        }
    }
}
