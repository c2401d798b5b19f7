// Stand-in for BioDSLib, the DirectShow capture/playback library: the list of (stand-in) cameras.
using System;
using System.Collections.Specialized;

namespace BioDSLib
{
    /// <summary>
    /// Names of the video capture devices. The stand-in offers "Stand-in camera 1".."n", n being the
    /// environment variable BIODSLIB_CAMERAS (default 2).
    /// </summary>
    public static class VideoInputDevices
    {
        private static string[] devices;

        /// <summary>
        /// The device names; refresh reads the setting again. The stand-in cameras are not DV
        /// devices, so onlyDV gives an empty list.
        /// </summary>
        public static StringCollection GetVideoDevices(bool refresh, bool onlyDV)
        {
            if (refresh || devices == null)
            {
                devices = ReadDeviceNames("BIODSLIB_CAMERAS", 2, "Stand-in camera ");
            }
            StringCollection result = new StringCollection();
            if (!onlyDV)
            {
                result.AddRange(devices);
            }
            return result;
        }

        /// <summary>
        /// Releases the device list; the next GetVideoDevices builds it again.
        /// </summary>
        public static void Dispose_S()
        {
            devices = null;
        }

        /// <summary>
        /// prefix + 1..n, n being the integer in the environment variable (defaultCount if unset or
        /// not a number).
        /// </summary>
        internal static string[] ReadDeviceNames(string variable, int defaultCount, string prefix)
        {
            int count;
            if (!int.TryParse(Environment.GetEnvironmentVariable(variable), out count))
            {
                count = defaultCount;
            }
            string[] names = new string[Math.Max(0, count)];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = prefix + (i + 1);
            }
            return names;
        }
    }
}
