/*
 * Shows a clickable message strip made of an information icon docked left and an auto-sized label,
 * and the whole control grows and shrinks to fit the text. Mouse enter and leave on the bar, the
 * label or the icon all go through the same two handlers. These recolor the strip from the current
 * theme in either its highlight or its normal state. Clicks on either child are raised again as a
 * click on the bar itself, and ReadingPaneLayout chooses which theme window supplies the colors.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PritaTo.OutlookAddin.Properties;

namespace PritaTo.OutlookAddin.UI
{
	public class InformationBar : UserControl
	{
		private bool _readingPaneLayout;
		private Color _borderColor;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pic;
		private System.Windows.Forms.Label lblMessage;

		public InformationBar()
		{
			this.InitializeComponent();
		}

		public override string Text
		{
			get { return this.lblMessage.Text; }
			set { this.lblMessage.Text = value; }
		}

		public override ContextMenu ContextMenu
		{
			get
			{
				return base.ContextMenu;
			}

			set
			{
				base.ContextMenu = value;
				// The menu is also assigned to both children, so the same menu appears whether the
				// pointer is over the icon, the label or the bar's padding.
				this.lblMessage.ContextMenu = value;
				this.pic.ContextMenu = value;
			}
		}

		public bool ReadingPaneLayout
		{
			get
			{
				return _readingPaneLayout;
			}

			set
			{
				_readingPaneLayout = value;
				// Setting the layout at once repaints the bar in its normal colors, even if the
				// pointer is currently over it.
				UpdateColors(false);
			}
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			return base.GetPreferredSize(proposedSize);
		}

		private void InformationBar_MouseEnter(object sender, EventArgs e)
		{
			// A disabled bar gets no hover highlight, but leaving it still restores the normal
			// colors.
			if (this.Enabled)
			{
				UpdateColors(true);
			}
		}

		private void InformationBar_MouseLeave(object sender, EventArgs e)
		{
			UpdateColors(false);
		}

		private void UpdateColors(bool hover)
		{
			ThemeWindow themeWindow = ReadingPaneLayout ? ThemeWindow.ReadingPane : ThemeWindow.Inspector;
			this.BackColor = Theme.Current.GetColor(hover ? ThemeElement.MessageBarHighlight : ThemeElement.MessageBarBackground, themeWindow);
			this.lblMessage.ForeColor = Theme.Current.GetColor(hover ? ThemeElement.MessageBarHighlighText : ThemeElement.MessageBarText, themeWindow);
			// The border takes the fill color, so the one-pixel frame drawn in OnPaintBackground
			// blends into the background.
			this._borderColor = this.BackColor;
		}

		private void lblMessage_MouseEnter(object sender, EventArgs e)
		{
			this.InformationBar_MouseEnter(sender, e);
		}

		private void lblMessage_MouseLeave(object sender, EventArgs e)
		{
			this.InformationBar_MouseLeave(sender, e);
		}

		private void pic_MouseEnter(object sender, EventArgs e)
		{
			this.InformationBar_MouseEnter(sender, e);
		}

		private void pic_MouseLeave(object sender, EventArgs e)
		{
			this.InformationBar_MouseLeave(sender, e);
		}

		private void pic_Click(object sender, EventArgs e)
		{
			this.InvokeOnClick(this, e);
		}

		private void lblMessage_Click(object sender, EventArgs e)
		{
			this.InvokeOnClick(this, e);
			// Unlike an icon click, a label click reapplies the hover colors after the Click event
			// has been handled.
			UpdateColors(true);
		}

		private void InformationBar_SizeChanged(object sender, EventArgs e)
		{
			// Capping the label at the bar's width, with height 0 meaning no limit, makes the
			// auto-sized label wrap long messages onto more lines instead of widening the bar.
			this.lblMessage.MaximumSize = new Size(this.Width, 0);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			ControlPaint.DrawBorder(e.Graphics, ClientRectangle, _borderColor, ButtonBorderStyle.Solid);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.pic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pic)).BeginInit();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.AutoSize = true;
			this.lblMessage.Location = new System.Drawing.Point(1, 1);
			this.lblMessage.MinimumSize = new System.Drawing.Size(50, 0);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Padding = new System.Windows.Forms.Padding(20, 2, 1, 1);
			this.lblMessage.Size = new System.Drawing.Size(76, 16);
			this.lblMessage.TabIndex = 2;
			this.lblMessage.Text = "[message]";
			this.lblMessage.Click += new System.EventHandler(this.lblMessage_Click);
			this.lblMessage.MouseEnter += new System.EventHandler(this.lblMessage_MouseEnter);
			this.lblMessage.MouseLeave += new System.EventHandler(this.lblMessage_MouseLeave);
			// 
			// pic
			// 
			this.pic.Dock = System.Windows.Forms.DockStyle.Left;
			this.pic.Image = global::PritaTo.OutlookAddin.Properties.Resources.Information;
			this.pic.Location = new System.Drawing.Point(1, 1);
			this.pic.Margin = new System.Windows.Forms.Padding(0);
			this.pic.Name = "pic";
			this.pic.Padding = new System.Windows.Forms.Padding(2);
			this.pic.Size = new System.Drawing.Size(20, 16);
			this.pic.TabIndex = 3;
			this.pic.TabStop = false;
			this.pic.Click += new System.EventHandler(this.pic_Click);
			this.pic.MouseEnter += new System.EventHandler(this.pic_MouseEnter);
			this.pic.MouseLeave += new System.EventHandler(this.pic_MouseLeave);
			// 
			// InformationBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.pic);
			this.Controls.Add(this.lblMessage);
			this.MinimumSize = new System.Drawing.Size(100, 18);
			this.Name = "InformationBar";
			this.Padding = new System.Windows.Forms.Padding(1);
			this.Size = new System.Drawing.Size(100, 18);
			this.SizeChanged += new System.EventHandler(this.InformationBar_SizeChanged);
			this.MouseEnter += new System.EventHandler(this.InformationBar_MouseEnter);
			this.MouseLeave += new System.EventHandler(this.InformationBar_MouseLeave);
			((System.ComponentModel.ISupportInitialize)(this.pic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
