using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// The angle at the second of three points: drag from the first point to the vertex, then press at the third.
    /// </summary>
    public class StaticMeasureAngle3P : StaticMeasure
    {
        public const string Type = "Angle3P";

        public StaticMeasureAngle3P(Control owner, Size videoSize, Point start)
            : base(owner, 3)
        {
        }

        public override string TypeMeasure
        {
            get { return Type; }
        }

        public override double Value
        {
            get { return AngleBetween(Direction(P(1), P(0)), Direction(P(1), P(2))); }
        }

        protected override void DrawExtra(UGraphics graphics, Pen pen)
        {
            if (points.Count == 3)
                DrawSegment(graphics, pen, P(1), P(2));
        }
    }
}
