/*
 * Menu item base that holds a video capture graph for subclasses to act on when clicked. Each
 * constructor matches one of the menu item's own overloads (text and image, text only, or none)
 * and also stores the graph.
 */
namespace Ralralin
{
    public class VideoCaptureGraphMenuItem : System.Windows.Forms.ToolStripMenuItem
    {
        /// <summary>
        /// May be null, so subclasses check it before use.
        /// </summary>
        protected BioDSLib.VideoCaptureGraph videoCaptureGraph;

        public VideoCaptureGraphMenuItem(BioDSLib.VideoCaptureGraph videoCaptureGraph, string text, System.Drawing.Image image )
            : base( text, image )
        {
            this.videoCaptureGraph = videoCaptureGraph;
        }

        public VideoCaptureGraphMenuItem(BioDSLib.VideoCaptureGraph videoCaptureGraph, string text )
            : base( text )
        {
            this.videoCaptureGraph = videoCaptureGraph;
        }

        public VideoCaptureGraphMenuItem(BioDSLib.VideoCaptureGraph videoCaptureGraph)
        {
            this.videoCaptureGraph = videoCaptureGraph;
        }

        public BioDSLib.VideoCaptureGraph VideoCaptureGraph
        {
            get { return videoCaptureGraph; }
        }
    }
}
