// Stand-in for BioDSLib, the DirectShow capture/playback library: reads the MJPEG AVI files that the
// stand-in capture graph writes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace BioDSLib
{
    /// <summary>
    /// An AVI file with an MJPEG video stream, kept open: the headers and the position of every video
    /// chunk are read once; a frame is decoded when asked for.
    /// </summary>
    internal sealed class AviReader : IDisposable
    {
        private readonly FileStream file;
        private readonly BinaryReader reader;
        private readonly List<long> frameOffsets = new List<long>();
        private readonly List<int> frameSizes = new List<int>();
        private int streamCount;
        private int videoStream = -1;
        private bool isMjpeg;
        private double microSecPerFrame;

        private AviReader(string path)
        {
            file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            reader = new BinaryReader(file, Encoding.ASCII);
        }

        public Size FrameSize { get; private set; }

        /// <summary>
        /// Frame period in milliseconds, from the video stream's rate and scale (or from avih).
        /// </summary>
        public double FramePeriod { get; private set; }

        public bool HasAudio { get; private set; }

        public int FrameCount
        {
            get { return frameOffsets.Count; }
        }

        /// <summary>
        /// Opens path; returns 0 and the reader, or an error code (file missing, not an MJPEG AVI).
        /// </summary>
        public static int Open(string path, out AviReader avi)
        {
            avi = null;
            if (!File.Exists(path))
            {
                return Utilities.ErrorFileNotFound;
            }
            AviReader candidate = new AviReader(path);
            try
            {
                string riff = candidate.FourCC();
                candidate.reader.ReadUInt32();
                if (riff == "RIFF" && candidate.FourCC() == "AVI ")
                {
                    candidate.ReadChunks(candidate.file.Length);
                }
            }
            catch (EndOfStreamException)
            {
            }
            if (candidate.videoStream < 0 || !candidate.isMjpeg || candidate.FramePeriod <= 0)
            {
                candidate.Dispose();
                return Utilities.ErrorInvalidFile;
            }
            avi = candidate;
            return 0;
        }

        /// <summary>
        /// Decodes frame index (clamped to the frames present); null when the file has no frame.
        /// </summary>
        public Bitmap ReadFrame(int index)
        {
            if (FrameCount == 0)
            {
                return null;
            }
            index = Math.Max(0, Math.Min(index, FrameCount - 1));
            file.Position = frameOffsets[index];
            using (MemoryStream jpeg = new MemoryStream(reader.ReadBytes(frameSizes[index])))
            using (Image image = Image.FromStream(jpeg))
            {
                return new Bitmap(image);
            }
        }

        public void Dispose()
        {
            reader.Close();
        }

        /// <summary>
        /// Walks the chunks from the current position to end: enters LISTs, reads avih, strh and
        /// strf, and notes the data position of each chunk of the video stream.
        /// </summary>
        private void ReadChunks(long end)
        {
            while (file.Position + 8 <= end)
            {
                string id = FourCC();
                long size = reader.ReadUInt32();
                long data = file.Position;
                if (id == "LIST")
                {
                    FourCC();
                    ReadChunks(data + size);
                }
                else if (id == "avih")
                {
                    microSecPerFrame = reader.ReadUInt32();
                    file.Position = data + 32;
                    FrameSize = new Size(reader.ReadInt32(), reader.ReadInt32());
                    FramePeriod = microSecPerFrame / 1000.0;
                }
                else if (id == "strh")
                {
                    streamCount++;
                    string type = FourCC();
                    if (type == "auds")
                    {
                        HasAudio = true;
                    }
                    else if (type == "vids" && videoStream < 0)
                    {
                        videoStream = streamCount - 1;
                        isMjpeg = FourCC().ToUpperInvariant() == "MJPG";
                        file.Position = data + 20;
                        double scale = reader.ReadUInt32();
                        double rate = reader.ReadUInt32();
                        if (scale > 0 && rate > 0)
                        {
                            FramePeriod = 1000.0 * scale / rate;
                        }
                    }
                }
                else if (id == "strf" && streamCount - 1 == videoStream)
                {
                    file.Position = data + 16;
                    isMjpeg |= FourCC().ToUpperInvariant() == "MJPG";
                }
                else if (videoStream >= 0 && id.Length == 4 && (id.EndsWith("dc") || id.EndsWith("db"))
                    && id.Substring(0, 2) == videoStream.ToString("00"))
                {
                    frameOffsets.Add(data);
                    frameSizes.Add((int)size);
                }
                file.Position = data + size + (size & 1);
            }
        }

        private string FourCC()
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }
}
