using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;


namespace Ralralin.Utility_classes
{
    public partial class GifWriter : IDisposable
    {
        /// <summary>
        /// Overwritten by WriteHeader from the first frame's screen descriptor.
        /// </summary>
        byte m_GlobalTable = 0x83;
        /// <summary>
        /// 768 bytes is a 256-entry table of 3 bytes each. This value is used as an offset only
        /// when the first frame has no global table.
        /// </summary>
        int m_GlobalTableSize = 0x80 * 6;
        private readonly BinaryWriter m_OutStream = null;
        private bool m_WriteGlobal_header = true;
        private readonly object m_locker = new object();
        public int DefaultWidth { get; set; }
        public int DefaultHeight { get; set; }
        public int DefaultFrameDelay { get; set; }
        public int Repeat { get { return m_repeat; } }
        private readonly int m_repeat = int.MinValue;

        private bool disposeOutStream = true;

        /// <summary>
        /// Repeat -1 writes no loop block. 0 and above are written into the NETSCAPE2.0 block.
        /// </summary>
        public GifWriter(Stream OutStream, int DefaultFrameDelay = 500, int Repeat = -1, bool disposeStream = true)
        {
            if (OutStream == null) throw new ArgumentNullException("OutStream");
            if (DefaultFrameDelay < 0) throw new ArgumentOutOfRangeException("Параметр DefaultFrameDelay должен быть больше или равен нулю");
            if (Repeat < -1) throw new ArgumentOutOfRangeException("Параметр Repeat должен быть больше или равен -1");

            // The writer is left open when disposeStream is false, so callers such as the
            // MemoryStream overloads keep their stream.
            m_OutStream = new BinaryWriter(OutStream, System.Text.Encoding.UTF8, !disposeStream);
            this.DefaultFrameDelay = DefaultFrameDelay;
            m_repeat = Repeat;
            disposeOutStream = disposeStream;
        }

        /// <summary>
        /// Writes to a new file, which Dispose closes.
        /// </summary>
        public GifWriter(string fileName, int DefaultFrameDelay = 500, int Repeat = -1)
            : this(new FileStream(fileName, FileMode.Create, FileAccess.Write), DefaultFrameDelay, Repeat)
        {
        }

        /// <summary>
        /// The 0x3B trailer must be written last. Frames written after Dispose would follow the end
        /// of the file.
        /// </summary>
        public void Dispose()
        {
            //запись префикса отсутсвия новых данных об изображении.
            m_OutStream.Write((byte)0x3B);//Trailer.

            if (disposeOutStream)
                m_OutStream.BaseStream.Dispose();

            m_OutStream.Dispose();
        }

        #region Статические методы

        /// <summary>
        /// Метод сохраняет изображение в файл
        /// (гиф-анимация записывается покадрово с исходной задержкой кадров).
        /// </summary>
        /// <param name="srcImage">Исходное изображение</param>        
        /// <param name="outputFileName">Имя файла</param>
        public static void Save(Image srcImage, string outputFileName)
        {
            // A null format means the format of the file name's extension is used, with a repeat
            // count of 0.
            Save(srcImage, outputFileName, null, 0);
        }

