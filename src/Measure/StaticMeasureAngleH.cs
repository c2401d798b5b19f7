/*
 * Measures a two-point segment against the horizontal, folding the angle into 0 to 90 degrees, and
 * draws the horizontal leg of the right triangle as a visual guide.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// The angle of a dragged segment with the horizontal, from 0 to 90 degrees.
    /// </summary>
    public class StaticMeasureAngleH : StaticMeasure
    {
        public const string Type = "AngleH";

        public StaticMeasureAngleH(Control owner, Size videoSize, Point start)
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
                double angle = AngleBetween(Direction(P(0), P(1)), 0);
                // Folds an angle between 0 and 180 into 0 to 90: 150 gives min(150, 30) = 30.
                return Math.Min(angle, 180 - angle);
            }
        }

        protected override void DrawExtra(UGraphics graphics, Pen pen)
        {
            // Runs horizontally from the first point to the second point's X.
            DrawSegment(graphics, pen, P(0), new PointF(P(1).X, P(0).Y));
        }
    }
}
