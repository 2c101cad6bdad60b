/*
 * These tests drive the client's Options windows through Windows Forms on the test thread.
 * AdvancedOptionsTests opens the advanced options dialog through TrayContext's private
 * AdvancedSettings handler. Meanwhile a timer on the same message loop finds the form, clicks both
 * mail test links and closes it, and BrowserLog captures the URLs opened. OptionsFormTests share
 * the Server collection's StandInServer. One checks that Check for updates replaces a stored error
 * status and records the check time. The other turns on error reporting and waits for a logged
 * marker to show up in the server's output.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.UI;
using PritaTo.Tests.Support;
using PritaTo.Windows.Client;
using Xunit;

namespace PritaTo.Tests.Options
{
    public class AdvancedOptionsTests
    {
        [Fact]
        public void SupportTabHandsTestMessagesToTheDefaultMailHandler()
        {
            var tray = new TrayContext();
            var timer = new Timer { Interval = 500 };
            timer.Tick += (sender, e) =>
            {
                // The timer may tick before the dialog exists, so it keeps ticking until the form
                // is found and stops only then, which makes the clicks run once.
                var form = Application.OpenForms.OfType<AdvancedOptionsForm>().FirstOrDefault();
                if (form == null)
                    return;
                timer.Stop();
                foreach (var name in new[] { "btnTestMapi", "btnTestMailTo" })
                {
                    var link = (LinkLabel)form.Controls.Find(name, true)[0];
                    // OnLinkClicked is not public, so it is invoked by reflection with the label's
                    // first link; this raises LinkClicked as a user's click would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                }
                form.Close();
            };

            var opened = BrowserLog.Capture(() =>
            {
                timer.Start();
                // AdvancedSettings is a private event handler, so reflection calls it with a null
                // sender and empty event arguments.
                typeof(TrayContext).GetMethod("AdvancedSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { null, EventArgs.Empty });
            }, 2);

            // Disposed and hidden after the capture, so neither the timer nor the tray icon
            // outlives the test.
            timer.Dispose();
            tray.HideMyIcon();
            Assert.Equal(2, opened.Length);
            // Each of the two links is expected to produce a mailto URL with the same test-message
            // subject.
            Assert.All(opened, url => Assert.StartsWith("mailto:?subject=PritaTo%20test%20message", url));
        }
    }

    [Collection("Server")]
    public class OptionsFormTests
    {
        /// <summary>
        /// Fixture shared by the Server collection; xUnit passes it to the constructor.
        /// </summary>
        private readonly StandInServer _server;

        public OptionsFormTests(StandInServer server)
        {
            _server = server;
        }

        [Fact]
        public void CheckForUpdatesFindsNoNewerVersionAndKeepsTheStatus()
        {
            // Starting from Error makes the change visible: the label shows the error text first
            // and Up-to-date only after the check.
            PritaToState.CurrentUser.LastUpdateStatus = InstallStatus.Error;
            using (var form = new OptionsForm())
            {
                form.Show();
                // Processes pending window messages so the shown form finishes loading before its
                // labels are read.
                Application.DoEvents();
                Assert.Equal("Error checking for or installing update.", Find(form, "lblStatus").Text);

                ((Button)Find(form, "btnCheckForUpdates")).PerformClick();

                Assert.Equal("Up-to-date", Find(form, "lblStatus").Text);
                Assert.NotEqual("Never", Find(form, "lblLastCheckForUpdates").Text);
            }
            // Once the form is disposed, the new status and a check time within the last minute
            // must remain in PritaToState.CurrentUser.
            Assert.Equal(InstallStatus.UpToDate, PritaToState.CurrentUser.LastUpdateStatus);
            Assert.True(DateTime.Now - PritaToState.CurrentUser.LastCheckForUpdate < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void ReportedErrorsReachTheServer()
        {
            // A unique marker lets the handler pick this test's report out of everything else the
            // server logs.
            var marker = "Options test error " + Guid.NewGuid();
            var reports = new BlockingCollection<string>();
            // Runs on the thread that reads the server's output, and the BlockingCollection lets
            // the test thread wait for a matching line.
            DataReceivedEventHandler onLine = (sender, e) =>
            {
                if (e.Data != null && e.Data.Contains(marker))
                    reports.Add(e.Data);
            };
            // Saved so the finally block can restore ReportErrors after the form's check box has
            // been set.
            var reportErrors = PritaToSettings.CurrentUser.ReportErrors;
            _server.OutputReceived += onLine;
            try
            {
                using (var form = new OptionsForm())
                {
                    form.Show();
                    Application.DoEvents();
                    ((CheckBox)Find(form, "chkReportErrors")).Checked = true;
                }
                // The marker is logged only after the form is disposed, and it is expected to
                // reach the server as a line beginning with Error report from.
                ErrorHandling.Log(marker);

                string report;
                // Waits up to 30 seconds for a matching server line before failing with the
                // message.
                Assert.True(reports.TryTake(out report, 30000), "The error report did not reach the server.");
                Assert.StartsWith("Error report from ", report);
            }
            finally
            {
                _server.OutputReceived -= onLine;
                PritaToSettings.CurrentUser.ReportErrors = reportErrors;
            }
        }

        /// <summary>
        /// Searches child controls recursively and takes the first match; if no control has that
        /// name, indexing the empty array throws IndexOutOfRangeException.
        /// </summary>
        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }
    }
}
