using System;
using System.IO;
using System.Text;

namespace Ralralin
{
    /// <summary>
    /// Videos made from a sequence of images may leave the frame time of their main AVI header empty; their rate is
    /// then read from the video stream header (dwRate / dwScale).
    /// </summary>
    public static class ImagesToAvi
    {
        /// <summary>
        /// Returns 0 and the frames per second, or -1 when the file has no readable video stream header.
        /// </summary>
        public static int GetFrameRate(string aviFileName, ref double frameRate)
        {
            try
            {
                byte[] data = new byte[65536];
                using (FileStream stream = File.OpenRead(aviFileName))
                    Array.Resize(ref data, stream.Read(data, 0, data.Length));
                for (int i = 12; i + 36 <= data.Length; i++)
                {
                    if (Encoding.ASCII.GetString(data, i, 4) == "strh" && Encoding.ASCII.GetString(data, i + 8, 4) == "vids")
                    {
                        uint scale = BitConverter.ToUInt32(data, i + 28);
                        uint rate = BitConverter.ToUInt32(data, i + 32);
                        if (scale == 0 || rate == 0)
                            return -1;
                        frameRate = (double)rate / scale;
                        return 0;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (ArgumentException)
            {
            }
            return -1;
        }
    }
}
