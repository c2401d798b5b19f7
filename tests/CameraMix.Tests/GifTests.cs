using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ralralin.Utility_classes;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// The jobs of GifWriter that run under Mono. Writing animated GIFs frame by frame (WriteFrame, and Save of an
    /// animated image) copies blocks at the offsets of Windows GDI+'s GIF encoder, which libgdiplus does not write:
    /// those need Windows GDI+ and are not tested here.
    /// </summary>
    public sealed class GifTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cmx-gif-" + Guid.NewGuid());

        public GifTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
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

        [Fact]
        public void SavedImageTakesTheExtensionOfItsFormat()
        {
            using (Image png = Image.FromFile(RedPng()))
                GifWriter.Save(png, Path.Combine(folder, "photo.bmp"));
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
                    stream.Position = 0;
                    using (Bitmap copy = new Bitmap(stream))
                        Assert.Equal(Color.Red.ToArgb(), copy.GetPixel(20, 15).ToArgb());
                }
            }
        }

        [Fact]
        public void ImageFromFileLeavesTheFileFreeAndRefusesOtherFiles()
        {
            string fileName = RedPng();
            using (Image image = GifWriter.ImageFromFile(fileName))
            {
                using (new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Assert.Equal(new Size(40, 30), image.Size);
            }
            string text = Path.Combine(folder, "notes.jpg");
            File.WriteAllText(text, "not an image");
            Assert.Null(GifWriter.ImageFromFile(text));
        }
    }
}
