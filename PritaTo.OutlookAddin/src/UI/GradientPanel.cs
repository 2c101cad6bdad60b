/*
 * Paints a panel background in layers: a text-box style frame, a fill in BackColor inset one
 * pixel, then an optional gradient from BackColor to GradientColor. OnPaintBackground draws the
 * frame with the visual-style text box renderer when it is supported, and otherwise with the
 * hand-drawn 3D border in DrawBorder. GradientType chooses between a linear gradient angled by
 * Rotation and an elliptical sunburst near the top edge. A value that matches neither switch case
 * leaves the plain fill.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace PritaTo.OutlookAddin.UI
{
	public class GradientPanel : Panel
	{
		private Color _gradientColor;
		private float _rotation;
		private System.ComponentModel.IContainer components;

		public GradientPanel()
		{
			this.InitializeComponent();
		}

		public Color GradientColor
		{
			get { return _gradientColor; }
			set { _gradientColor = value; }
		}

		public float Rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}

		public GradientType GradientType
		{
			get;
			set;
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle rc = e.ClipRectangle;
			if (rc.IsEmpty)
			{
				return;
			}

			Rectangle rcBorder = this.ClientRectangle;
			if (TextBoxRenderer.IsSupported)
			{
				TextBoxRenderer.DrawTextBox(e.Graphics, rcBorder, TextBoxState.Normal);
			}
			else
			{
				this.DrawBorder(e.Graphics, rcBorder, BorderStyle.Fixed3D);
			}

			// The fill and gradient are shrunk by one pixel on each side so they don't paint over
			// the frame. A 100x40 client area gets a 98x38 fill at (1,1).
			rcBorder = Rectangle.Inflate(this.ClientRectangle, -1, -1);
			using (SolidBrush wb = new SolidBrush(this.BackColor))
			{
				e.Graphics.FillRectangle(wb, rcBorder);
			}

			switch (this.GradientType)
			{
				case GradientType.Linear:
					this.DrawLinearGradient(e, rcBorder);
					break;
				case GradientType.Sunburst:
					this.DrawSunburstGradient(e, rcBorder);
					break;
			}
		}

		private void DrawLinearGradient(PaintEventArgs e, Rectangle rc)
		{
			// Rotation is the angle of the gradient axis in degrees. At 0 the color runs from
			// BackColor on the left to GradientColor on the right.
			using (LinearGradientBrush wb = new LinearGradientBrush(rc, this.BackColor, this.GradientColor, this.Rotation))
			{
				e.Graphics.FillRectangle(wb, rc);
			}
		}

		private void DrawSunburstGradient(PaintEventArgs e, Rectangle rc)
		{
			GraphicsPath gp = new GraphicsPath();
			// The ellipse spans the full fill width and runs from y -100 to y 100, so its centre
			// lies on the top edge and only its lower half overlaps the panel. GradientColor sits
			// at that top-middle centre and fades to BackColor toward the ellipse rim.
			gp.AddEllipse(rc.Left, -100, rc.Width, 200);
			using (PathGradientBrush wb = new PathGradientBrush(gp))
			{
				wb.SurroundColors = new Color[] { this.BackColor };
				wb.CenterColor = this.GradientColor;
				e.Graphics.FillRectangle(wb, rc);
			}
		}

		private void DrawBorder(Graphics gr, Rectangle rect, BorderStyle border_style, bool sunken = true)
		{
			switch (border_style)
			{
				// DrawRectangle covers width+1 by height+1 pixels, so the rectangle is shrunk by
				// one to land the black outline on the last column and row.
				case (BorderStyle.FixedSingle):
					rect.Width -= 1;
					rect.Height -= 1;
					gr.DrawRectangle(Pens.Black, rect);
					break;
				case (BorderStyle.Fixed3D):
					Color[] colors = null;
					// A sunken frame uses dark shades on the top and left edges and light shades
					// on the bottom and right edges; a raised frame swaps them.
					if (sunken)
					{
						colors = new Color[]
						{
							SystemColors.ControlDark,
							SystemColors.ControlDarkDark,
							SystemColors.ControlLightLight,
							SystemColors.ControlLight
						};
					}
					else
					{
						colors = new Color[]
						{
							SystemColors.ControlLightLight,
							SystemColors.ControlLight,
							SystemColors.ControlDark,
							SystemColors.ControlDarkDark
						};
					}
					Pen pen = null;

					// Each of the four pens draws an L of two lines, in this order: outer
					// top-left, inner top-left one pixel in, outer bottom-right, inner
					// bottom-right one pixel in.
					pen = new Pen(colors[0]);
					gr.DrawLine(pen, rect.X, rect.Y + rect.Height - 1, rect.X, rect.Y);
					gr.DrawLine(pen, rect.X, rect.Y, rect.X + rect.Width - 1, rect.Y);

					pen = new Pen(colors[1]);
					gr.DrawLine(pen, rect.X + 1, rect.Y + rect.Height - 2, rect.X + 1, rect.Y + 1);
					gr.DrawLine(pen, rect.X + 1, rect.Y + 1, rect.X + rect.Width - 2, rect.Y + 1);

					pen = new Pen(colors[2]);
					gr.DrawLine(pen, rect.X, rect.Y + rect.Height - 1, rect.X + rect.Width - 1, rect.Y + rect.Height - 1);
					gr.DrawLine(pen, rect.X + rect.Width - 1, rect.Y + rect.Height - 1, rect.X + rect.Width - 1, rect.Y);

					pen = new Pen(colors[3]);
					gr.DrawLine(pen, rect.X + 1, rect.Y + rect.Height - 2, rect.X + rect.Width - 2, rect.Y + rect.Height - 2);
					gr.DrawLine(pen, rect.X + rect.Width - 2, rect.Y + rect.Height - 2, rect.X + rect.Width - 2, rect.Y + 1);
					break;
			}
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
			this.components = new System.ComponentModel.Container();
		}
	}
}
