/*
 * A bare form that gives the sign-in flow a window it can own and post work to without ever being
 * shown. Closing it through the WM_CLOSE window message hides the tray icon and then kills the
 * program's processes, this one included.
 */
using System;
using System.Windows.Forms;

namespace PritaTo.Windows.Client
{
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components;
        private const Int32 WM_CLOSE = 0x0010;

        public MainForm()
        {
            InitializeComponent();

            CenterToScreen();
        }

        public void EnsureHiddenHandle()
        {
            if (!IsHandleCreated)
            {
                this.CreateHandle();

                CenterToScreen();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The icon has to be hidden before KillAll, because KillAll also kills this process.
            if (m.Msg == WM_CLOSE)
            {
                if (Program._myTrayContext != null)
                {
                    Program._myTrayContext.HideMyIcon();
                }
                CleanupHelper.KillAll();
            }
            base.WndProc(ref m);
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
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "MainForm";
        }
    }
}
