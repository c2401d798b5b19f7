// Stand-in for BioDSLib, the DirectShow capture/playback library: writes a plain RIFF AVI with one
// MJPEG video stream and, optionally, one silent PCM audio stream.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace BioDSLib
{
    /// <summary>
    /// Writes an AVI file: 'hdrl' (avih, one 'vids'/'MJPG' stream, and an 'auds' stream of silent
    /// 8 kHz 16-bit mono PCM when asked), 'movi' with one JPEG per '00dc' chunk (and '01wb' audio
    /// chunks), then 'idx1'. Counts and sizes are patched in when the writer is disposed.
    /// </summary>
    internal sealed class AviWriter : IDisposable
    {
        private const int AudioRate = 8000;
        private const int AudioBlockAlign = 2;

        private readonly BinaryWriter writer;
        private readonly double frameRate;
        private readonly bool withAudio;
        private readonly ImageCodecInfo jpegCodec;
        private readonly EncoderParameters jpegParameters;
        private readonly List<IndexEntry> index = new List<IndexEntry>();
        private long moviStart;
        private long videoLengthPos;
        private long audioLengthPos;
        private long samplesWritten;
        private int largestChunk;

        /// <summary>
        /// Creates (or replaces) the file and writes its headers. quality: JPEG quality, 1..100.
        /// </summary>
        public AviWriter(string path, Size frameSize, double frameRate, bool withAudio, int quality)
        {
            this.frameRate = frameRate;
            this.withAudio = withAudio;
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == ImageFormat.Jpeg.Guid)
                {
                    jpegCodec = codec;
                }
            }
            jpegParameters = new EncoderParameters(1);
            jpegParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
            WriteHeaders(frameSize);
        }

        /// <summary>
        /// Number of video frames written.
        /// </summary>
        public int FrameCount { get; private set; }

        /// <summary>
        /// Encodes frame once and writes it until FrameCount reaches framesDue (so a late frame is
        /// repeated and the file keeps real timing), each followed by the silence of one frame period.
        /// </summary>
        public void WriteFrame(Bitmap frame, int framesDue)
        {
            if (FrameCount >= framesDue)
            {
                return;
            }
            byte[] jpeg;
            using (MemoryStream stream = new MemoryStream())
            {
                frame.Save(stream, jpegCodec, jpegParameters);
                jpeg = stream.ToArray();
            }
            while (FrameCount < framesDue)
            {
                WriteChunk("00dc", jpeg);
                FrameCount++;
                if (withAudio)
                {
                    long samplesDue = (long)Math.Round(FrameCount * AudioRate / frameRate);
                    WriteChunk("01wb", new byte[(samplesDue - samplesWritten) * AudioBlockAlign]);
                    samplesWritten = samplesDue;
                }
            }
        }

        /// <summary>
        /// Writes the index, patches the sizes and counts, and closes the file.
        /// </summary>
        public void Dispose()
        {
            long moviEnd = writer.BaseStream.Position;
            FourCC("idx1");
            Ints(index.Count * 16);
            foreach (IndexEntry entry in index)
            {
                FourCC(entry.Id);
                Ints(0x10, entry.Offset, entry.Size);
            }
            long fileEnd = writer.BaseStream.Position;
            Patch(4, fileEnd - 8);
            Patch(48, FrameCount);
            Patch(60, largestChunk);
            Patch(videoLengthPos, FrameCount);
            Patch(videoLengthPos + 4, largestChunk);
            if (withAudio)
            {
                Patch(audioLengthPos, samplesWritten);
            }
            Patch(moviStart - 4, moviEnd - moviStart);
            writer.Close();
        }

        /// <summary>
        /// RIFF 'AVI ', LIST 'hdrl' (avih, then a strl LIST with strh and strf per stream) and the head
        /// of LIST 'movi'. dwMicroSecPerFrame is at offset 32 of the file, dwTotalFrames at 48.
        /// </summary>
        private void WriteHeaders(Size frameSize)
        {
            int w = frameSize.Width;
            int h = frameSize.Height;
            int videoStrl = 4 + (8 + 56) + (8 + 40);
            int audioStrl = 4 + (8 + 56) + (8 + 16);
            FourCC("RIFF");
            Ints(0);
            FourCC("AVI ", "LIST");
            Ints(4 + (8 + 56) + (8 + videoStrl) + (withAudio ? 8 + audioStrl : 0));
            FourCC("hdrl", "avih");
            Ints(56, (int)Math.Round(1000000 / frameRate), 0, 0, 0x10, 0, 0, withAudio ? 2 : 1, 0, w, h, 0, 0, 0, 0);

            FourCC("LIST");
            Ints(videoStrl);
            FourCC("strl", "strh");
            Ints(56);
            FourCC("vids", "MJPG");
            Ints(0, 0, 0, 1000, (int)Math.Round(frameRate * 1000), 0);
            videoLengthPos = writer.BaseStream.Position;
            Ints(0, 0, -1, 0, 0, w | (h << 16));
            FourCC("strf");
            Ints(40, 40, w, h, 1 | (24 << 16));
            FourCC("MJPG");
            Ints(w * h * 3, 0, 0, 0, 0);

            if (withAudio)
            {
                FourCC("LIST");
                Ints(audioStrl);
                FourCC("strl", "strh");
                Ints(56);
                FourCC("auds");
                Ints(0, 0, 0, 0, AudioBlockAlign, AudioRate * AudioBlockAlign, 0);
                audioLengthPos = writer.BaseStream.Position;
                Ints(0, 0, -1, AudioBlockAlign, 0, 0);
                FourCC("strf");
                Ints(16, 1 | (1 << 16), AudioRate, AudioRate * AudioBlockAlign, AudioBlockAlign | (16 << 16));
            }

            FourCC("LIST");
            Ints(0);
            moviStart = writer.BaseStream.Position;
            FourCC("movi");
        }

        /// <summary>
        /// Writes one chunk (padded to an even length) and its index entry; offsets in 'idx1' count
        /// from the 'movi' four-character code.
        /// </summary>
        private void WriteChunk(string id, byte[] data)
        {
            index.Add(new IndexEntry { Id = id, Offset = (int)(writer.BaseStream.Position - moviStart), Size = data.Length });
            largestChunk = Math.Max(largestChunk, data.Length);
            FourCC(id);
            writer.Write(data.Length);
            writer.Write(data);
            if ((data.Length & 1) != 0)
            {
                writer.Write((byte)0);
            }
        }

        private void Patch(long position, long value)
        {
            long end = writer.BaseStream.Position;
            writer.BaseStream.Position = position;
            writer.Write((uint)value);
            writer.BaseStream.Position = end;
        }

        private void FourCC(params string[] codes)
        {
            foreach (string code in codes)
            {
                writer.Write(Encoding.ASCII.GetBytes(code));
            }
        }

        private void Ints(params int[] values)
        {
            foreach (int value in values)
            {
                writer.Write(value);
            }
        }

        private struct IndexEntry
        {
            public string Id;
            public int Offset;
            public int Size;
        }
    }
}
