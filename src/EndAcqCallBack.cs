namespace Ralralin
{
    /// <summary>
    /// Called once recording ends, with the recorded length in milliseconds (0 when it was stopped before it started).
    /// </summary>
    public delegate void EndAcqCallBack(long duration);
}
