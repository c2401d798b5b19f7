using System.Windows.Forms;

namespace Ralralin.Document_Forms.Pressures
{
    /// <summary>
    /// The window of the pressure data, which the main window keeps a reference to.
    /// </summary>
    public class FootscanForm : Form
    {
    }
}
