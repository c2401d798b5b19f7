/*
 * Shared types for pressure-plate data: the plate kind and length, a 32-bit pixel with one byte
 * per channel, step sides and their start and end time events, and a load callback that receives
 * the step count.
 */
namespace Ralralin.Document_Forms.Pressures
{
    public enum FootscanType
    {
        RSScanPlate
    }

    public struct rgb32Pixel
    {
        public byte blue;
        public byte green;
        public byte red;
        public byte alpha;
    }

    public enum StepKind
    {
        Global,
        Left,
        Right
    }

    public delegate void OnLoaded(int nbstep);

    public enum TimeEventsStepTypes
    {
        leftStart,
        leftEnd,
        rightStart,
        rightEnd
    }

    public enum PlateLength
    {
        unknown,
        halfMeter,   // 50 cm
        oneMeter,    // 1 m
        twoMeter     // 2 m
    }
}
