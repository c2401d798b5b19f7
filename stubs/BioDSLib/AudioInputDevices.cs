// Stand-in for BioDSLib, the DirectShow capture/playback library: the list of (stand-in) microphones.
using System.Collections.Specialized;

namespace BioDSLib
{
    /// <summary>
    /// Names of the audio capture devices. The stand-in offers "Stand-in microphone 1".."n", n being
    /// the environment variable BIODSLIB_MICROPHONES (default 1).
    /// </summary>
    public static class AudioInputDevices
    {
        private static string[] devices;

        /// <summary>
        /// The device names; refresh reads the setting again.
        /// </summary>
        public static StringCollection GetAudioDevices(bool refresh)
        {
            if (refresh || devices == null)
            {
                devices = VideoInputDevices.ReadDeviceNames("BIODSLIB_MICROPHONES", 1, "Stand-in microphone ");
            }
            StringCollection result = new StringCollection();
            result.AddRange(devices);
            return result;
        }

        /// <summary>
        /// Releases the device list; the next GetAudioDevices builds it again.
        /// </summary>
        public static void Dispose_S()
        {
            devices = null;
        }
    }
}
