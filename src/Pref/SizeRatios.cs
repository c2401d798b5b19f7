/*
 * Display size presets. The table beside them lists reference sizes and coefficients for each
 * preset, and maximum follows the screen.
 */
namespace Ralralin.Pref
{
    public enum SizeRatios          // Large    Small    CoefR    CoefS
    {
        r1over1,     //  1600     1200      1        1
        r3over4,     //  1200      900      1.33     2
        r1over2,     //  1600      600      2        4
        r3over8,     //   800      600      4        8

        r1over4,     //   600      450      5.33     16
        maximum,     // Screen
    }
}
