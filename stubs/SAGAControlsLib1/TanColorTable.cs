// Stand-in for SAGAControlsLib1, the maker's control library: the tan colour palette that the
// tool strips' professional renderer draws with.
using System.Drawing;
using System.Windows.Forms;

namespace SAGAControlsLib1
{
    /// <summary>
    /// Tan colours for the tool strip gradients, borders and highlighted buttons.
    /// </summary>
    public class TanColorTable : ProfessionalColorTable
    {
        public TanColorTable()
        {
            UseSystemColors = false;
        }

        public override Color ToolStripGradientBegin
        {
            get { return Color.FromArgb(250, 249, 245); }
        }

        public override Color ToolStripGradientMiddle
        {
            get { return Color.FromArgb(236, 231, 216); }
        }

        public override Color ToolStripGradientEnd
        {
            get { return Color.FromArgb(210, 200, 175); }
        }

        public override Color ToolStripBorder
        {
            get { return Color.FromArgb(163, 150, 118); }
        }

        public override Color ToolStripPanelGradientBegin
        {
            get { return Color.FromArgb(236, 231, 216); }
        }

        public override Color ToolStripPanelGradientEnd
        {
            get { return Color.FromArgb(225, 217, 195); }
        }

        public override Color GripDark
        {
            get { return Color.FromArgb(163, 150, 118); }
        }

        public override Color SeparatorDark
        {
            get { return Color.FromArgb(190, 178, 148); }
        }

        public override Color ButtonSelectedHighlight
        {
            get { return Color.FromArgb(255, 238, 194); }
        }

        public override Color ButtonSelectedGradientBegin
        {
            get { return Color.FromArgb(255, 244, 214); }
        }

        public override Color ButtonSelectedGradientEnd
        {
            get { return Color.FromArgb(250, 215, 140); }
        }

        public override Color ButtonSelectedBorder
        {
            get { return Color.FromArgb(176, 140, 70); }
        }

        public override Color ButtonPressedGradientBegin
        {
            get { return Color.FromArgb(235, 190, 110); }
        }

        public override Color ButtonPressedGradientEnd
        {
            get { return Color.FromArgb(250, 220, 160); }
        }
    }
}
