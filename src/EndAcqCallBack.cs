namespace Ralralin
{
    /// <summary>
    /// Called once recording ends, with the recorded length expressed in ticks rather than seconds.
    /// </summary>
    public delegate void EndAcqCallBack(long durationTicks);
}
