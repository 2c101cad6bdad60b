/*
 * Shows a read-only message header: a clickable stamp image, the sent time, the sender, the
 * subject, a recipient list and an optional expiry row. All child controls sit in an inner
 * auto-scrolling panel, with a one-pixel border strip docked beneath it. Every layout pass places
 * the children by hand in DPI-scaled pixels, subtracts the scroll offset, and then reapplies the
 * theme colors chosen by ReadingPaneLayout. Clicking the stamp shows the control's
 * ContextMenuStrip under it. The menu's opening and closing are tracked so the stamp keeps its
 * hover color while the menu is open.
 */
using PritaTo.Client.Common;
using PritaTo.Client.Common.DataContracts;
using PritaTo.Client.Common.UI;
using PritaTo.OutlookAddin.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PritaTo.Client.Common.Enums;

namespace PritaTo.OutlookAddin.UI
{
	public class ViewMessageHeaderControl : Panel
	{
		public delegate void ActionClickEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Stamp size in 96-DPI pixels. UpdateLayout scales it by the screen DPI, while
		/// CreateControls uses it unscaled to centre the image with padding.
		/// </summary>
		const int STAMP_WIDTH = 80;
		const int STAMP_HEIGHT = 72;

		private Panel _scrollPanel;
		private Panel _bottomBorder;
		private PritaTo.Client.Common.UI.PictureBoxWithInterpolationMode _pbStamp;
		private TextBox _txtSubject;
		private RecipientControl _rcptSender;
		private RecipientListControl _rcptListTo;
		private TextBox _txtSent;
		private Label _lblExpires;
		private TextBox _txtExpires;
		/// <summary>
		/// True between the context menu's Opening and Closing events; while it is set, leaving the
		/// stamp does not clear its highlight.
		/// </summary>
		private bool _isContextMenuOpen;
		/// <summary>
		/// Remembers the menu whose events are hooked, so they can be unhooked from it when
		/// ContextMenuStrip is replaced.
		/// </summary>
		private ContextMenuStrip _lastContextMenuStrip;
		private bool _readingPaneLayout;

		public ViewMessageHeaderControl()
		{
			CreateControls();
		}

		public bool ReadingPaneLayout
		{
			get
			{
				return _readingPaneLayout;
			}
			set
			{
				if (value != _readingPaneLayout)
				{
					_readingPaneLayout = value;
					// Only a real change triggers this. Update repaints invalid areas but does not
					// run layout, so the matching colors are applied by UpdateColors on the next
					// layout pass. The stamp's hover handlers read the new value at once through
					// ThemeWindow.
					this.Update();
				}
			}
		}

		/// <summary>
		/// Read only by UpdateColors: true paints the bottom strip in the separator color, false
		/// paints it in the background color so it vanishes.
		/// </summary>
		public bool ShowBottomBorder
		{
			get;
			set;
		}

		public User Sender
		{
			get
			{
				return this._rcptSender.User;
			}
			set
			{
				this._rcptSender.User = value;
			}
		}

		public IEnumerable<AuthenticationMethod> SenderAuthMethod
		{
			get { return null; }
			set {}
		}

		public string Subject
		{
			get
			{
				return this._txtSubject.Text;
			}
			set
			{
				this._txtSubject.Text = value;
			}
		}

		public IEnumerable<Recipient> Recipients
		{
			set
			{
				this._rcptListTo.SetRecipients(value);
				// The list is made visible and a layout is forced so the expiry row below it is
				// placed under the list's new height.
				this._rcptListTo.Visible = true;
				this.PerformLayout();
			}
		}

		public void SetSentAndExpiration(DateTime sent, TimeSpan? expiration)
		{
			this._txtSent.Text = StringFormatters.DisplayLongDateTime(sent, TimeZoneInfo.Local, false);
			// A null or zero expiration hides the expiry row. Otherwise the row shows the absolute
			// expiry time followed by the duration in parentheses: sent at 10:00 with 2 hours
			// gives the 12:00 timestamp, then the formatted two-hour span.
			if (expiration.HasValue && expiration.Value != TimeSpan.Zero)
			{
				this._lblExpires.Visible = true;
				this._txtExpires.Visible = true;
				string text = string.Format("{0} ({1})",
					StringFormatters.DisplayLongDateTime(sent.Add(expiration.Value), TimeZoneInfo.Local, false),
					StringFormatters.DisplayTimeSpan(expiration.Value, true, true));
				this._txtExpires.Text = text;
			}
			else
			{
				this._lblExpires.Visible = false;
				this._txtExpires.Visible = false;
			}
		}

