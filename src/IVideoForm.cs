/*
 * Read-mostly view of a video window for its panels and tools: play state, mixing mode and stream
 * layout, measures and their mode, the calibration form, the document and the video panels. Only
 * CurrPointedStream and ProjectorCalibrationForm can be set. OnVideoPlayerDoubleClic is the one
 * notification method, and it takes a video number. Time comes as a float, and GetVideoOffset
 * gives a float for each video index.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Ralralin.Document_Forms;
using Ralralin.Document_Forms.ViewForms;
using Ralralin.Measure;
using NR4B;
using BioDSLib;

namespace Ralralin
{
    public interface IVideoForm
    {
        bool PlayingMode { get; }
        bool Playing { get; }
        MixingModes MixingMode {get;}
        UInt32 CurrMainMode { get; }
        int CurrPointedStream { get; set; }
        int CurrNbStream { get; }
        StaticMeasure.MeasureModes MeasureMode { get; }
        bool HideMeasures { get; }
        CMeasureArray Measures { get; }
        float CurrentTime { get; }
        bool Mute { get; }
        float GetVideoOffset(int nuVideo);
        NormRect[] StreamRect { get; }

        void GetMixingSubMode();
        CDocument Document { get; }
        List<IVideoPanel> VideoPanels { get; }
        ProjectorCalibForm ProjectorCalibrationForm { get; set; }
        bool EnterCalibPtsMode { get; }
        ToolTip ToolTip { get; }
        int NbVideo { get; }
        int FillingVideoIdx { get; }

        Image GetCurrentImage(int nuVideo);

        void OnVideoPlayerDoubleClic(int nuVideo);
    }
}
