/*
 * Time-event export format choices, where image export numbering starts at Jpeg = 1.
 */
using System.Windows.Forms;

namespace Ralralin.Time_Events
{
    public enum TE_Formats
    {
        GaitRite, PKMAS, Simple
    }

    public enum ExportTEImagesFormat
    {
        Jpeg = 1,
        AnimatedGif
    }
}
