/*
 * The layout is built in code. OnLoad then starts one NetworkDiagnostics run and hooks its
 * TestProgress and Complete events before starting the tests. Each event goes through
 * RunOnUIThread, which moves the update onto the UI thread and drops it if the form has been
 * disposed by then. TestProgress inserts or updates a list row keyed by the test id, and Complete
 * replaces the status line.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PritaTo.Client.Common.Support;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Runs the network diagnostics when loaded and lists each test with its result as it comes
    /// in; the same lines go to the diagnostics log.
    /// </summary>
    public class NetworkDiagnosticsForm : Form
    {
        private readonly ListView _testList;
        private readonly Label _statusLabel;
        private readonly Button _closeButton;
        private readonly SynchronizationContext _context;

        public NetworkDiagnosticsForm()
        {
            _testList = new ListView
            {
                Location = new Point(12, 12),
                Size = new Size(576, 300),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                View = View.Details,
                FullRowSelect = true,
                HeaderStyle = ColumnHeaderStyle.Nonclickable
            };
            _testList.Columns.Add("Test", 480);
            _testList.Columns.Add("Result", 80);
            _statusLabel = new Label
            {
                Location = new Point(12, 325),
                Size = new Size(480, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Text = "Running tests..."
            };
            // DialogResult Cancel together with CancelButton lets both the button and Esc close
            // the form when it is shown modally.
            _closeButton = new Button
            {
                Location = new Point(513, 322),
                Size = new Size(75, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                DialogResult = DialogResult.Cancel,
                Text = "Close"
            };

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(600, 357);
            Controls.Add(_testList);
            Controls.Add(_statusLabel);
            Controls.Add(_closeButton);
            CancelButton = _closeButton;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Network Diagnostics - " + Branding.Current.ProductNameShort;
            ResumeLayout(false);

            // Captured in the constructor, so the form should be created on the UI thread for
            // posted updates to run there.
            _context = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            var diagnostics = new NetworkDiagnostics();
            // Handlers are attached before StartTests, so reports raised as soon as the tests
            // begin are not missed.
            diagnostics.TestProgress += (id, text, result) => RunOnUIThread(() => ShowTestProgress(id, text, result));
            diagnostics.Complete += (result) => RunOnUIThread(() => ShowComplete(result));
            diagnostics.StartTests();
        }

        /// <summary>
        /// The tests report from worker threads and may still do so after the form has closed.
        /// </summary>
        private void RunOnUIThread(Action action)
        {
            if (InvokeRequired)
            {
                // The posted delegate runs later, so IsDisposed is checked when it runs, not when
                // it is posted.
                _context.Post(delegate
                {
                    if (!IsDisposed)
                    {
                        action();
                    }
                }, null);
            }
            else if (!IsDisposed)
            {
                action();
            }
        }

        /// <summary>
        /// Each test reports first with a null result and later with its outcome, under the same id.
        /// </summary>
        private void ShowTestProgress(string id, string text, bool? result)
        {
            // Items[id] looks rows up by the key given to Items.Add, so the pending and final
            // reports for one id update the same row.
            ListViewItem item = _testList.Items[id];
            if (item == null)
            {
                item = _testList.Items.Add(id, text, 0);
                // The empty Result cell makes SubItems[1] exist for the line that sets the result.
                item.SubItems.Add("");
            }
            item.Text = text;
            // A null result shows Pending, true shows Passed and false shows Failed. Only Failed
            // rows are dark red; any other report resets the colour.
            item.SubItems[1].Text = result == null ? "Pending" : (result.Value ? "Passed" : "Failed");
            item.ForeColor = result == false ? Color.DarkRed : SystemColors.WindowText;
        }

        private void ShowComplete(bool result)
        {
            _statusLabel.Text = result
                ? "All tests passed."
                : "Some tests failed. The details are in the diagnostics log.";
        }
    }
}
