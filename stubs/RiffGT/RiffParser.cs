// Stand-in for RiffGT, the maker's RIFF/AVI header reader: finds the main AVI header ('avih') of a file.
using System;
using System.IO;
using System.Text;

namespace RiffGT
{
    /// <summary>
    /// Reads the main header of an AVI file: the 'avih' chunk inside the 'hdrl' LIST of the
    /// 'RIFF'....'AVI ' form.
    /// </summary>
    public static class RiffParser
    {
        /// <summary>
        /// Returns the main header of the AVI file at aviPath, or null when the file cannot be read,
        /// is not a RIFF AVI, has no 'hdrl' LIST with an 'avih' chunk, or gives no frame period.
        /// </summary>
        public static DecodeHeader GetAviHeader(string aviPath)
        {
            try
            {
                using (FileStream stream = new FileStream(aviPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII))
                {
                    if (ReadFourCC(reader) != "RIFF")
                    {
                        return null;
                    }

                    long riffEnd = reader.ReadUInt32() + 8L;

                    if (ReadFourCC(reader) != "AVI ")
                    {
                        return null;
                    }

                    long hdrlEnd = FindChunk(reader, riffEnd, "LIST", "hdrl");

                    if ((hdrlEnd < 0) || (FindChunk(reader, hdrlEnd, "avih", null) < 0))
                    {
                        return null;
                    }

                    // dwMicroSecPerFrame is the first DWORD of the AVIMAINHEADER.
                    uint microSecPerFrame = reader.ReadUInt32();

                    return (microSecPerFrame == 0) ? null : new DecodeHeader(microSecPerFrame);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException
                || e is ArgumentException || e is NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the chunks from the reader's position up to end and stops at the data of the first
        /// chunk named id (for a LIST, the first whose list type is listType, the reader then being
        /// past that type). Returns the position where that chunk's data ends, or -1 if none is found.
        /// </summary>
        static long FindChunk(BinaryReader reader, long end, string id, string listType)
        {
            Stream stream = reader.BaseStream;

            while (stream.Position + 8 <= end)
            {
                string chunkId = ReadFourCC(reader);
                uint size = reader.ReadUInt32();
                long dataEnd = stream.Position + size;

                if ((chunkId == id) && ((listType == null) || (ReadFourCC(reader) == listType)))
                {
                    return dataEnd;
                }

                // Chunk data is padded to an even length.
                stream.Position = dataEnd + (size & 1);
            }

            return -1;
        }

        static string ReadFourCC(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }
}
