// Stand-in for BioDSLib, the DirectShow capture/playback library: the common base of the capture
// graph and the player, drawing its frames into a container control.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BioDSLib
{
    /// <summary>
    /// Kinds of video renderer. The stand-ins draw every kind the same way: into the container.
    /// </summary>
    public enum RendererTypes
    {
        None,
        Overlay,
        VMR9
    }

    /// <summary>
    /// Common base of VideoCaptureGraph and VideoPlayer: a graph showing its frames in a container
    /// control. All drawing happens on the UI thread.
    /// </summary>
    public abstract class DSGraph : IDisposable
    {
        protected Control container;

        /// <summary>
        /// Where the frames go in the container, in its client pixels; empty means the whole client
        /// area (read at each drawing, so it follows the container's size).
        /// </summary>
        protected Rectangle destination = Rectangle.Empty;

        protected DSGraph(Control container)
        {
            this.container = container;
        }

        /// <summary>
        /// The stand-in answers DirectX 9.0c.
        /// </summary>
        public static bool IsDirectXVersion9orMore(out int major, out int minor, out char letter)
        {
            major = 9;
            minor = 0;
            letter = 'c';
            return true;
        }

        /// <summary>
        /// A new Bitmap copy of the frame shown now, or null when there is none.
        /// </summary>
        public abstract Bitmap GetCurrentImage();

        public abstract Size GetVideoSize();

        public abstract int DoAction(int code, int param);

        public abstract void RepaintVideo();

        public abstract void Dispose();

        /// <summary>
        /// Draws into newContainer from now on (null keeps the current container), over its whole
        /// client area, and redraws. Returns 0.
        /// </summary>
        public int FitToContainer(Control newContainer)
        {
            if (newContainer != null)
            {
                container = newContainer;
            }
            destination = Rectangle.Empty;
            RepaintVideo();
            return 0;
        }

        /// <summary>
        /// Draws the source part of frame (frame pixels) stretched over the destination rectangle.
        /// Does nothing while the container has no window.
        /// </summary>
        protected void DrawToContainer(Image frame, Rectangle source)
        {
            if (frame == null || container == null || container.IsDisposed || !container.IsHandleCreated)
            {
                return;
            }
            Rectangle target = destination.IsEmpty ? container.ClientRectangle : destination;
            using (Graphics g = container.CreateGraphics())
            {
                g.DrawImage(frame, target, source, GraphicsUnit.Pixel);
            }
        }
    }
}
