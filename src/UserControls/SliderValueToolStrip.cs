/*
 * Extends the toolbar slider with a label above its track bar that shows the scaled value. The
 * label is refreshed whenever the value changes or the format is replaced.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.UserControls
{
    /// <summary>
    /// A menu slider that also shows its value, written with ValueFormat.
    /// </summary>
    public class SliderValueToolStrip : SliderToolStrip
    {
        private Label valueLabel;
        private string valueFormat = "0";

        /// <summary>
        /// A slider of decimals digits: 2 moves by 0.01. The default value is the device's.
        /// </summary>
        public SliderValueToolStrip(Orientation orientation, float min, float max, float value, float defaultValue, int decimals)
            : this(orientation, min, max, value, Math.Pow(10, -decimals), Math.Pow(10, 1 - decimals))
        {
        }

        /// <summary>
        /// The cast to double binds this call to the private constructor. With all-int arguments,
        /// the call would match the decimals constructor and read largeStep as a digit count.
        /// </summary>
        public SliderValueToolStrip(Orientation orientation, int min, int max, int value, int smallStep, int largeStep, int tickFrequency)
            : this(orientation, min, max, value, (double)smallStep, largeStep)
        {
            trackBar.TickFrequency = tickFrequency;
        }

        /// <summary>
        /// Receives steps already computed; from the decimals constructor, 2 decimals gives steps
        /// of 0.01 and 0.1.
        /// </summary>
        private SliderValueToolStrip(Orientation orientation, double min, double max, double value, double smallStep, double largeStep)
            : base(new Panel(), orientation, min, max, value, smallStep, largeStep)
        {
            valueLabel = new Label();
            valueLabel.AutoSize = true;
            // The panel is 20 pixels taller than the track bar, and the track bar moves down by 20
            // to leave that band for the label at the top.
            Control.Size = trackBar.Size + new Size(0, 20);
            trackBar.Location = new Point(0, 20);
            Control.Controls.Add(trackBar);
            Control.Controls.Add(valueLabel);
            ShowValue();
        }

        public string ValueFormat
        {
            set
            {
                valueFormat = value;
                ShowValue();
            }
        }

        protected override void OnValueChanged()
        {
            ShowValue();
            base.OnValueChanged();
        }

        private void ShowValue()
        {
            // valueLabel stays null until the constructor body creates it, so an earlier call does
            // nothing.
            if (valueLabel != null)
                valueLabel.Text = ScaledValue.ToString(valueFormat);
        }
    }
}