        /// <summary>
        /// Метод сохраняет изображение в файл
        /// (гиф-анимация записывается покадрово с исходной задержкой кадров).
        /// Если параметр defaultFormat==null, используется формат расширения файла (GIF, PNG или JPEG по srcImage.RawFormat).
        /// </summary>
        /// <param name="srcImage">Исходное изображение</param>        
        /// <param name="outputFileName">Имя файла</param>
        /// <param name="defaultFormat">Формат вывода</param>
        /// <param name="repeat">Количество повторений</param>
        public static void Save(Image srcImage, string outputFileName, ImageFormat defaultFormat, int repeat)
        {
            try
            {
                // Only GIF and PNG keep their format. Every other source format is treated as
                // JPEG.
                ImageFormat imformat = (
                    srcImage.RawFormat.Guid.Equals(ImageFormat.Gif.Guid) ? ImageFormat.Gif :
                    srcImage.RawFormat.Guid.Equals(ImageFormat.Png.Guid) ? ImageFormat.Png :
                    ImageFormat.Jpeg
                    );

                string FileName;

                int framescount = 1;
                // If the frame count can't be read, the image is treated as a single frame.
                try
                {
                    if (imformat == ImageFormat.Gif)
                        framescount = srcImage.GetFrameCount(FrameDimension.Time);
                }
                catch { }

                if (framescount == 1) // Это не гифка-анимация.
                {
                    FileName = Path.GetDirectoryName(outputFileName);
                    // The extension is replaced with the format name. For example, "shots\a.bmp"
                    // becomes "shots\a.Jpeg".
                    FileName = (FileName.Length > 0 ? FileName + Path.DirectorySeparatorChar : "") +
                                     Path.GetFileNameWithoutExtension(outputFileName) + "." + imformat.ToString();
                    srcImage.Save(FileName, defaultFormat == null ? imformat : defaultFormat);
                }
                else
                {
                    int msFrameDelay;

                    FileName = Path.GetDirectoryName(outputFileName);

                    if (FileName.Length > 0) FileName += Path.DirectorySeparatorChar;

                    FileName = FileName + Path.GetFileNameWithoutExtension(outputFileName) +
                        "." + ImageFormat.Gif.ToString();

                    // The frame delay property is in hundredths of a second. A value of 5 gives 50
                    // ms.
                    msFrameDelay = BitConverter.ToInt32(srcImage.GetPropertyItem(0x5100).Value, 0) * 10; //msFrameDelay = int val / 100 * 1000

                    // Dispose writes the trailer and closes the file, so it must run after the
                    // last frame, also when a frame fails.
                    using (GifWriter f = new GifWriter(FileName, msFrameDelay, repeat))
                    {
                        // Frames are selected in order, and each copy is disposed right after it is
                        // written.
                        for (int i = 0; i < framescount; i++)
                        {
                            srcImage.SelectActiveFrame(FrameDimension.Time, i);
                            Image srcFrame = (Image)srcImage.Clone();
                            f.WriteFrame(srcFrame);
                            srcFrame.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The caller learns that the file was not saved.
                throw;
            }
        }

        /// <summary>
        /// Метод сохраняет изображение в поток памяти
        /// </summary>
        /// <param name="srcImage">Исходное изображение</param>        
        /// <param name="imStream">Поток памяти</param>
        /// <param name="repeat">Количество повторений</param>
        public static void Save(Image srcImage, MemoryStream imStream, int repeat)
        {
            // Every failure reaches the caller, which can then tell an empty or partial stream from
            // a written one.
            try
            {
                ImageFormat imformat =
                    srcImage.RawFormat.Guid.Equals(ImageFormat.Gif.Guid) ? ImageFormat.Gif :
                    srcImage.RawFormat.Guid.Equals(ImageFormat.Png.Guid) ? ImageFormat.Png :
                    ImageFormat.Jpeg;
                int framescount;
                // Short-circuit evaluation means the frame count is only read for GIF sources.
                if (imformat != ImageFormat.Gif || (framescount = srcImage.GetFrameCount(FrameDimension.Time)) == 1)
                    // Это не гифка-анимация.
                    srcImage.Save(imStream, imformat);
                else
                {
                    int msFrameDelay = BitConverter.ToInt32(srcImage.GetPropertyItem(0x5100).Value, 0) * 10; //msFrameDelay = int val / 100 * 1000

                    // disposeStream is false, so imStream stays open for the caller.
                    GifWriter f = new GifWriter(imStream, msFrameDelay, repeat, false);

                    for (int i = 0; i < framescount; i++)
                    {
                        srcImage.SelectActiveFrame(FrameDimension.Time, i);
                        Image srcFrame = (Image)srcImage.Clone();
                        f.WriteFrame(srcFrame);
                        srcFrame.Dispose();
                    }

                    f.Dispose();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Метод создает копию заданного изображения
        /// </summary>
        /// <param name="srcImage">Исходное изображение</param>
        /// <returns>Копия изображения</returns>
        public static Image GetCopy(Image srcImage)
        {
            Image fInstance = null;
            MemoryStream m = null;
            try
            {
                m = new MemoryStream();
                // A failed save throws, and the stream is released below.
                Save(srcImage, m, 0);
                m.Position = 0;
                fInstance = new Bitmap(m);
            }
            finally
            {
                // The bitmap keeps reading its stream, so the stream is released only on failure.
                if (m != null && fInstance == null) m.Dispose();
            }
            return fInstance;
        }

        /// <summary>
        /// Метод копирует источник
        /// </summary>
        /// <param name="srcImage">Исходное изображение</param>
        /// <returns>Копия исходного изображения</returns>
        public static MemoryStream GetMemoryStreamCopy(Image srcImage)
        {
            MemoryStream fInstance = null;
            try
            {
                fInstance = new MemoryStream();
                // On return the stream position is at its end, so callers must rewind it before
                // reading.
                Save(srcImage, fInstance, 0);
            }
            catch
            {
                if (fInstance != null)
                {
                    fInstance.Dispose();
                    fInstance = null;
                }
            }
            return fInstance;
        }

        /// <summary>
        /// Метод загружает через поток памяти указанный файл
        /// </summary>
        /// <param name="imageFileName">Имя файла</param>
        /// <returns>Загруженное изображение</returns>
        public static Image ImageFromFile(string imageFileName)
        {
            Image fInstance = null;
            FileStream fstr = null;
            try
            {
                fstr = new FileStream(imageFileName, FileMode.Open, FileAccess.Read);

                // The image is read from an in-memory copy, so the file can be closed while the
                // Image stays usable.
                MemoryStream mstr = new MemoryStream();
                fstr.CopyTo(mstr);
                mstr.Position = 0;

                fInstance = Image.FromStream(mstr);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (fstr != null) fstr.Close();
            }
            // Null when the file can't be opened or decoded.
            return fInstance;
        }

        #endregion

        /// <param name="Delay">Время отображения кадра в миллисекундах</param>
        public void WriteFrame(Image Image, int Delay = 0)
        {
            lock (m_locker)
            {
                using (MemoryStream gif_stream = new MemoryStream())
                {
                    // Each frame is encoded by GDI+, and its blocks are then copied at fixed
                    // offsets from that encoding.
                    Image.Save(gif_stream, ImageFormat.Gif);
                    // The header, screen size and global table come from the first frame only.
                    if (m_WriteGlobal_header)
                    {
                        this.WriteHeader(gif_stream, Image.Width, Image.Height);
                        this.WriteExtension(); //Netscape Extension
                    }
                    // The block offsets use the global table size of the first frame, so later
                    // frames are assumed to have a table of the same size.
                    this.WriteGraphicControlExtension_AND_ImageDescriptor(gif_stream, (Delay == 0 ? DefaultFrameDelay : Delay));
                    this.WriteImageData(gif_stream, !this.m_WriteGlobal_header, 0, 0, Image.Width, Image.Height);
                }
                if (m_WriteGlobal_header)
                    m_WriteGlobal_header = false;
            }
        }
        /// <summary>
        /// Write ASCII "Application Extension" [21FF 0B Netscape2.0 030100000]
        /// </summary>
        private void WriteExtension()
        {
            // The loop block is written only when a repeat count was given. In the NETSCAPE2.0
            // convention, 0 means loop forever.
            if (Repeat != -1)
            {
                // BinaryWriter writes little-endian, so this produces the bytes 0x21 0xFF.
                m_OutStream.Write((UInt16)0xFF21);
                m_OutStream.Write((byte)0x0B);
                m_OutStream.Write("NETSCAPE2.0".ToCharArray());//id.
                m_OutStream.Write((byte)3);
                m_OutStream.Write((byte)1);
                // The count is stored in 16 bits.
                m_OutStream.Write((UInt16)Repeat);
                m_OutStream.Write((byte)0);
            }
        }
        /// <summary>
        /// Copy from source stream to OutStream
        /// </summary>
        /// <param name="gif_stream">Source stream</param>
        /// <param name="width">Image widht</param>
        /// <param name="height">Image height</param>
        private void WriteHeader(Stream gif_stream, int width, int height)
        {
            m_OutStream.Write("GIF".ToCharArray());//header.
            m_OutStream.Write("89a".ToCharArray());
            // A zero default means the first frame's own size is used for the logical screen.
            m_OutStream.Write((UInt16)(DefaultWidth == 0 ? width : DefaultWidth)); //Screen resolution
            m_OutStream.Write((UInt16)(DefaultHeight == 0 ? height : DefaultHeight));
            // Byte 10 is the packed field of the logical screen descriptor. Its top bit flags a
            // global color table.
            gif_stream.Position = 10;
            m_GlobalTable = (byte)gif_stream.ReadByte();
            m_OutStream.Write(m_GlobalTable);//GlobalTable.
            m_OutStream.Write((byte)0);//BGIndex.
            m_OutStream.Write((byte)0);//PixelAspectRatio.
            if ((m_GlobalTable & 128) != 0)
            {//GlobalTable.
                // The color table starts right after the 13-byte header and screen descriptor.
                gif_stream.Position = 13;
                m_GlobalTableSize = WriteGlobalTable(gif_stream, m_GlobalTable);
            }
        }

        /// <summary>
        /// Also copies local tables, because their packed field keeps the size in the same low 3
        /// bits.
        /// </summary>
        private int WriteGlobalTable(Stream gif_stream, byte GlobalTable)
        {
            // The table holds 2^(n+1) RGB entries. For example, n=7 gives 256*3 = 768 bytes.
            int GlobalTableSize = ((1 << ((GlobalTable & 7) + 1)) * 3);
            byte[] TmpColorTable = new byte[GlobalTableSize];
            gif_stream.Read(TmpColorTable, 0, TmpColorTable.Length);
            m_OutStream.Write(TmpColorTable, 0, TmpColorTable.Length);
            return GlobalTableSize;
        }

        private void WriteGraphicControlExtension_AND_ImageDescriptor(Stream gif_stream, int delayTime_inMilliseconds)
        {
            gif_stream.Position = (13 + m_GlobalTableSize + 19);
            byte[] TmpControlBlock = new byte[8];
            gif_stream.Read(TmpControlBlock, 0, TmpControlBlock.Length);

            m_OutStream.Write((UInt16)0xF921);//Graphic Control Blocks
            m_OutStream.Write((byte)0x04);
            // Bit 3 of the packed byte is forced on. The other bits are copied from the source
            // control block.
            byte PackedByte=(byte)((byte)(TmpControlBlock[3] & 0xF7) | (byte)0x08);

            m_OutStream.Write(PackedByte);
            // The delay is stored in hundredths of a second. 500 ms is written as 50.
            m_OutStream.Write((UInt16)(delayTime_inMilliseconds / 10));
            // Copies the transparent color index from the source block.
            m_OutStream.Write(TmpControlBlock[6]);
            m_OutStream.Write((byte)0);
        }

        private void WriteImageData(Stream gif_stream, bool LocalTable, int left, int top, int width, int height)
        {
            gif_stream.Position = (13 + m_GlobalTableSize + 19 + 8);
            byte[] TmpImageDescriptor = new byte[10];
            gif_stream.Read(TmpImageDescriptor, 0, TmpImageDescriptor.Length);

            int localTableSize = 0;
            byte PackedField = TmpImageDescriptor[9];

            //write ImageDescriptor:
            m_OutStream.Write(TmpImageDescriptor[0]);//Image separator.
            m_OutStream.Write((UInt16)left);//left.
            m_OutStream.Write((UInt16)top);//top.
            m_OutStream.Write((UInt16)width);//width.
            m_OutStream.Write((UInt16)height);//height
            // Clears bits 3 and 4, keeping the table flag, interlace, sort and size bits.
            m_OutStream.Write((byte)(PackedField & 0xE7));//Local Color Table, Interl, Sort, Size.

            if ((PackedField & 0x80) != 0) // local Color Table
                localTableSize = WriteGlobalTable(gif_stream, PackedField);

            // Read right after the local table, if there is one.
            byte LZW_Code_Size = (byte)gif_stream.ReadByte();
            m_OutStream.Write(LZW_Code_Size);//lzw code size.

            // Points at the first data sub-block: past the descriptor, the local table and the one
            // code-size byte.
            gif_stream.Position = (13 + m_GlobalTableSize + 19 + 8 + 10 + localTableSize + 1);
            int DataBlockSize;
            // Sub-blocks are copied until a zero size byte. ReadByte returns -1 at end of stream,
            // which also stops the loop.
            while ((DataBlockSize = gif_stream.ReadByte()) > 0)
            {
                byte[] TmpDataBlock = new byte[DataBlockSize];
                gif_stream.Read(TmpDataBlock, 0, TmpDataBlock.Length);
                m_OutStream.Write((byte)DataBlockSize);
                m_OutStream.Write(TmpDataBlock, 0, TmpDataBlock.Length);
            }
            // write extension end.
            m_OutStream.Write((byte)0);
        }
    }
}
