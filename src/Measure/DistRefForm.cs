/*
 * A fixed dialog that asks for the real length and unit of a reference; the caller reads
 * DistanceRef and UnitRef once it has closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// Asks the real length and unit of the horizontal reference just drawn.
    /// </summary>
    public class DistRefForm : Form
    {
        private NumericUpDown lengthUpDown = new NumericUpDown();
        private ComboBox unitComboBox = new ComboBox();

        public DistRefForm()
        {
            Text = Utilities.GetString("DistRefForm_Title");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(260, 90);
            lengthUpDown.SetBounds(10, 10, 120, 24);
            lengthUpDown.DecimalPlaces = 2;
            lengthUpDown.Maximum = 100000;
            // Starts at 100 cm, within 0 to 100000 with two decimals.
            lengthUpDown.Value = 100;
            unitComboBox.SetBounds(140, 10, 110, 24);
            unitComboBox.Items.AddRange(new object[] { "mm", "cm", "m", "in" });
            // The combo box keeps its default editable style, so UnitRef can be any typed text as
            // well as one of the four listed units.
            unitComboBox.Text = "cm";
            Button okButton = new Button();
            okButton.Text = Utilities.GetString("OK");
            // When the dialog is shown with ShowDialog, these results close it; Enter and Esc map
            // to them through AcceptButton and CancelButton.
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(90, 50, 75, 28);
            Button cancelButton = new Button();
            cancelButton.Text = Utilities.GetString("Cancel");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(175, 50, 75, 28);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { lengthUpDown, unitComboBox, okButton, cancelButton });
        }

        public double DistanceRef
        {
            get { return (double)lengthUpDown.Value; }
        }

        public string UnitRef
        {
            get { return unitComboBox.Text; }
        }
    }
}
