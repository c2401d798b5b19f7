/*
 * Choices for what test information and what comment text a display includes, where none leaves it
 * out.
 */
namespace Ralralin.Application_Forms.Pref
{
    public enum TestInfoMode
    {
        none,
        name,
        nameDate,
        nameDateHour,
    }

    public enum CommentMode
    {
        none,
        nameDate,
        nameDateHour,
        testComment
    }
}
