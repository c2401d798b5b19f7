using System;

namespace Ralralin
{
    public partial class WhiteBalanceMenuItem : VideoCaptureGraphMenuItem
    {
        private BioDSLib.WhiteBalanceModes mode;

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
