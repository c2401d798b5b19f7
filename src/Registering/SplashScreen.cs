using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Registering
{
    /// <summary>
    /// The start window: product name and version over a progress bar of the given value and maximum.
    /// </summary>
    public class SplashScreen : Form
    {
        public SplashScreen(int progress, int progressMaximum)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(360, 120);
            BackColor = Color.Tan;
            Label title = new Label();
            title.Text = Utilities.GetProductNameAndVersion();
            title.Font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold);
            title.SetBounds(20, 20, 320, 40);
            ProgressBar progressBar = new ProgressBar();
            progressBar.Maximum = progressMaximum;
            progressBar.Value = progress;
            progressBar.SetBounds(20, 80, 320, 16);
            Controls.Add(title);
            Controls.Add(progressBar);
        }

        /// <summary>
        /// Closes the window from any thread.
        /// </summary>
        public void CloseSplash()
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(Close));
            else
                Close();
        }
    }
}
