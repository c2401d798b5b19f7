/*
 * Implements the drawing surface by forwarding each call to a video player overlay, passing only
 * the pen or brush colour, not the object itself. Angles arrive in degrees and are converted to
 * negated radians before forwarding. Text goes out as a native font handle, while measuring passes
 * the managed font. Anti-aliasing always reads false, and Dispose is not overridden, so the base
 * no-op applies.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Ralralin
{
    public class DSOverlayGraphics : UGraphics
    {
        private BioDSLib.VideoPlayer videoPlayer;
    
        public DSOverlayGraphics( BioDSLib.VideoPlayer videoPlayer )
        {
            this.videoPlayer = videoPlayer;
        }

        /// <summary>
        /// Setting this property discards the value, so a caller that turns smoothing on still
        /// reads false.
        /// </summary>
        public override bool AntiAlias
        {
            get
            {
                return false;
            }
            set
            {
                return;
            }
        }

        public override void DrawLine(Pen pen, Point pt1, Point pt2)
        {
            videoPlayer.DrawLine(pen.Color, pt1, pt2);
        }

        public override void DrawArc(Pen pen, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
            // Degrees become radians with the sign flipped. For example, a start angle of 90
            // becomes about -1.5708, and a sweep of 180 becomes about -3.1416.
            videoPlayer.DrawArc(pen.Color, x, y, width, height, (float)( -Math.PI * startAngle / 180), (float)( -Math.PI * sweepAnle / 180 ));
        }

        public override void FillPie(SolidBrush brush, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
            // The pie uses the same degree-to-negated-radian conversion as the arc.
            videoPlayer.FillPie(brush.Color, x, y, width, height, (float)( -Math.PI * startAngle / 180 ), (float)( -Math.PI * sweepAnle / 180 ));
        }

        public override void DrawString(string text, Font font, SolidBrush brush, float x, float y)
        {
            // The font is converted to a native GDI font handle on every call. On Windows that is a
            // new GDI object, deleted once drawn; elsewhere it is the font's own handle.
            IntPtr hfont = font.ToHfont();
            videoPlayer.DrawString(text, hfont, brush.Color, x, y);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                DeleteObject(hfont);
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public override SizeF MeasureString(string text, Font font)
        {
            // The managed Font is passed through unchanged here, unlike DrawString, which converts
            // it to a native handle first.
            return videoPlayer.MeasureString(text, font);  
        }


    }
}
