/*
 * Named sound cues with explicit values from 0 to 12, so each member keeps its number even if the
 * members are reordered.
 */
using System.Media;

namespace Ralralin
{
    public enum kSound
    {
        OK = 0,
        Error = 1,
        Warning = 2,
        AttentionPlease = 3,
        Add = 4,
        Cut = 5,
        Clear = 6,
        Completed = 7,
        Completed2 = 8,
        Success = 9,
        Infobulle = 10,
        PrintFinished = 11,
        Discovered = 12
    }
}
