using System;

namespace Ralralin.Document_Forms
{
    /// <summary>
    /// A clap that pilots or synchronises the videos.
    /// </summary>
    public class ClapEventArg : EventArgs
    {
    }
}
