// Stand-in for BioDSLib, the DirectShow capture/playback library: capture image formats.
using System.Drawing;

namespace BioDSLib
{
    /// <summary>
    /// A capture frame format named "WIDTHxHEIGHT". The stand-in cameras offer the formats of
    /// CameraFormats, each with a highest frame rate; ID is the index in that list, -1 for another size.
    /// </summary>
    public class ImageFormatG
    {
        /// <summary>
        /// Formats of the stand-in cameras, in the order of their IDs (and of the capture modes of
        /// VideoCaptureGraph.SelectFrameRateMode).
        /// </summary>
        internal static readonly ImageFormatG[] CameraFormats =
        {
            new ImageFormatG(0, 640, 480, 30),
            new ImageFormatG(1, 1280, 720, 30),
            new ImageFormatG(2, 1920, 1080, 15),
            new ImageFormatG(3, 320, 240, 60)
        };

        private ImageFormatG(int id, int width, int height, float maxFrameRate)
        {
            ID = id;
            Width = width;
            Height = height;
            MaxFrameRate = maxFrameRate;
        }

        public int ID { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        internal float MaxFrameRate { get; private set; }

        internal Size Size
        {
            get { return new Size(Width, Height); }
        }

        /// <summary>
        /// Parses "WIDTHxHEIGHT" (e.g. "1280x720"). A name that does not parse gives 0x0 with ID -1.
        /// </summary>
        public static ImageFormatG ImageFormatFrom(string name)
        {
            int width = 0;
            int height = 0;
            string[] parts = (name ?? "").ToLowerInvariant().Split('x');
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out width) || !int.TryParse(parts[1].Trim(), out height))
            {
                width = height = 0;
            }
            foreach (ImageFormatG format in CameraFormats)
            {
                if (format.Width == width && format.Height == height)
                {
                    return format;
                }
            }
            return new ImageFormatG(-1, width, height, 0);
        }
    }
}
