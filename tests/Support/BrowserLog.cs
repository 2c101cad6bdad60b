/*
 * Helpers for tests that drive UI code in this process. Capture points the browser log variable at
 * a fresh temp file and runs the action. It then polls the file while pumping window messages, and
 * finally always clears the variable and deletes the file. CloseNext runs a 200 ms WinForms timer
 * during the action; on a tick it closes the first modal form other than a wait form and keeps its
 * text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace PritaTo.Tests.Support
{
    /// <summary>
    /// Collects the URLs this process opens through the browser stand-in (stubs/bin/xdg-open).
    /// </summary>
    public static class BrowserLog
    {
        public static string[] Capture(Action action, int expected = 1)
        {
            var log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PRITATO_BROWSER_LOG", log);
            try
            {
                action();
                var waited = Stopwatch.StartNew();
                string[] lines;
                // Stops at the expected line count or after 30 seconds; on timeout it returns the
                // shorter list without failing.
                while ((lines = File.ReadAllLines(log)).Length < expected && waited.ElapsedMilliseconds < 30000)
                {
                    // Pumping messages lets the action's windows and callbacks keep running while
                    // the test polls.
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                return lines;
            }
            finally
            {
                Environment.SetEnvironmentVariable("PRITATO_BROWSER_LOG", null);
                File.Delete(log);
            }
        }
    }

    /// <summary>
    /// Closes the next dialog the action shows, and hands back its message.
    /// </summary>
    public static class Dialogs
    {
        public static string CloseNext(Action action)
        {
            string shown = null;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    // A wait form stays open while its worker shows the dialog; the dialog may
                    // run on the worker's thread.
                    if (form.Modal && !(form is Client.Common.UI.PleaseWaitForm))
                    {
                        var textField = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        // Message boxes keep their text in a private msgbox_text field; other
                        // forms report their title.
                        shown = textField != null ? (string)textField.GetValue(form) : form.Text;
                        timer.Stop();
                        if (form.InvokeRequired)
                            form.BeginInvoke((Action)form.Close);
                        else
                            form.Close();
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            // Null if no modal dialog appeared during the action.
            return shown;
        }
    }
}
