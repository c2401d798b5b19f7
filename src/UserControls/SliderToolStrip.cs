using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.UserControls
{
    /// <summary>
    /// A slider in a menu, from min to max by smallStep. Setting its value moves it and raises ValueChanged, like the
    /// user does.
    /// </summary>
    public class SliderToolStrip : ToolStripControlHost
    {
        protected TrackBar trackBar;
        private double minimum;
        private double step;

        public event EventHandler<ValueEventArgs> ValueChanged;

        public SliderToolStrip(Orientation orientation, double min, double max, double value, double smallStep, double largeStep)
            : this(new TrackBar(), orientation, min, max, value, smallStep, largeStep)
        {
            // The item takes the slider's size: Mono's host keeps its own otherwise, and the menu cuts the slider.
            Size = Control.Size;
        }

        protected SliderToolStrip(Control host, Orientation orientation, double min, double max, double value, double smallStep, double largeStep)
            : base(host)
        {
            trackBar = host as TrackBar ?? new TrackBar();
            minimum = min;
            step = (smallStep > 0) ? smallStep : 1;
            trackBar.Orientation = orientation;
            trackBar.Size = (orientation == Orientation.Horizontal) ? new Size(150, 45) : new Size(45, 150);
            trackBar.Maximum = (int)Math.Round((max - min) / step);
            trackBar.SmallChange = 1;
            trackBar.LargeChange = Math.Max(1, (int)Math.Round(largeStep / step));
            trackBar.TickFrequency = Math.Max(1, trackBar.Maximum / 10);
            ScaledValue = value;
            trackBar.ValueChanged += delegate { OnValueChanged(); };
        }

        public double ScaledValue
        {
            get { return minimum + trackBar.Value * step; }
            set { trackBar.Value = Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, (int)Math.Round((value - minimum) / step))); }
        }

        public int Value
        {
            get { return (int)Math.Round(ScaledValue); }
            set { ScaledValue = value; }
        }

        protected virtual void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, new ValueEventArgs(ScaledValue));
        }
    }
}
