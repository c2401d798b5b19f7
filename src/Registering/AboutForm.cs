using System.Windows.Forms;

namespace Ralralin.Registering
{
    /// <summary>
    /// The registration check. Nothing registers this copy, so it answers unregistered: a recording stops after
    /// 500 ms, a panel keeps at most three measures and the capture options stay off.
    /// </summary>
    public class AboutForm : Form
    {
        public static bool IsVisible()
        {
            return false;
        }

        public static bool OptionsActivated
        {
            get { return false; }
        }
    }
}
