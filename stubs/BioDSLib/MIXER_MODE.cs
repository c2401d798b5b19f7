// Stand-in for BioDSLib, the DirectShow capture/playback library: the mixer layout modes.
namespace BioDSLib
{
    /// <summary>
    /// Layout modes of VideoPlayer.PlaceAutomatically. KeepVideo, Divide, PIP and Mix are main modes;
    /// Vertical and Horizontal are the sub modes of Divide. KeepVideo must stay 0: the program compares
    /// it with its own MixingModes enum.
    /// </summary>
    public static class MIXER_MODE
    {
        public const uint KeepVideo = 0;
        public const uint Divide = 1;
        public const uint PIP = 2;
        public const uint Mix = 3;
        public const uint Vertical = 0x10;
        public const uint Horizontal = 0x20;
    }
}
