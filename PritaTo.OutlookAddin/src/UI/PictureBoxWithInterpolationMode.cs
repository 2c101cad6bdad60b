using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// A PictureBox that scales its image with the given interpolation mode.
    /// </summary>
    public class PictureBoxWithInterpolationMode : PictureBox
    {
        public InterpolationMode InterpolationMode { get; set; }

        protected override void OnPaint(PaintEventArgs pe)
        {
            pe.Graphics.InterpolationMode = this.InterpolationMode;
            base.OnPaint(pe);
        }
    }
}
