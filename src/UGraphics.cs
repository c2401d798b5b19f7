/*
 * Base drawing surface whose methods draw nothing until a subclass overrides them. MeasureString
 * returns a fixed 40 by 10 size, and AntiAlias only stores the value last set, starting at false.
 */
using System.Drawing;

namespace Ralralin
{
    public class UGraphics
    {
        private bool antiAlias = false;

        public virtual void Dispose()
        {
        }

        public virtual void DrawLine(Pen pen, Point pt1, Point pt2)
        {}

        public virtual void DrawArc(Pen pen, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
        }

        public virtual void FillPie(SolidBrush brush, int x, int y, int width, int height, float startAngle, float sweepAnle)
        {
        }

        public virtual void DrawString(string text, Font font, SolidBrush brush, float x, float y)
        {
        }

        public virtual SizeF MeasureString(string text, Font font)
        {
            // The same size is returned for any text and font, including empty text.
            return new SizeF(40, 10);
        }

        public virtual bool AntiAlias
        {
            get
            {
                return antiAlias;
            }
            set
            {
                antiAlias = value;
            }
        }
    }
}
