/*
 * Prints the form's contents through WinForms printing. The page setup, preview and print dialogs
 * each work on a PrintDocument built by NewPrintDocument, whose PrintPage handler calls
 * PrintContents once per page. BeginPrint and PrintContents share the printedPage counter:
 * BeginPrint resets it, and PrintContents advances it until it reaches GetNbPages. The page
 * settings are static, so all form instances edit and print with the same object.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Ralralin
{
    /// <summary>
    /// Printing of the window's contents: the test's header and photo, then the current image of each video, four
    /// images a page. One page setting serves the whole program.
    /// </summary>
    public partial class CameraMixForm
    {
        private const int ImagesPerPage = 4;
        /// <summary>
        /// Static and handed to the setup dialog by reference, so settings chosen there apply to
        /// every later preview and print from any form.
        /// </summary>
        private static PageSettings pageSettings = new PageSettings();
        private int printedPage;

        public PageSettings PageSettings
        {
            get { return pageSettings; }
        }

        public DialogResult DoPageSetup()
        {
            using (PageSetupDialog dialog = new PageSetupDialog())
            {
                dialog.PageSettings = pageSettings;
                return dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// A document whose pages the contents draw, in the margins of the page settings.
        /// </summary>
        private PrintDocument NewPrintDocument(IPrintableContents contents)
        {
            PrintDocument printDocument = new PrintDocument();
            printDocument.DefaultPageSettings = pageSettings;
            printDocument.DocumentName = document.Name;
            // Resetting at BeginPrint makes each preview or print start at the first page;
            // otherwise a print after a preview would begin past the last page.
            printDocument.BeginPrint += delegate { printedPage = 0; };
            printDocument.PrintPage += delegate(object sender, PrintPageEventArgs e)
            {
                // The margin size is passed as the area to fill, so the contents scale to whatever
                // margins the page settings give.
                contents.PrintContents(e, e.MarginBounds.Width, e.MarginBounds.Height);
            };
            return printDocument;
        }

        public void DoPreview(object aPrintableContents)
        {
            using (PrintPreviewDialog dialog = new PrintPreviewDialog())
            {
                dialog.Document = NewPrintDocument((IPrintableContents)aPrintableContents);
                dialog.ShowDialog(this);
            }
        }

        public void DoPrint(object aPrintableContents)
        {
            using (PrintDialog dialog = new PrintDialog())
            {
                dialog.Document = NewPrintDocument((IPrintableContents)aPrintableContents);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        dialog.Document.Print();
                    }
                    catch (Exception e)
                    {
                        // A printing failure is reported in a message box instead of propagating
                        // out of the click handler.
                        Utilities.ShowMessage(this, e.Message, Utilities.GetString("PrintFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void OnPageSetupClick(object sender, EventArgs e)
        {
            DoPageSetup();
        }

        private void OnPrintPreviewClick(object sender, EventArgs e)
        {
            DoPreview(this);
        }

        private void OnPrintClick(object sender, EventArgs e)
        {
            DoPrint(this);
        }

        /// <summary>
        /// The contents are laid out on a page of 7.5 x 10 inches, in hundredths of an inch.
        /// </summary>
        public int GetWidth()
        {
            return 750;
        }

        public int GetHeight()
        {
            return 1000;
        }

        public int GetNbPages()
        {
            // Ceiling division with a floor of one page: 5 videos give (5 + 3) / 4 = 2 pages, and
            // 0 videos still give one page with just the header.
            return Math.Max(1, (NbVideo + ImagesPerPage - 1) / ImagesPerPage);
        }

        /// <summary>
        /// Draws the next page, scaled into contentWidth x contentHeight at the margins: the header and the photo on
        /// the first page, then the current images of the videos in a two by two grid.
        /// </summary>
        public void PrintContents(PrintPageEventArgs e, int contentWidth, int contentHeight)
        {
            Graphics g = e.Graphics;
            // A single scale keeps the 750 x 1000 layout's proportions; for example, margins of
            // 650 x 900 give min(0.867, 0.9) = 0.867.
            float scale = Math.Min((float)contentWidth / GetWidth(), (float)contentHeight / GetHeight());
            // The saved state lets Restore undo the translate and scale before the page ends.
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            g.TranslateTransform(e.MarginBounds.Left, e.MarginBounds.Top);
            g.ScaleTransform(scale, scale);
            using (Font font = new Font(FontFamily.GenericSansSerif, 11))
            {
                string header = string.Format("{0}   {1} {2}   {3} {4}", document.Name, Utilities.GetString("TestNumber"), document.TestNumber, document.Date, document.Time);
                g.DrawString(header, font, Brushes.Black, 0, 0);
                g.DrawString(document.Comment, font, Brushes.Black, new RectangleF(0, 24, GetWidth(), 40));
            }
            int top = 70;
            // The photo appears only on the first page and pushes the grid down by 190 units,
            // which shrinks the cells there.
            if (printedPage == 0 && photoBox.Image != null)
            {
                g.DrawImage(photoBox.Image, new Rectangle(0, top, 240, 180));
                top += 190;
            }
            // With top at 260 each cell is 375 x 370; with top at 70 it is 375 x 465.
            Size cell = new Size(GetWidth() / 2, (GetHeight() - top) / 2);
            for (int i = 0; i < ImagesPerPage; i++)
            {
                // Videos fill pages in order, so slot 2 of the second page (printedPage 1) holds
                // video 6.
                int nuVideo = printedPage * ImagesPerPage + i;
                Image image = (nuVideo < NbVideo) ? GetCurrentImage(nuVideo) : null;
                if (image == null)
                    continue;
                // Slot i goes to column i % 2 and row i / 2, and 10 units are left between cells.
                Rectangle bounds = new Rectangle((i % 2) * cell.Width, top + (i / 2) * cell.Height, cell.Width - 10, cell.Height - 10);
                // The image is fitted inside its cell without distortion, limited by whichever
                // side runs out first.
                float ratio = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
                g.DrawImage(image, bounds.Left, bounds.Top, image.Width * ratio, image.Height * ratio);
                image.Dispose();
            }
            g.Restore(state);
            printedPage++;
            // Setting HasMorePages decides whether PrintPage fires again for the next page.
            e.HasMorePages = printedPage < GetNbPages();
        }
    }
}
