/*
 * Supplies the program's images and its one icon through static getters, each building a new
 * object on every call. Two calls never share an image, and each caller owns, and may dispose,
 * what it gets. Image getters all go through Blank; the icon is written as an ICO file in memory
 * and then handed to Icon.
 */
using System.Drawing;
using System.IO;

namespace App.Images
{
    /// <summary>
    /// The program's pictures. The art itself is missing here, so each getter gives a blank placeholder of the size of
    /// its use: 16x16 for menu items, 24x24 for tool bar buttons, larger for the pictures shown in a panel.
    /// </summary>
    public static class ImageResources
    {
        /// <summary>
        /// Every image getter comes here, so all images are new bitmaps in the Bitmap default
        /// 32-bit ARGB format, differing only in size.
        /// </summary>
        private static Bitmap Blank(int width, int height)
        {
            return new Bitmap(width, height);
        }

        /// <summary>
        /// The only image exposed as a property, yet it still builds a new bitmap on each read, so
        /// two reads give two distinct objects.
        /// </summary>
        public static Image Copy
        {
            get { return Blank(16, 16); }
        }

        public static Image GetBitmap03() { return Blank(16, 16); }
        public static Image GetBitmap07() { return Blank(16, 16); }
        public static Image GetBitmap08() { return Blank(16, 16); }
        public static Image GetBitmap13() { return Blank(16, 16); }
        public static Image GetBitmap16() { return Blank(16, 16); }
        /// <summary>
        /// The one 128x128 image; every other getter gives 16x16 or 24x24.
        /// </summary>
        public static Image GetBitmap22() { return Blank(128, 128); }
        public static Image GetBitmap24() { return Blank(16, 16); }
        public static Image GetBitmap25() { return Blank(16, 16); }
        public static Image GetBitmap32() { return Blank(16, 16); }
        public static Image GetBitmap36() { return Blank(24, 24); }
        public static Image GetBitmap42() { return Blank(16, 16); }
        public static Image GetBitmap43() { return Blank(16, 16); }
        public static Image GetBitmap44() { return Blank(24, 24); }
        public static Image GetBitmap45() { return Blank(24, 24); }
        public static Image GetBitmap46() { return Blank(24, 24); }
        public static Image GetBitmap47() { return Blank(24, 24); }
        public static Image GetBitmap61() { return Blank(16, 16); }
        public static Image GetBitmap75() { return Blank(16, 16); }
        public static Image GetBitmap78() { return Blank(16, 16); }
        public static Image GetBitmap81() { return Blank(16, 16); }
        public static Image GetBitmap85() { return Blank(24, 24); }
        public static Image GetBitmap86() { return Blank(16, 16); }
        public static Image GetBitmap89() { return Blank(16, 16); }
        public static Image calib_points() { return Blank(16, 16); }
        public static Image app_image() { return Blank(16, 16); }
        public static Image auto_focus() { return Blank(16, 16); }

        /// <summary>
        /// A blank 32x32 icon, built as an ICO file holding one 32-bit bitmap.
        /// </summary>
        public static Icon GetIcon02()
        {
            // The stream follows the ICO layout: a 6-byte header, one 16-byte directory entry,
            // then the image data at offset 6 + 16 = 22.
            const int size = 32;
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // Header: a reserved zero, type 1 for an icon, and a count of one image.
            writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);
            // Directory entry: width and height as single bytes, then a zero short covering the
            // palette count and the reserved byte.
            writer.Write((byte)size); writer.Write((byte)size); writer.Write((short)0);
            writer.Write((short)1); writer.Write((short)32);
            // Image data size: a 40-byte bitmap header, 32 x 32 x 4 = 4096 bytes of colour and a
            // 32 x 32 / 8 = 128-byte mask, 4264 bytes in all, followed by the data's offset of 22.
            writer.Write(40 + size * size * 4 + size * size / 8); writer.Write(22);
            // The height is written as 64, twice the icon's, because the ICO format counts colour
            // rows and mask rows together.
            writer.Write(40); writer.Write(size); writer.Write(size * 2); writer.Write((short)1); writer.Write((short)32);
            writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
            writer.Write(new byte[size * size * 4 + size * size / 8]);
            // Rewound so Icon reads from the first header byte; the stream is left open here.
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
