/*
 * Parameterless callback signature for signalling an acquisition start.
 */
namespace Ralralin
{
    public delegate void StartAcqCallback();
}
