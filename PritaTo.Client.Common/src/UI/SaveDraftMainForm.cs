/*
 * A bare 160 by 57 window titled PritaTo, with no icon and no controls of its own, centred on the
 * screen as soon as it is built.
 */
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
	public class SaveDraftMainForm : Form
	{
		private System.ComponentModel.IContainer components = null;

		public SaveDraftMainForm()
		{
			InitializeComponent();

			CenterToScreen();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(160, 57);
			Name = "SaveDraftMainForm";
			ShowIcon = false;
			Text = "PritaTo";
			ResumeLayout(false);
		}

		#endregion
	}
}
