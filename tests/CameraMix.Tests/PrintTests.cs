/*
 * Renders the form's printout onto bitmaps and checks it by sampling pixels. PrintPage hands
 * PrintContents a PrintPageEventArgs that draws on an 850 x 1100 bitmap, and it reports
 * HasMorePages so that a test can call it again for the following page. Pixels are compared by
 * ARGB value, either against white or against a known fill colour.
 */
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using Ralralin;
using Xunit;

namespace CameraMix.Tests
{
    public class PrintTests
    {
        /// <summary>
        /// Prints the next page of the window's contents on a white 8.5 x 11 inch page with half-inch margins.
        /// </summary>
        private static Bitmap PrintPage(CameraMixForm form, out bool hasMorePages)
        {
            // The caller owns the returned bitmap and must dispose it.
            Bitmap page = new Bitmap(850, 1100);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                // The margin bounds start at (50, 50) and span 750 x 1000, so the printable area
                // ends at (800, 1050). PrintContents is given the same width and height.
                PrintPageEventArgs e = new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), new PageSettings());
                form.PrintContents(e, 750, 1000);
                hasMorePages = e.HasMorePages;
            }
            return page;
        }

        private static bool IsWhite(Color color)
        {
            // Comparing ToArgb values ignores the named-colour state that Color equality also
            // checks, so a pixel read back from a bitmap can equal Color.White.
            return color.ToArgb() == Color.White.ToArgb();
        }

        [Fact]
        public void PageShowsThePhotoAndTheImageOfEachVideo()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                Bitmap photo = new Bitmap(160, 120);
                using (Graphics g = Graphics.FromImage(photo))
                    g.Clear(Color.Red);
                fixture.Form.Photo = photo;
                bool hasMorePages;
                using (Bitmap page = PrintPage(fixture.Form, out hasMorePages))
                {
                    Assert.False(hasMorePages);
                    Assert.Equal(Color.Red.ToArgb(), page.GetPixel(170, 210).ToArgb());
                    // Two videos: the first two cells of the grid under the photo, the third one empty.
                    Assert.False(IsWhite(page.GetPixel(230, 440)));
                    Assert.False(IsWhite(page.GetPixel(605, 440)));
                    Assert.True(IsWhite(page.GetPixel(230, 810)));
                }
            }
        }

        [Fact]
        public void FourVideosFillAPageAndTheFifthTakesTheNext()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                Assert.Equal(1, fixture.Form.GetNbPages());
                CDocument document = fixture.Form.CurrentDocument;
                string first = document.GetVideoFileName(1);
                // The same recorded file is listed five times, which gives the document five
                // videos without recording more.
                document.SetVideoCaptureFileNames(new StringCollection { first, first, first, first, first });
                document.SetVideoFilesPresent();
                fixture.Form.SetPlayModeAppearence(true, true);
                Assert.Equal(2, fixture.Form.GetNbPages());
                bool hasMorePages;
                // Each call prints the next page of the same form, so the first page is drawn and
                // discarded only to move on to the second.
                PrintPage(fixture.Form, out hasMorePages).Dispose();
                Assert.True(hasMorePages);
                using (Bitmap page = PrintPage(fixture.Form, out hasMorePages))
                {
                    // No photo on the second page: its one image starts under the header.
                    Assert.False(hasMorePages);
                    Assert.False(IsWhite(page.GetPixel(230, 250)));
                    Assert.True(IsWhite(page.GetPixel(605, 250)));
                }
            }
        }
    }
}
