using System;

namespace Ralralin.UserControls
{
    /// <summary>
    /// The new value of a slider: ScaledValue in the slider's own unit, Value rounded to a whole number.
    /// </summary>
    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double scaledValue)
        {
            ScaledValue = scaledValue;
        }

        public double ScaledValue { get; private set; }

        public int Value
        {
            get { return (int)Math.Round(ScaledValue); }
        }
    }
}
