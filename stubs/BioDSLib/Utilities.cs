// Stand-in for BioDSLib, the DirectShow capture/playback library: texts of the stand-in's error codes.
namespace BioDSLib
{
    /// <summary>
    /// Error codes returned by the stand-in graphs, and their texts.
    /// </summary>
    public static class Utilities
    {
        internal const int ErrorDeviceNotFound = unchecked((int)0x80040216);
        internal const int ErrorFileNotFound = unchecked((int)0x80070002);
        internal const int ErrorInvalidFile = unchecked((int)0x80040241);
        internal const int ErrorInvalidFormat = unchecked((int)0x80040200);
        internal const int ErrorNoSource = unchecked((int)0x8004020B);

        /// <summary>
        /// A readable text for hr; unknown codes are shown in hexadecimal.
        /// </summary>
        public static string GetErrorMessage(int hr)
        {
            switch (hr)
            {
                case 0:
                    return "No error.";
                case ErrorDeviceNotFound:
                    return "The capture device was not found.";
                case ErrorFileNotFound:
                    return "The video file was not found.";
                case ErrorInvalidFile:
                    return "The file is not an AVI file with an MJPEG video stream.";
                case ErrorInvalidFormat:
                    return "The device does not support this frame size.";
                case ErrorNoSource:
                    return "No device or source file has been selected.";
                default:
                    return "Error 0x" + hr.ToString("X8") + ".";
            }
        }
    }
}
