/*
 * Runs queued IProcessMessageAction work one item at a time on the GUI thread, shows a progress
 * window when enough items are waiting, shows tray balloon notifications and raises a periodic
 * event. QueueAction and ShowNotification move calls from other threads onto the GUI thread with
 * BeginInvoke. After every enqueue, finished action or cancel, ContinueProcessing sets the
 * window's visibility, the processing flag and the timer. Each timer tick dequeues one action, and
 * PerformAction runs it. EnvelopeMetadata holds a message's subject, sender and send time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    public class ProcessMessagesForm : Form
    {
        /// <summary>
        /// Touched only on the GUI thread: QueueAction marshals there first, and ContinueProcessing
        /// throws from any other thread.
        /// </summary>
        private Queue<IProcessMessageAction> _actions = new Queue<IProcessMessageAction>();
        /// <summary>
        /// Set by ContinueProcessing to whether items remained; timer_Tick ignores ticks while it
        /// is false.
        /// </summary>
        private bool _processing;
        /// <summary>
        /// Repeats of the same exception message are logged only once; "A","A","B" logs A, then B.
        /// </summary>
        private string _lastErrorMessage;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label lblMessage;
        private Button btnCancel;
        private PritaTo.Client.Common.UI.AnimatedImage animatedImage1;
        private Timer timer;
        private Timer timerCheckForUpdate;
        private NotifyIcon notifyIcon;
        private Timer timerGeneric;
        
		/// <summary>
		/// Raised every 5000 ms by timerGeneric on the GUI thread, and only when there are
		/// subscribers.
		/// </summary>
		public event EventHandler GenericTimerTick;
        public ProcessMessagesForm()
        {
            InitializeComponent();
            this.animatedImage1.Text = "";
        }
        
        public void QueueAction(IProcessMessageAction action)
        {
            if (this.InvokeRequired)
            {
                // Returns at once, and the same call runs again later on the GUI thread.
                this.BeginInvoke(new QueueActionDelegate(QueueAction), action);
                return;
            }

            _actions.Enqueue(action);
            // When processing is already under way, the running timer picks up the new item, so
            // nothing needs to restart.
            if (!IsProcessing)
            {
                ContinueProcessing();
            }
        }

        public void ShowNotification(string title,string message, ToolTipIcon icon)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ShowNotificationDelegate(ShowNotification), title, message, icon);
                return;
            }

            notifyIcon.Visible = true;
            // Shows the balloon for 15000 ms; notifyIcon_BalloonTipClosed hides the tray icon
            // again afterwards.
            notifyIcon.ShowBalloonTip(15000, title, message, icon);
        }

        public bool IsProcessing
        {
            get { return _processing; }
        }
		
		private delegate void QueueActionDelegate(IProcessMessageAction action);

        delegate void ShowNotificationDelegate(string title, string message, ToolTipIcon icon);

        private void ContinueProcessing()
        {
            if (this.InvokeRequired)
            {
                throw new ApplicationException("ContinueProcessing() must be called from GUI thread.");
            }

            // Recomputed on every call, so the window hides as the queue drains; with a threshold
            // of 2, three items show it and two hide it.
            this.Visible = (_actions.Count > PritaToSettings.CurrentUser.ShowProcessingWindowThreshold);

            if (_actions.Count == 0)
            {
                _processing = false;
                this.timer.Stop();
                SetProgress("No pending actions."); 
                this.animatedImage1.Visible = false;
            }
            else
            {
                _processing = true;
                 
               this.animatedImage1.Visible = true;
                this.animatedImage1.Text = _actions.Count.ToString() + " items remaining";
              
                this.timer.Start();
            }
        }

       

        private void PerformAction(IProcessMessageAction action)
        {
            
            try
            {
                // Runs synchronously on the GUI thread; the action reports progress through
                // SetProgress and gets this form as a second argument.
                action.Process(SetProgress, this);
            }
            catch (Exception exc)
            {
                if (exc.Message != _lastErrorMessage)
                {
                    ErrorHandling.Log(exc, false);
                    _lastErrorMessage = exc.Message;
                }
            }

            // Called whether or not the action failed, so one exception never stalls the rest of
            // the queue.
            ContinueProcessing();
        }

        private void SetProgress(string message)
        {
            this.lblMessage.Text = message;
        }
        
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Discards every pending action; ContinueProcessing then sees an empty queue and stops
            // the timer.
            _actions.Clear();
            ContinueProcessing();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (!_processing)
            {
                return;
            }
            if (_actions.Count == 0)
            {
                return;
            }

            IProcessMessageAction action = _actions.Dequeue();
            PerformAction(action);
        }

        private void timerCheckForUpdate_Tick(object sender, EventArgs e)
        {
        }

        private void notifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Timers start once the window handle exists, so their ticks arrive through this
            // form's message loop.
            timerCheckForUpdate.Start();
            this.timerGeneric.Start();
        }

        private void timerGeneric_Tick(object sender, EventArgs e)
        {
			if(this.GenericTimerTick != null)
			{
				GenericTimerTick(this,EventArgs.Empty);
			}
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessMessagesForm));
            this.label1 = new Label();
            this.lblMessage = new Label();
            this.btnCancel = new Button();
            this.timer = new Timer(this.components);
            this.timerCheckForUpdate = new Timer(this.components);
            this.notifyIcon = new NotifyIcon(this.components);
            this.timerGeneric = new Timer(this.components);
            this.animatedImage1 = new PritaTo.Client.Common.UI.AnimatedImage();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please wait...";
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 36);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(417, 55);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(354, 94);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // timer
            // 
            this.timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // timerCheckForUpdate
            // 
            this.timerCheckForUpdate.Enabled = true;
            this.timerCheckForUpdate.Interval = 60000;
            this.timerCheckForUpdate.Tick += new EventHandler(this.timerCheckForUpdate_Tick);
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "PritaTo";
            this.notifyIcon.BalloonTipClosed += new EventHandler(this.notifyIcon_BalloonTipClosed);
            // 
            // timerGeneric
            // 
            this.timerGeneric.Enabled = true;
            this.timerGeneric.Interval = 5000;
            this.timerGeneric.Tick += new EventHandler(this.timerGeneric_Tick);
            // 
            // animatedImage1
            // 
            this.animatedImage1.Image = PritaTo.OutlookAddin.Properties.Resources.LoadingAnimationSmall;
            this.animatedImage1.Location = new System.Drawing.Point(12, 94);
            this.animatedImage1.Name = "animatedImage1";
            this.animatedImage1.Size = new System.Drawing.Size(171, 23);
            this.animatedImage1.TabIndex = 3;
            // 
            // ProcessMessagesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(441, 129);
            this.ControlBox = false;
            this.Controls.Add(this.animatedImage1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProcessMessagesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "PritaTo";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Plain data holder; SentOn is nullable, so a message can lack a send time.
    /// </summary>
    public class EnvelopeMetadata
    {
        public string Subject { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public DateTime? SentOn { get; set; }
    }
}
