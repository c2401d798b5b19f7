/*
 * Video display panel contract that combines a player or a capture graph, measure drawing at a
 * given time, zoom, and the collection of calibration image points.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using Ralralin.Document_Forms;
using Ralralin.Document_Forms.ViewForms;
using NR4B;
using BioDSLib;

namespace Ralralin
{
    public interface IVideoPanel
    {
        Size GetSizeWithNativeRatio(int width, int height);
        Size NativeVideoSize { get; }
        /// <summary>
        /// These layout members, together with ContextMenuStrip, FindForm and Dispose, match the
        /// signatures on System.Windows.Forms.Control, so a Control-derived panel satisfies them
        /// through inherited members. Right and Bottom are get-only, as they are on Control.
        /// </summary>
        Size Size { get; set; }
        Point Location { get; set; }
        int Left { get; set; }
        int Top { get; set; }
        int Right { get; }
        int Bottom { get; }
        int Width { get; set; }
        int Height { get; set; }
        ContextMenuStrip ContextMenuStrip { get; set; }

        void Dispose();
        Bitmap CurrentImage { get; }
        CDocument Document { get; }
        Form FindForm();
        VideoPlayer VideoPlayer { get; }
        VideoCaptureGraph VideoCaptureGraph { get; set; }

        void DrawNoImage();
        void DrawMeasures(float timeValue);
        void UpdateZoom();
        ProjectorCalibForm ProjectorCalibrationForm { get; set; }
        IVideoForm VideoForm { get; }
        List<PointD> CalibImagePoints { get; }
        /// <summary>
        /// CalibImagePoints has only a getter, so callers work on the returned List directly and
        /// use this method to empty it.
        /// </summary>
        void ClearCalibImagePoints();
    }
}
