/*
 * How much of the interface the video screen mode shows.
 */
namespace Ralralin
{
    public enum VideoScreenMode
    {
        VideoOnly, MainWindow, AllWindows
    }
}
