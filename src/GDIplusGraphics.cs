/*
 * Implements the drawing surface on a GDI+ Graphics object, passing every call straight through
 * with angles in degrees and pens and brushes unchanged. The wrapper owns the Graphics it is
 * given: Dispose disposes it, so the caller must not use it afterward.
 */
using System.Drawing;

namespace Ralralin
{
    public class GDIplusGraphics : UGraphics
    {
        private Graphics myGraphics;

        public GDIplusGraphics(Graphics g)
        {
            myGraphics = g;
        }

        public override void Dispose()
        {
            myGraphics.Dispose();
        }

        public override bool AntiAlias
        {
            get
            {
                // Both AntiAlias and HighQuality smoothing count as on, because HighQuality
                // smoothing is anti-aliased in GDI+.
                return myGraphics.SmoothingMode == System.Drawing.Drawing2D.SmoothingMode.AntiAlias ||
                    myGraphics.SmoothingMode == System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            }
            set
            {
                // Setting false picks None, so any earlier mode such as HighQuality is lost after
                // a round trip through this property.
                myGraphics.SmoothingMode = value ? System.Drawing.Drawing2D.SmoothingMode.AntiAlias : System.Drawing.Drawing2D.SmoothingMode.None;
            }
        }

        public override void DrawLine(Pen pen, Point pt1, Point pt2)
        {
            myGraphics.DrawLine(pen, pt1, pt2);
        }

        public override void DrawArc(Pen pen, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
            myGraphics.DrawArc(pen, x, y, width, height, startAngle, sweepAnle);
        }

        public override void FillPie(SolidBrush brush, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
            myGraphics.FillPie(brush, x, y, width, height, startAngle, sweepAnle);
        }

        public override void DrawString(string text, Font font, SolidBrush brush, float x, float y)
        {
            myGraphics.DrawString(text, font, brush, x, y);
        }

        public override SizeF MeasureString(string text, Font font)
        {
            return myGraphics.MeasureString(text, font);
        }


    }
}
