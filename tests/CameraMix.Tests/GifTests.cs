/*
 * Exercises GifWriter's still-image helpers on files in a folder that each test instance creates
 * in its constructor and deletes in Dispose. Save chooses the written format and extension from
 * the image, not from the name it is given. GetCopy and GetMemoryStreamCopy give copies that read
 * back red, and a disposed image gives a null stream. ImageFromFile reads without holding the file
 * and answers null for a file that is no image. An animation is only checked to produce some
 * bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ralralin.Utility_classes;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// The parts of GifWriter that work under Mono. Writing animated GIFs frame by frame (WriteFrame, and Save of an
    /// animated image) copies blocks at the offsets of Windows GDI+'s GIF encoder, which libgdiplus does not write:
    /// their output needs Windows GDI+, so here only that an animation is written at all is checked.
    /// </summary>
    public sealed class GifTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, and the GUID gives each instance its own
        /// folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cmx-gif-" + Guid.NewGuid());

        public GifTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive, so the folder goes with everything the test wrote into it.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A 40 x 30 red PNG file.
        /// </summary>
        private string RedPng()
        {
            string fileName = Path.Combine(folder, "red.png");
            using (Bitmap bitmap = new Bitmap(40, 30))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.Red);
                bitmap.Save(fileName, ImageFormat.Png);
            }
            return fileName;
        }

        /// <summary>
        /// A two-frame 1 x 1 animated GIF whose frames have no delay.
        /// </summary>
        private static Image AnimationWithoutDelay()
        {
            byte[] frame = { 0x21, 0xF9, 4, 0, 0, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 1, 0 };
            // The stream is left open because Image.FromStream needs its stream for the whole life
            // of the image.
            MemoryStream stream = new MemoryStream();
            stream.Write(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0x80, 0, 0, 255, 0, 0, 0, 0, 255 }, 0, 19);
            stream.Write(new byte[] { 0x21, 0xFF, 0x0B }, 0, 3);
            stream.Write(System.Text.Encoding.ASCII.GetBytes("NETSCAPE2.0"), 0, 11);
            stream.Write(new byte[] { 3, 1, 0, 0, 0 }, 0, 5);
            stream.Write(frame, 0, frame.Length);
            stream.Write(frame, 0, frame.Length);
            stream.WriteByte(0x3B);
            // Rewound so that FromStream reads from the first byte written.
            stream.Position = 0;
            return Image.FromStream(stream);
        }

        [Fact]
        public void SavedImageTakesTheExtensionOfItsFormat()
        {
            using (Image png = Image.FromFile(RedPng()))
            {
                // The image is PNG, so asking for photo.bmp writes photo.Png, the file read back
                // below.
                GifWriter.Save(png, Path.Combine(folder, "photo.bmp"));
                // Saving into a folder that does not exist throws.
                Assert.ThrowsAny<Exception>(() => GifWriter.Save(png, Path.Combine(folder, "missing", "photo.png")));
            }
            using (Image saved = Image.FromFile(Path.Combine(folder, "photo.Png")))
            {
                Assert.Equal(ImageFormat.Png.Guid, saved.RawFormat.Guid);
                Assert.Equal(new Size(40, 30), saved.Size);
            }
        }

        [Fact]
        public void CopiesOfAnImageAreUsable()
        {
            using (Image png = Image.FromFile(RedPng()))
            {
                using (Bitmap copy = (Bitmap)GifWriter.GetCopy(png))
                {
                    Assert.Equal(new Size(40, 30), copy.Size);
                    Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(20, 15).ToArgb());
                }
                using (MemoryStream stream = GifWriter.GetMemoryStreamCopy(png))
                {
                    // The copy stream must be rewound before a Bitmap can read it.
                    stream.Position = 0;
                    using (Bitmap copy = new Bitmap(stream))
                        Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(20, 15).ToArgb());
                }
                // Once the source is disposed, GetMemoryStreamCopy answers null instead of
                // throwing.
                png.Dispose();
                Assert.Null(GifWriter.GetMemoryStreamCopy(png));
            }
            using (Image animation = AnimationWithoutDelay())
            using (MemoryStream stream = GifWriter.GetMemoryStreamCopy(animation))
                Assert.NotEqual(0, stream.Length);
        }

        [Fact]
        public void ImageFromFileLeavesTheFileFreeAndRefusesOtherFiles()
        {
            string fileName = RedPng();
            using (Image image = GifWriter.ImageFromFile(fileName))
            {
                // Opening with FileShare.None succeeds only if ImageFromFile released the file,
                // and the image stays usable after the release.
                using (new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Assert.Equal(new Size(40, 30), image.Size);
            }
            // Read while another program reads it.
            using (new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (Image image = GifWriter.ImageFromFile(fileName))
                Assert.NotNull(image);
            string text = Path.Combine(folder, "notes.jpg");
            File.WriteAllText(text, "not an image");
            // A .jpg extension on a text file is not enough: no image is returned.
            Assert.Null(GifWriter.ImageFromFile(text));
        }
    }
}
