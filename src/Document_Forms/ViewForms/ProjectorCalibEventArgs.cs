/*
 * Carries, for the projector-calibrated event, the index of the calibrated video and the projector
 * computed for it.
 */
using System;

namespace Ralralin.Document_Forms.ViewForms
{
    /// <summary>
    /// A video has a new projector.
    /// </summary>
    public class ProjectorCalibEventArgs : EventArgs
    {
        public ProjectorCalibEventArgs(int nuVideo, IVideoProjector projector)
        {
            NuVideo = nuVideo;
            Projector = projector;
        }

        public int NuVideo { get; private set; }
        public IVideoProjector Projector { get; private set; }
    }
}
