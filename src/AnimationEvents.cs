/*
 * Playback commands or states, passed with their sender to AnimationEventsHandler subscribers.
 */
namespace Ralralin
{
    public enum AnimationEvents
    {
        play,
        pause,
        backward,
        forward,
        reverse
    }

    public delegate void AnimationEventsHandler(object sender, AnimationEvents animationState);
}
