/*
 * Ways that several video streams are combined on screen, from none to blend.
 */
namespace Ralralin
{
    public enum MixingModes
    {
        None,
        Verti1,
        Horiz1,
        Verti2,
        Horiz2,
        PIP,
        Blend
    }
}
