/*
 * ShowDialog or Show records the parent. OnLoad makes the form transparent and starts a UI timer
 * that makes it opaque after ShowDelayMilliseconds, and OnShown starts the BackgroundWorker with
 * Argument, which raises DoWork on a worker thread. When DoWork returns, the completion handler
 * runs on the UI thread, reports any error, chooses the result and closes the form. The Cancel
 * button only sets the flag the work can poll through CancellationPending and raises Cancel; the
 * worker is never stopped from here.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// A small wait dialog that runs DoWork on a background thread once it is shown and closes
    /// itself when the work ends. Message and DialogResult may be set from the worker. Unless
    /// ShowImmediately is set, the form stays transparent for its first half second, so quick work
    /// does not flash a window.
    /// </summary>
    public class PleaseWaitForm : Form
    {
        private const int ShowDelayMilliseconds = 500;

        private readonly Label _messageLabel;
        private readonly ProgressBar _progressBar;
        private readonly Button _cancelButton;
        private readonly BackgroundWorker _worker;
        private readonly System.Windows.Forms.Timer _showTimer;
        private readonly SynchronizationContext _context;
        private IWin32Window _parent;
        /// <summary>
        /// Null means no result was set, and completion then uses Cancel if the user cancelled,
        /// otherwise OK.
        /// </summary>
        private DialogResult? _workerResult;
        /// <summary>
        /// Written on the UI thread by the Cancel button and read from the worker through
        /// CancellationPending.
        /// </summary>
        private volatile bool _cancellationPending;

        public PleaseWaitForm()
        {
            _messageLabel = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(316, 36),
                AutoEllipsis = true,
                Text = "Please wait..."
            };
            _progressBar = new ProgressBar
            {
                Location = new Point(12, 54),
                Size = new Size(316, 16),
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30
            };
            _cancelButton = new Button
            {
                Location = new Point(253, 80),
                Size = new Size(75, 23),
                Text = "Cancel",
                Visible = false
            };
            _cancelButton.Click += CancelButton_Click;

            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(340, 82);
            Controls.Add(_messageLabel);
            Controls.Add(_progressBar);
            Controls.Add(_cancelButton);
            CancelButton = _cancelButton;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Branding.Current.ProductNameShort;
            ResumeLayout(false);

            _worker = new BackgroundWorker();
            _worker.DoWork += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            _showTimer = new System.Windows.Forms.Timer { Interval = ShowDelayMilliseconds };
            _showTimer.Tick += ShowTimer_Tick;

            _context = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
        }

        public event EventHandler<DoWorkEventArgs> DoWork;

        /// <summary>
        /// Raised when the user presses Cancel; setting e.Cancel keeps the form open until the work
        /// ends.
        /// </summary>
        public event CancelEventHandler Cancel;

        public string Message
        {
            get { return _messageLabel.Text; }
            set
            {
                if (InvokeRequired)
                {
                    // Called from the worker, the change is posted, so it appears later and
                    // reading Message straight after may still return the old text.
                    _context.Post(delegate { _messageLabel.Text = value; }, null);
                }
                else
                {
                    _messageLabel.Text = value;
                }
            }
        }

        public object Argument { get; set; }

        public bool SupportsCancellation
        {
            get { return _cancelButton.Visible; }
            set
            {
                _cancelButton.Visible = value;
                // 82 grows to 112 to make room for the button at y = 80, which is 23 high.
                ClientSize = new Size(ClientSize.Width, value ? 112 : 82);
            }
        }

        public bool CancellationPending
        {
            get { return _cancellationPending; }
        }

        public bool ShowImmediately { get; set; }

        public bool ForceActivateParentOnClose { get; set; }

        /// <summary>
        /// Set from the worker, the result is the one the form closes with when the work ends, so
        /// the form stays open while the worker still shows an error.
        /// </summary>
        public new DialogResult DialogResult
        {
            get { return base.DialogResult; }
            set
            {
                // Off the UI thread only the pending result is stored; completion applies it.
                _workerResult = value;
                if (!InvokeRequired)
                {
                    base.DialogResult = value;
                }
            }
        }

        public void CenterOnScreen()
        {
            StartPosition = FormStartPosition.CenterScreen;
            CenterToScreen();
        }

        public new void Show(IWin32Window owner)
        {
            _parent = owner;
            base.Show(owner);
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            _parent = owner;
            return base.ShowDialog(owner);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!ShowImmediately)
            {
                // At zero opacity the form is still Visible, so OnShown fires and the work starts
                // while nothing is seen.
                Opacity = 0;
                _showTimer.Start();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!_worker.IsBusy)
            {
                _worker.RunWorkerAsync(Argument);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stopping the timer keeps a late tick from changing the opacity of a closed form.
            _showTimer.Stop();
            base.OnFormClosed(e);
            if (ForceActivateParentOnClose)
            {
                if (Owner != null)
                {
                    Owner.Activate();
                }
                else if (_parent != null)
                {
                    // When no Owner was set, for example because owner was not a Form, the
                    // recorded window is brought forward through its raw handle.
                    SetForegroundWindow(_parent.Handle);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _showTimer.Dispose();
                _worker.Dispose();
            }
            base.Dispose(disposing);
        }

        private void ShowTimer_Tick(object sender, EventArgs e)
        {
            _showTimer.Stop();
            Opacity = 1;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            _cancellationPending = true;
            var args = new CancelEventArgs();
            Cancel?.Invoke(this, args);
            // With e.Cancel set, the form stays open with the button disabled. When the worker
            // ends, completion closes it with Cancel unless the worker set a result.
            if (args.Cancel)
            {
                _cancelButton.Enabled = false;
                Message = "Cancelling...";
                return;
            }
            // The form closes while the worker may still be running; completion later finds it
            // hidden and does not close it again.
            base.DialogResult = DialogResult.Cancel;
            Close();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DoWork?.Invoke(this, e);
        }

        /// <summary>
        /// Runs on the UI thread. A failed worker is reported through ErrorHandling and closes the
        /// form with Cancel.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ErrorHandling.Handle(this, e.Error);
                // A result the worker set before failing is kept; only when none was set does the
                // failure become Cancel.
                if (_workerResult == null)
                {
                    _workerResult = DialogResult.Cancel;
                }
            }
            // Example: if the worker set nothing and no cancel happened, the result is OK; if
            // Cancel was pressed and a handler kept the form open, it is Cancel; if the worker set
            // Retry, it is Retry.
            ApplyDialogResult(_workerResult ?? (_cancellationPending ? DialogResult.Cancel : DialogResult.OK));
            if (!IsDisposed && Visible)
            {
                Close();
            }
        }

        private void ApplyDialogResult(DialogResult result)
        {
            // After the Cancel button has already closed the form, its Cancel result stays and no
            // worker result overwrites it.
            if (!IsDisposed && Visible)
            {
                base.DialogResult = result;
            }
        }

        /// <summary>
        /// Used by OnFormClosed to activate the parent when it is known only as a window handle.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
