/*
 * Kinds of messages: error, warning, info and PVG.
 */
namespace Ralralin
{
    public enum CategoryMess
    {
        Error,
        Warning,
        Info,
        PVG
    }
}
