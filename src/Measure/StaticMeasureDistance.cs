using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Ralralin.Pref;

namespace Ralralin.Measure
{
    /// <summary>
    /// A distance: one segment dragged with the mouse. Its value is the length in panel pixels times Scale, taken when
    /// it ends, in the default unit of the measures; in calibration mode it is the horizontal reference instead.
    /// </summary>
    public class StaticMeasureDistance : StaticMeasure
    {
        public const string Type = "Distance";
        private double measure;
        private string unit = Preferences.Measures.Distance_DefUnit;

        public StaticMeasureDistance(Control owner, Size videoSize, Point start)
            : base(owner, 2)
        {
            Scale = 1f;
        }

        public bool CalirationMode { get; set; }
        public float Scale { get; set; }

        public double Measure
        {
            get { return measure; }
        }

        public override string TypeMeasure
        {
            get { return Type; }
        }

        public override double Value
        {
            get { return MeasureEnded ? measure : Length() * Scale; }
        }

        public override string Unit
        {
            get { return unit; }
        }

        protected override void OnEnded()
        {
            measure = Length() * Scale;
        }

        private double Length()
        {
            return Math.Sqrt(Math.Pow(P(1).X - P(0).X, 2) + Math.Pow(P(1).Y - P(0).Y, 2));
        }

        protected override void SaveValues(XmlWriter writer)
        {
            writer.WriteAttributeString("Value", XmlConvert.ToString(measure));
            writer.WriteAttributeString("Unit", unit);
        }

        protected override void LoadValues(XmlReader reader)
        {
            measure = XmlConvert.ToDouble(reader.GetAttribute("Value"));
            unit = reader.GetAttribute("Unit");
        }
    }
}
