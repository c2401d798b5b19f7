using System;

namespace Ralralin
{
    /// <summary>
    /// Converts the time line's milliseconds to the time slider's samples and back; a sample lasts Period
    /// milliseconds, the frame period of the videos.
    /// </summary>
    public static class VidSliderValue
    {
        static VidSliderValue()
        {
            Period = 40;
        }

        public static double Period { get; set; }

        public static long TimeInMillisecToSample(double time)
        {
            return (long)Math.Round(time / Period);
        }

        public static double SampleToTimeInMillisec(long sample)
        {
            return sample * Period;
        }
    }
}