		/// <summary>
		/// Scrolling belongs to the inner panel. CreateControls turns base.AutoScroll off, so only
		/// the inner panel's scroll bars appear.
		/// </summary>
		public override bool AutoScroll
		{
			get
			{
				return _scrollPanel.AutoScroll;
			}

			set
			{
				_scrollPanel.AutoScroll = value;
			}
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			UpdateLayout();
		}

		/// <summary>
		/// Screen DPI divided by 96, measured on the first layout and then cached. At 144 DPI it is
		/// 1.5 in both directions.
		/// </summary>
		private SizeF? _scale;

		private void UpdateLayout()
		{
			this.SuspendLayout();
			if (!_scale.HasValue)
			{
				// A Graphics for window handle zero, the desktop, reports the screen's DPI.
				using (var g = Graphics.FromHwnd(IntPtr.Zero))
				{
					_scale = new SizeF(g.DpiX / 96.0f, g.DpiY / 96.0f);
				}
			}

			float commandBarHeight = 5;
			int toprow = (int)(commandBarHeight * _scale.Value.Height);
			float leftMarginWidth = 5;
			int leftmargin = (int)(leftMarginWidth * _scale.Value.Width);

			// Children live in the scroll panel's coordinates, so the current scroll position is
			// subtracted from every location to keep the content aligned while scrolled.
			Size offset = new Size(_scrollPanel.HorizontalScroll.Value, _scrollPanel.VerticalScroll.Value);
			int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;

			// Lock stamp button to top and left edges of control.
			_pbStamp.Location = Point.Subtract(new Point(leftmargin, toprow), offset);
			// At a scale of 1.5 the stamp becomes 120x108.
			_pbStamp.Size = new Size((int)(STAMP_WIDTH * _scale.Value.Width), (int)(STAMP_HEIGHT * _scale.Value.Height));

			// Width left for text beside the stamp, after three margins, the stamp and a vertical
			// scroll bar. Width 600 at 96 DPI with a 17-pixel bar gives 600 - 15 - 80 - 17 = 488.
			int availableWidthRight = this.Width - leftmargin * 3 - _pbStamp.Width - scrollBarWidth;
			int rightcolumn = _pbStamp.Right + leftmargin;
			_txtSent.Location = Point.Subtract(new Point(rightcolumn + 2, toprow), offset);
			_txtSent.Size = new Size(availableWidthRight, _txtSent.GetPreferredSize(new Size(int.MaxValue, 0)).Height);

			this._rcptSender.Size = this._rcptSender.GetPreferredSize(new Size(int.MaxValue, 0));
			// Centres the sender vertically on the stamp: top row plus half the stamp's height,
			// minus half the sender's own height.
			this._rcptSender.Location = Point.Subtract(new Point(rightcolumn, toprow + _pbStamp.Height / 2 - this._rcptSender.Size.Height / 2), offset);
			this._rcptSender.Font = new Font(this.Font.FontFamily, 14.0f, FontStyle.Regular, GraphicsUnit.Point, 0);

			this._rcptSender.ThemeWindow = this.ThemeWindow;

			_txtSubject.Size = new Size(availableWidthRight, _txtSubject.GetPreferredSize(new Size(int.MaxValue, 0)).Height);
			// Aligns the subject's bottom edge with the stamp's bottom edge.
			_txtSubject.Location = Point.Subtract(new Point(rightcolumn, toprow + _pbStamp.Height - _txtSubject.Height), offset);
			_txtSubject.Font = new Font(this.Font.FontFamily, 12.0f, FontStyle.Regular, GraphicsUnit.Point, 0);

			// Next we line up the first column of labels and figure out the width of Recipients list.

			int bottomrow = toprow + _pbStamp.Height + toprow;
			float rightMarginWidth = 30;

			// Minimum width of the label column is 30 scaled pixels. It widens to fit the Expires
			// label plus one margin when that row is visible.
			int col1width = (int)(rightMarginWidth * _scale.Value.Width);
			if (_lblExpires.Visible)
			{
				col1width = Math.Max(col1width, _lblExpires.GetPreferredSize(new Size(int.MaxValue, 0)).Width + leftmargin);
			}

			int leftcolumn = leftmargin;
			rightcolumn = leftmargin;
			// The recipient list starts at toprow + stamp height + toprow, which leaves the same
			// gap below the stamp as above it.
			_rcptListTo.Location = Point.Subtract(new Point(rightcolumn, bottomrow), offset);

			_rcptListTo.LabelColumnWidth = col1width;
			// Sized after LabelColumnWidth is set, so its preferred size accounts for the label
			// column.
			_rcptListTo.Size = _rcptListTo.GetPreferredSize(Size.Empty);

			this._rcptListTo.ThemeWindow = this.ThemeWindow;

			// Line up the second column of controls.

			bottomrow += _rcptListTo.Size.Height;
			// The expiry row goes directly under the recipient list: the label in the first
			// column, and the value starting at that column's right edge.
			rightcolumn = leftcolumn + col1width;
			int availableWidth = this.Width - rightcolumn - leftmargin - scrollBarWidth;

			if (_lblExpires.Visible)
			{
				_lblExpires.Location = Point.Subtract(new Point(leftcolumn, bottomrow), offset);
				_lblExpires.Size = new Size(col1width, _rcptListTo.RowHeight);

				// The value sits one pixel lower than its label.
				_txtExpires.Location = Point.Subtract(new Point(rightcolumn, bottomrow + 1), offset);
				_txtExpires.Size = new Size(availableWidth, _rcptListTo.RowHeight);
			}

			// Set colors.
			UpdateColors();

			this.ResumeLayout();
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.ContextMenuStripChanged"/> event.
		/// </summary>
		/// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnContextMenuStripChanged(EventArgs e)
		{
			// Handlers move from the old menu to the new one, so the open flag always follows
			// whichever menu is current.
			if (_lastContextMenuStrip != null)
			{
				this._lastContextMenuStrip.Opening -= new CancelEventHandler(ContextMenuStrip_Opening);
				this._lastContextMenuStrip.Closing -= new ToolStripDropDownClosingEventHandler(ContextMenuStrip_Closing);
			}

			base.OnContextMenuStripChanged(e);

			if (this.ContextMenuStrip != null)
			{
				this.ContextMenuStrip.Opening += new CancelEventHandler(ContextMenuStrip_Opening);
				this.ContextMenuStrip.Closing += new ToolStripDropDownClosingEventHandler(ContextMenuStrip_Closing);
			}

			_lastContextMenuStrip = this.ContextMenuStrip;
		}

		private void ContextMenuStrip_Closing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			// Closing puts the stamp back to the background color, because MouseLeave skipped that
			// while the menu was open.
			_pbStamp.BackColor = Theme.Current.GetColor(ThemeElement.Background, ThemeWindow);
			_isContextMenuOpen = false;
		}

