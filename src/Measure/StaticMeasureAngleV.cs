/*
 * Measures a two-point segment against the vertical, folding the angle into 0 to 90 degrees, and
 * draws the vertical leg of the right triangle as a visual guide.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// The angle of a dragged segment with the vertical, from 0 to 90 degrees.
    /// </summary>
    public class StaticMeasureAngleV : StaticMeasure
    {
        public const string Type = "AngleV";

        public StaticMeasureAngleV(Control owner, Size videoSize, Point start)
            : base(owner, 2)
        {
        }

        public override string TypeMeasure
        {
            get { return Type; }
        }

        public override double Value
        {
            get
            {
                double angle = AngleBetween(Direction(P(0), P(1)), 90);
                // Folds an angle between 0 and 180 into 0 to 90: 120 gives min(120, 60) = 60.
                return Math.Min(angle, 180 - angle);
            }
        }

        protected override void DrawExtra(UGraphics graphics, Pen pen)
        {
            // Runs vertically from the first point to the second point's Y.
            DrawSegment(graphics, pen, P(0), new PointF(P(0).X, P(1).Y));
        }
    }
}
