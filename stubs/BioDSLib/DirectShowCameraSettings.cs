// Stand-in for BioDSLib, the DirectShow capture/playback library: a snapshot of a camera's settings.
namespace BioDSLib
{
    /// <summary>
    /// Gain control modes of a camera.
    /// </summary>
    public enum GainAutoModes
    {
        Off = 0,
        Continuous = 1,
        OneShot = 2
    }

    /// <summary>
    /// White balance modes of a camera.
    /// </summary>
    public enum WhiteBalanceModes
    {
        Manual = 0,
        Auto_Instant = 1,
        Auto_Continuous = 2
    }

    /// <summary>
    /// Automatic exposure switch of a camera.
    /// </summary>
    public enum ExposureAutoModes
    {
        Off,
        On
    }

    /// <summary>
    /// The values of a camera taken by VideoCaptureGraph.CameraSettings and given back with
    /// VideoCaptureGraph.SetSettings (exposure in ms; the ranges are those of VideoCaptureGraph).
    /// </summary>
    public class DirectShowCameraSettings
    {
        public string deviceName;
        public bool flipHorizontal;
        public bool flipVertical;
        public float exposure;
        public ExposureAutoModes exposureAuto;
        public GainAutoModes gainAutoMode;
        public bool gainBoostEnabled;
        public WhiteBalanceModes whiteBalanceMode;
        public bool autoFocus;
        public int focus;
        public double zoomFactor;
        public int brightness;
        public double contrast;
        public int sharpness;
        public bool backlightCompensationEnabled;
        public bool wideDynamicRangeEnabled;
        public bool noiseReductionEnabled;
        public bool antiFlickerEnabled;

        internal DirectShowCameraSettings Copy()
        {
            return (DirectShowCameraSettings)MemberwiseClone();
        }
    }
}
