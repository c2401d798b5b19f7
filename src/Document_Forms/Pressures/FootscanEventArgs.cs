/*
 * Stages of footscan work, and the handler signature that receives its event arguments.
 */
namespace Ralralin.Document_Forms.Pressures
{
    public enum FootscanReasons
    {
        loading,
        processing,
        ready,
        newImageCalculated
    }

    public delegate void FootscanHandler(FootscanEventArgs footscanEventArgs);

}
