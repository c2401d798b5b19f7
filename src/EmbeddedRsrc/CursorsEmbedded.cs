namespace Ralralin.EmbeddedRsrc
{
    /// <summary>
    /// The cursors of the time line and of the zoom modes.
    /// </summary>
    public enum CursorsEmbedded
    {
        time, track, zoomIn, zoomOut
    }
}
