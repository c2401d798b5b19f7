// Stand-in for BioDSLib, the DirectShow capture/playback library: a normalised output rectangle.
namespace BioDSLib
{
    /// <summary>
    /// Output rectangle of one mixer stream, in fractions (0..1) of the output window.
    /// </summary>
    public class NormRect
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }
}
