/*
 * Printable content that reports its size and page count, then draws into PrintPageEventArgs at a
 * given width and height.
 */
using System.Drawing.Printing;

namespace Ralralin
{
    public interface IPrintableContents
    {
        int GetWidth();
        int GetHeight();
        int GetNbPages();
        void PrintContents(PrintPageEventArgs e, int contentWidth, int contentHeight);
    }
}
