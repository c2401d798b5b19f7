using System.Drawing;

namespace Ralralin
{
    /// <summary>
    /// Shows a text in the status strip, in a colour, or in the current one for Color.Empty.
    /// </summary>
    public delegate void SetStatusTextHandler(string text, Color color);
}
