using System;

namespace Ralralin
{
    public partial class WhiteBalanceMenuItem : VideoCaptureGraphMenuItem
    {
        private BioDSLib.WhiteBalanceModes mode;

        /// <summary>
        /// An item that sets that mode on the graph, named after it.
        /// </summary>
        public WhiteBalanceMenuItem(BioDSLib.WhiteBalanceModes mode, BioDSLib.VideoCaptureGraph videoCaptureGraph)
            : base(videoCaptureGraph, Utilities.GetString("WhiteBalanceMode_" + mode))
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
                videoCaptureGraph.WhiteBalanceMode = mode;
            }

            base.OnClick(e);
        }
    }
}