		void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			_isContextMenuOpen = true;
		}

		private void UpdateColors()
		{
			ThemeWindow themeWindow = ReadingPaneLayout ? ThemeWindow.ReadingPane : ThemeWindow.Inspector;

			SetBackgroundColor(Theme.Current.GetColor(ThemeElement.Background, themeWindow));
			SetLabelColor(Theme.Current.GetColor(ThemeElement.Label, themeWindow));
			// The foreground uses the Text color in the reading pane and the Label color in the
			// inspector.
			this.ForeColor = ReadingPaneLayout ? Theme.Current.GetColor(ThemeElement.Text, themeWindow) : Theme.Current.GetColor(ThemeElement.Label, themeWindow);
			// The sent time mixes the foreground and background through ColorExtensions.Blend with
			// a factor of 0.65, instead of using the plain foreground like the subject.
			this._txtSent.ForeColor = ColorExtensions.Blend(this.ForeColor, this.BackColor, 0.65);
			this._txtExpires.ForeColor = this.ForeColor;
			this._txtSubject.ForeColor = this.ForeColor;
			if (ShowBottomBorder)
			{
				this._bottomBorder.BackColor = Theme.Current.GetColor(ThemeElement.Separator, this.ThemeWindow);
			}
			else
			{
				this._bottomBorder.BackColor = Theme.Current.GetColor(ThemeElement.Background, this.ThemeWindow);
			}
		}

		private void SetLabelColor(Color color)
		{
			this._lblExpires.ForeColor = color;
		}

		private void SetBackgroundColor(Color color)
		{
			this.BackColor = color;
			this._txtSubject.BackColor = color;
			this._txtSent.BackColor = color;
			this._txtExpires.BackColor = color;
			this._rcptListTo.BackColor = color;
			this._pbStamp.BackColor = color;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			// Adds 4 pixels to the scroll panel's preferred height, plus the horizontal scroll
			// bar's height when that bar is showing, and caps the sum at MaximumSize.Height.
			// Content 150 high with a 17-pixel bar gives 171, or 100 if the maximum height is 100.
			Size preferred = _scrollPanel.GetPreferredSize(proposedSize);
			int hscrollHeight = 0;
			if (_scrollPanel.HorizontalScroll.Visible)
			{
				hscrollHeight = SystemInformation.HorizontalScrollBarHeight;
			}

			return new Size(preferred.Width, Math.Min(preferred.Height + 4 + hscrollHeight, this.MaximumSize.Height));
		}

