// Stand-in for BioDSLib, the DirectShow capture/playback library: the action codes of DoAction.
namespace BioDSLib
{
    /// <summary>
    /// Codes given to VideoCaptureGraph.DoAction and VideoPlayer.DoAction.
    /// </summary>
    public static class dsConst
    {
        public const int MC_Stop = 0;
        public const int MC_Pause = 1;
        public const int MC_Run = 2;
        public const int MC_Preview = 3;
        public const int MC_RunAndPause = 4;
        public const int MC_StartSyncRecording = 5;
        public const int MC_StopRecording = 6;
    }
}
