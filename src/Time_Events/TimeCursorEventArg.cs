using System;

namespace Ralralin.Time_Events
{
    /// <summary>
    /// A time, in milliseconds, that a window asks the videos to show.
    /// </summary>
    public class TimeCursorEventArg : EventArgs
    {
        public TimeCursorEventArg(double time)
        {
            Time = time;
        }

        public double Time { get; private set; }
    }
}