		private void CreateControls()
		{
			this.SuspendLayout();

			//
			// Panel
			//
			base.AutoScroll = false;

			//
			// ScrollPanel
			//
			_scrollPanel = new Panel();
			// Fill takes the space left above the bottom border strip.
			_scrollPanel.Dock = DockStyle.Fill;
			_scrollPanel.AutoScroll = true;
			this.Controls.Add(_scrollPanel);

			//
			// Bottom border panel
			//
			_bottomBorder = new Panel();
			_bottomBorder.MinimumSize = new Size(20, 1);
			// A minimum of 20x1 and a maximum height of 1 keep the strip one pixel tall. A maximum
			// width of 0 leaves the width free, so bottom docking stretches it across the control.
			_bottomBorder.MaximumSize = new Size(0, 1);
			_bottomBorder.Dock = DockStyle.Bottom;
			this.Controls.Add(_bottomBorder);

			//
			// rcptSender
			//
			_rcptSender = new RecipientControl();
			_scrollPanel.Controls.Add(_rcptSender);

			//
			// txtSent
			//
			_txtSent = new TextBox();
			_txtSent.BorderStyle = BorderStyle.None;
			_txtSent.Multiline = true;
			_txtSent.ReadOnly = true;
			_scrollPanel.Controls.Add(_txtSent);

			//
			// lblExpires
			//
			_lblExpires = new Label
			{
				Text = @"Expires:"
			};
			_scrollPanel.Controls.Add(_lblExpires);

			//
			// rcptListTo
			//
			_rcptListTo = new RecipientListControl { 
				RowHeight = _lblExpires.GetPreferredSize(new System.Drawing.Size()).Height + 2 };
			// RowHeight is the Expires label's preferred height plus 2, so recipient rows and the
			// expiry row share one height.
			_scrollPanel.Controls.Add(_rcptListTo);

			//
			// txtExpires
			//
			_txtExpires = new TextBox();
			_txtExpires.BorderStyle = BorderStyle.None;
			_txtExpires.ReadOnly = true;
			_txtExpires.Multiline = true;
			_scrollPanel.Controls.Add(_txtExpires);

			//
			// txtSubject
			//
			_txtSubject = new TextBox();
			_txtSubject.BorderStyle = BorderStyle.None;
			_txtSubject.Multiline = true;
			_txtSubject.ReadOnly = true;
			_scrollPanel.Controls.Add(_txtSubject);

			//
			// pbStamp
			//
			_pbStamp = new PritaTo.Client.Common.UI.PictureBoxWithInterpolationMode();
			_pbStamp.Image = Resources.ViewMessageStampButton;
			_pbStamp.SizeMode = PictureBoxSizeMode.Zoom;
			_pbStamp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

			// Padding centres the image inside the unscaled 80x72 stamp. A 48x48 image gets 16
			// pixels left and right and 12 top and bottom, and Zoom then scales it within that
			// area.
			_pbStamp.Padding = new Padding(
				(STAMP_WIDTH - _pbStamp.Image.Size.Width) / 2,
				(STAMP_HEIGHT - _pbStamp.Image.Size.Height) / 2,
				(STAMP_WIDTH - _pbStamp.Image.Size.Width) / 2,
				(STAMP_HEIGHT - _pbStamp.Image.Size.Height) / 2);
			_pbStamp.TabStop = true;
			_pbStamp.Click += new EventHandler(pbStampClick);
			_pbStamp.MouseEnter += new EventHandler(pbStampMouseEnter);
			_pbStamp.MouseLeave += new EventHandler(pbStampMouseLeave);

			_scrollPanel.Controls.Add(_pbStamp);

			this.ResumeLayout(false);
		}

		private void pbStampMouseEnter(object sender, EventArgs e)
		{
			// Hover highlight. ThemeWindow reflects the current ReadingPaneLayout.
			_pbStamp.BackColor = Theme.Current.GetColor(ThemeElement.MessageBarHighlight, this.ThemeWindow);
		}

		private void pbStampMouseLeave(object sender, EventArgs e)
		{
			// While the menu is open the highlight is kept; ContextMenuStrip_Closing clears it
			// instead.
			if (!_isContextMenuOpen)
			{
				_pbStamp.BackColor = Theme.Current.GetColor(ThemeElement.Background, this.ThemeWindow);
			}
		}

		private void pbStampClick(object sender, EventArgs e)
		{
			if (base.ContextMenuStrip != null)
			{
				// Opens the menu at the stamp's bottom-left corner, given in the stamp's own
				// coordinates.
				base.ContextMenuStrip.Show(_pbStamp, 0, _pbStamp.Height);
			}
		}

		private ThemeWindow ThemeWindow
		{
			get
			{
				// Makes the same choice as UpdateColors; the hover and menu handlers use it.
				return ReadingPaneLayout ? ThemeWindow.ReadingPane : ThemeWindow.Inspector;
			}
		}
	}
}
