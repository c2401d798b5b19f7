using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// A vertical reference: a dragged segment shown at every time of its video, valued by its angle with the
    /// vertical.
    /// </summary>
    public class StaticMeasureVertiRef : StaticMeasureAngleV
    {
        public new const string Type = "VertiRef";

        public StaticMeasureVertiRef(Control owner, Size videoSize, Point start)
            : base(owner, videoSize, start)
        {
        }

        public override bool Permanent
        {
            get { return true; }
        }

        public override string TypeMeasure
        {
            get { return Type; }
        }
    }
}
