// Stand-in for SAGAControlsLib1, the maker's control library: the themed button, which draws its
// image centred (greyed when disabled) and reports right clicks and long left clicks.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SAGAControlsLib1
{
    /// <summary>
    /// Button that draws ThemedImage centred and raises RightClick and LongClick.
    /// </summary>
    public class ThemedButton : Button
    {
        private readonly Timer longClickTimer = new Timer();
        private Image themedImage;

        public ThemedButton()
        {
            LongClickDelay = 500;
            longClickTimer.Tick += OnLongClickTimerTick;
        }

        /// <summary>
        /// Raised when the right mouse button is released on the button.
        /// </summary>
        public event EventHandler RightClick;

        /// <summary>
        /// Raised when the left mouse button has been held down LongClickDelay milliseconds.
        /// </summary>
        public event EventHandler LongClick;

        /// <summary>
        /// Image drawn centred on the button, greyed when the button is disabled.
        /// </summary>
        public Image ThemedImage
        {
            get { return themedImage; }
            set
            {
                themedImage = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Time, in milliseconds, the left button must be held for a LongClick.
        /// </summary>
        public int LongClickDelay { get; set; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                longClickTimer.Interval = Math.Max(1, LongClickDelay);
                longClickTimer.Start();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            longClickTimer.Stop();
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right && ClientRectangle.Contains(e.Location))
            {
                RightClick?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            longClickTimer.Stop();
            base.OnMouseLeave(e);
        }

        private void OnLongClickTimerTick(object sender, EventArgs e)
        {
            longClickTimer.Stop();
            LongClick?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (themedImage == null)
            {
                return;
            }
            int x = (ClientSize.Width - themedImage.Width) / 2;
            int y = (ClientSize.Height - themedImage.Height) / 2;
            if (Enabled)
            {
                e.Graphics.DrawImage(themedImage, x, y, themedImage.Width, themedImage.Height);
            }
            else
            {
                ControlPaint.DrawImageDisabled(e.Graphics, themedImage, x, y, BackColor);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                longClickTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
