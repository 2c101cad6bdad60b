/*
 * The image is animated through ImageAnimator. UpdateAnimation subscribes OnFrameChanged only
 * while an image is set, the control is visible, its handle exists and the image can animate;
 * StopAnimation removes the subscription. Changes to the image, visibility or handle all rerun
 * UpdateAnimation. Frame ticks arrive off the UI thread and are posted back through the captured
 * context. There a tick either invalidates, so OnPaint advances the frame with UpdateFrames, or
 * completes a hide requested by HideOnNextFrame.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PritaTo.Client.Common.UI
{
    /// <summary>
    /// Shows an animated image (a GIF spinner) with its Text drawn to the right of it. The image
    /// animates only while the control is visible.
    /// </summary>
    public class AnimatedImage : Control
    {
        private Image _image;
        private bool _animating;
        private volatile bool _hideOnNextFrame;
        /// <summary>
        /// Captured at construction, so the control should be created on the UI thread for posted
        /// frame callbacks to run there.
        /// </summary>
        private readonly SynchronizationContext _context;

        public AnimatedImage()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            _context = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
        }

        public AutoSizeMode AutoSizeMode
        {
            get { return GetAutoSizeMode(); }
            set { SetAutoSizeMode(value); }
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                // Stopping before the swap makes StopAnimate run with the old image, which is the
                // one that was subscribed.
                StopAnimation();
                _image = value;
                UpdateAnimation();
                Invalidate();
            }
        }

        /// <summary>
        /// Hides the control when the animation next advances, so a short busy spell still shows a
        /// moving frame. Showing the control again before then keeps it visible.
        /// </summary>
        public void HideOnNextFrame()
        {
            // With no subscription no frame would ever arrive to complete the hide, so the control
            // hides at once.
            if (_animating)
            {
                _hideOnNextFrame = true;
            }
            else
            {
                Visible = false;
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            if (value)
            {
                _hideOnNextFrame = false;
            }
            base.SetVisibleCore(value);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateAnimation();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateAnimation();
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            StopAnimation();
            base.OnHandleDestroyed(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            int textLeft = 0;
            if (_image != null)
            {
                if (_animating)
                {
                    // UpdateFrames advances to the current frame only while subscribed; otherwise
                    // whatever frame the image holds is drawn.
                    ImageAnimator.UpdateFrames(_image);
                }
                // Drawn at natural size and centred vertically. Example: a 16-pixel image in a
                // 24-pixel control is drawn at y = 4.
                e.Graphics.DrawImage(_image, 0, (Height - _image.Height) / 2, _image.Width, _image.Height);
                // The text starts 4 pixels right of the image, or at 0 when there is no image.
                textLeft = _image.Width + 4;
            }

            if (!string.IsNullOrEmpty(Text))
            {
                var textBounds = new Rectangle(textLeft, 0, Width - textLeft, Height);
                TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopAnimation();
            }
            base.Dispose(disposing);
        }

        private void UpdateAnimation()
        {
            bool shouldAnimate = _image != null && Visible && IsHandleCreated && ImageAnimator.CanAnimate(_image);
            // The !_animating check stops a repeated call from adding a second handler for the
            // same image.
            if (shouldAnimate && !_animating)
            {
                ImageAnimator.Animate(_image, OnFrameChanged);
                _animating = true;
            }
            else if (!shouldAnimate)
            {
                StopAnimation();
            }
        }

        private void StopAnimation()
        {
            if (_animating)
            {
                ImageAnimator.StopAnimate(_image, OnFrameChanged);
                _animating = false;
            }
        }

        /// <summary>
        /// Raised on the animator's thread, so the repaint or the pending hide is posted to the UI
        /// thread.
        /// </summary>
        private void OnFrameChanged(object sender, EventArgs e)
        {
            _context.Post(delegate
            {
                // A posted callback can run after the control has been disposed.
                if (IsDisposed)
                {
                    return;
                }
                if (_hideOnNextFrame)
                {
                    Visible = false;
                }
                else
                {
                    Invalidate();
                }
            }, null);
        }
    }
}
