// Stand-in for BioDSLib, the DirectShow capture/playback library: single-bit masks for mixing preferences.
namespace BioDSLib
{
    /// <summary>
    /// Single-bit masks combined into the mixing preferences of a graph (GetMixingPref/SetMixingPref).
    /// </summary>
    public static class BitConstants
    {
        public const uint BITS_4 = 1u << 4;
        public const uint BITS_8 = 1u << 8;
    }
}
