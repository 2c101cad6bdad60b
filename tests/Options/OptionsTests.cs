using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using PritaTo.Client.Common;
using PritaTo.Client.Common.UI;
using PritaTo.Tests.Support;
using Xunit;

namespace PritaTo.Tests.Options
{
    public class AdvancedOptionsTests
    {
        [Fact]
        public void SettingsGridWritesThroughToSettings()
        {
            var settings = PritaToSettings.CurrentUser;
            var threshold = settings.LargeAttachmentSoftThreshold;
            var logging = settings.AdvancedLogging;
            try
            {
                EditAsGrid(new OutlookAddinAdvancedOptionsBrowsableWrapper(), "Large Attachment Detection Threshold", "20");
                EditAsGrid(new MailAppOptionsBrowsableWrapperBase(), "Advanced Logging", (!logging).ToString());

                Assert.Equal(20L * 1024 * 1024, settings.LargeAttachmentSoftThreshold);
                Assert.Equal(!logging, settings.AdvancedLogging);
            }
            finally
            {
                settings.LargeAttachmentSoftThreshold = threshold;
                settings.AdvancedLogging = logging;
            }
        }

        [Fact]
        public void TestMessagesReachTheDefaultMailHandler()
        {
            var opened = BrowserLog.Capture(() =>
            {
                SendTestMessageHelper.TestMapi(false);
                SendTestMessageHelper.TestMailTo("bob@example.org");
            }, 2);

            Assert.Equal(2, opened.Length);
            Assert.All(opened, url => Assert.Contains("subject=PritaTo%20test%20message", url));
            Assert.StartsWith("mailto:?subject=", opened[0]);
            Assert.StartsWith("mailto:bob@example.org?subject=", opened[1]);
        }

        /// <summary>
        /// Edits a row the way the property grid does: found by its shown name, typed as text.
        /// </summary>
        private static void EditAsGrid(object wrapper, string displayName, string text)
        {
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(wrapper))
            {
                if (property.DisplayName == displayName)
                {
                    property.SetValue(wrapper, property.Converter.ConvertFromInvariantString(text));
                    return;
                }
            }
            throw new ArgumentException("No row named " + displayName);
        }
    }

    [Collection("Server")]
    public class OptionsFormTests
    {
        private readonly StandInServer _server;

        public OptionsFormTests(StandInServer server)
        {
            _server = server;
        }

        [Fact]
        public void CheckForUpdatesFindsNoNewerVersionAndKeepsTheStatus()
        {
            PritaToState.CurrentUser.LastUpdateStatus = InstallStatus.Error;
            using (var form = new OptionsForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal("Error checking for or installing update.", Find(form, "lblStatus").Text);

                ((Button)Find(form, "btnCheckForUpdates")).PerformClick();

                Assert.Equal("Up-to-date", Find(form, "lblStatus").Text);
                Assert.NotEqual("Never", Find(form, "lblLastCheckForUpdates").Text);
            }
            Assert.Equal(InstallStatus.UpToDate, PritaToState.CurrentUser.LastUpdateStatus);
            Assert.True(DateTime.Now - PritaToState.CurrentUser.LastCheckForUpdate < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void ReportedErrorsReachTheServer()
        {
            var marker = "Options test error " + Guid.NewGuid();
            var reports = new BlockingCollection<string>();
            DataReceivedEventHandler onLine = (sender, e) =>
            {
                if (e.Data != null && e.Data.Contains(marker))
                    reports.Add(e.Data);
            };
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
                ErrorHandling.Log(marker);

                string report;
                Assert.True(reports.TryTake(out report, 30000), "The error report did not reach the server.");
                Assert.StartsWith("Error report from ", report);
            }
            finally
            {
                _server.OutputReceived -= onLine;
                PritaToSettings.CurrentUser.ReportErrors = reportErrors;
            }
        }

        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }
    }
}
