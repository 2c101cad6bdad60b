using System;
using System.Drawing;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Base of the product's dialogs: paints a white header strip carrying the product name, which
    /// the forms place their heading labels on, and positions a form over another.
    /// </summary>
    public class BaseForm : Form
    {
        private const int HeaderHeight = 52;

        private bool _showHeader = true;

        public BaseForm()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public bool ShowHeader
        {
            get { return _showHeader; }
            set
            {
                _showHeader = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (!_showHeader)
            {
                return;
            }

            var header = new Rectangle(0, 0, ClientSize.Width, HeaderHeight);
            e.Graphics.FillRectangle(SystemBrushes.Window, header);
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, HeaderHeight - 1, ClientSize.Width, HeaderHeight - 1);
            header.Inflate(-8, 0);
            TextRenderer.DrawText(e.Graphics, Branding.Current.ProductName, Font, header, SystemColors.GrayText,
                TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }

        /// <summary>
        /// Centers this form over owner, moved down by offset, then keeps it inside the working area
        /// of the screen the owner is on.
        /// </summary>
        protected void CenterToFormEnsuringVisible(Form owner, int offset)
        {
            Rectangle area = Screen.FromControl(owner).WorkingArea;
            int left = owner.Left + (owner.Width - Width) / 2;
            int top = owner.Top + (owner.Height - Height) / 2 + offset;

            left = Math.Max(area.Left, Math.Min(left, area.Right - Width));
            top = Math.Max(area.Top, Math.Min(top, area.Bottom - Height));

            StartPosition = FormStartPosition.Manual;
            Location = new Point(left, top);
        }
    }
}
