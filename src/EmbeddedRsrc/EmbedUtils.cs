using System.Windows.Forms;

namespace Ralralin.EmbeddedRsrc
{
    /// <summary>
    /// Each embedded cursor is given by the nearest standard cursor.
    /// </summary>
    public static class EmbedUtils
    {
        public static Cursor GetCursor(CursorsEmbedded cursor)
        {
            switch (cursor)
            {
                case CursorsEmbedded.time: return Cursors.VSplit;
                case CursorsEmbedded.track: return Cursors.SizeWE;
                default: return Cursors.Cross;
            }
        }
    }
}
