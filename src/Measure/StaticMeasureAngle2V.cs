/*
 * Values a four-point measure as the angle between the vector from point 0 to point 1 and the
 * vector from point 2 to point 3, from 0 to 180 degrees.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// The angle between two vectors, each dragged with the mouse.
    /// </summary>
    public class StaticMeasureAngle2V : StaticMeasure
    {
        public const string Type = "Angle2V";

        public StaticMeasureAngle2V(Control owner, Size videoSize, Point start)
            : base(owner, 4)
        {
        }

        public override string TypeMeasure
        {
            get { return Type; }
        }

        public override double Value
        {
            // E.g. (0,0)-(10,0) has direction 0 and (0,0)-(0,-10) has direction 90, giving 90;
            // while the points are still being given, P repeats the last point.
            get { return AngleBetween(Direction(P(0), P(1)), Direction(P(2), P(3))); }
        }
    }
}
