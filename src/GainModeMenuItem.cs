using System;

namespace Ralralin
{
    public partial class GainModeMenuItem : VideoCaptureGraphMenuItem
    {
        private BioDSLib.GainAutoModes mode;

        /// <summary>
        /// An item that sets that mode on the graph, named after it.
        /// </summary>
        public GainModeMenuItem(BioDSLib.GainAutoModes mode, BioDSLib.VideoCaptureGraph videoCaptureGraph)
            : base(videoCaptureGraph, Utilities.GetString("GainMode_" + mode))
        {
            this.mode = mode;
        }

        /// <summary>
        /// The mode is applied before base.OnClick raises Click, so Click handlers already see the
        /// new mode.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            // The graph may be null; then the click only raises Click.
            if (videoCaptureGraph != null)
            {
                videoCaptureGraph.GainAutoMode = mode;
            }

            base.OnClick(e);
        }
    }
}
