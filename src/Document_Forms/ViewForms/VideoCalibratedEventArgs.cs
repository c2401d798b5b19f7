namespace Ralralin.Document_Forms.ViewForms
{
    public delegate void VideoCalibrated(object sender, VideoCalibratedEventArgs e);

    /// <summary>
    /// Tells that a video was calibrated.
    /// </summary>
    public class VideoCalibratedEventArgs : System.EventArgs
    {
    }


    /// <summary>
    /// DLT needs non-coplanar 3D points; CoplanarPoints works from points lying in one plane.
    /// </summary>
    public enum ProjectorCalibMethod
    {
        DLT, CoplanarPoints
    }
}
