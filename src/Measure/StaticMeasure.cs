using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Ralralin.Measure
{
    /// <summary>
    /// A measure drawn with the mouse on a video. Its points are panel pixels while it is made and native video pixels
    /// once CMeasureArray.Add has stored it, kept with their fractions so that the angles are not rounded. Each press
    /// adds a point, and a second one that follows the mouse while the measure still needs points; the measure ends on
    /// the release that gives its last point.
    /// </summary>
    public abstract class StaticMeasure : INamedObject
    {
        public enum MeasureModes
        {
            None, ZoomIn, ZoomOut, HorizRef, Distance, Angle3P, Angle2V, AngleH, AngleV, VertiRef
        }

        protected List<PointF> points = new List<PointF>();
        private int nbPoints;
        private bool dragging;
        private bool ended;
        private Control owner;
        private Font font = new Font(FontFamily.GenericSansSerif, 10);

        protected StaticMeasure(Control owner, int nbPoints)
        {
            this.owner = owner;
            this.nbPoints = nbPoints;
        }

        public string Name { get; set; }
        public float Time { get; set; }
        public int NuVideo { get; set; }
        public virtual bool Permanent { get { return false; } }

        /// <summary>
        /// The name of the measure's kind, which starts the names of the stored measures.
        /// </summary>
        public abstract string TypeMeasure { get; }

        /// <summary>
        /// The value in its unit: degrees for the angles.
        /// </summary>
        public abstract double Value { get; }

        public virtual string Unit
        {
            get { return "°"; }
        }

        public string ValueText
        {
            get { return Value.ToString("0.0") + " " + Unit; }
        }

        public bool MeasureEnded
        {
            get { return ended; }
        }

        /// <summary>
        /// The panel that shows the measure; it changes when the players are rebuilt.
        /// </summary>
        public Control Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public void OnMouseDown(Point point)
        {
            if (points.Count == nbPoints)
                return;
            points.Add(point);
            if (points.Count < nbPoints)
                points.Add(point);
            dragging = true;
        }

        public void OnMouseMove(Point point)
        {
            if (!dragging)
                return;
            points[points.Count - 1] = point;
            DrawOnOwner();
        }

        public void OnMouseUp(Point point)
        {
            if (!dragging)
                return;
            points[points.Count - 1] = point;
            dragging = false;
            ended = points.Count == nbPoints;
            if (ended)
                OnEnded();
            DrawOnOwner();
        }

        /// <summary>
        /// Escape: the panel is redrawn without the measure.
        /// </summary>
        public void OnEscape()
        {
            if (owner != null)
                owner.Refresh();
        }

        public void Dispose()
        {
            font.Dispose();
        }

        /// <summary>
        /// Called once the last point is given, still in panel pixels.
        /// </summary>
        protected virtual void OnEnded()
        {
        }

        /// <summary>
        /// Turns the panel points into native video pixels through the zoom rectangle shown in the panel, kept inside
        /// the video.
        /// </summary>
        public void ConvertToVideo(Rectangle zoomRect, Rectangle nativeRect, Size panelSize)
        {
            for (int i = 0; i < points.Count; i++)
            {
                float x = zoomRect.Left + points[i].X * zoomRect.Width / panelSize.Width;
                float y = zoomRect.Top + points[i].Y * zoomRect.Height / panelSize.Height;
                points[i] = new PointF(Math.Max(nativeRect.Left, Math.Min(nativeRect.Right, x)), Math.Max(nativeRect.Top, Math.Min(nativeRect.Bottom, y)));
            }
        }

        /// <summary>
        /// Draws the measure over the panel while the mouse makes it.
        /// </summary>
        private void DrawOnOwner()
        {
            if (owner == null)
                return;
            owner.Refresh();
            UGraphics graphics = new GDIplusGraphics(owner.CreateGraphics());
            DrawMeasure(graphics);
            graphics.Dispose();
        }

        /// <summary>
        /// The lines between the points, as pairs, then the value beside the last point.
        /// </summary>
        public virtual void DrawMeasure(UGraphics graphics)
        {
            using (Pen pen = new Pen(Color.Yellow, 2))
            {
                for (int i = 0; i + 1 < points.Count; i += 2)
                    DrawSegment(graphics, pen, points[i], points[i + 1]);
                DrawExtra(graphics, pen);
            }
            if (points.Count > 0)
                using (SolidBrush brush = new SolidBrush(Color.Yellow))
                    graphics.DrawString(ValueText, font, brush, points[points.Count - 1].X + 6, points[points.Count - 1].Y + 6);
        }

        protected virtual void DrawExtra(UGraphics graphics, Pen pen)
        {
        }

        protected static void DrawSegment(UGraphics graphics, Pen pen, PointF from, PointF to)
        {
            graphics.DrawLine(pen, Point.Round(from), Point.Round(to));
        }

        /// <summary>
        /// Direction of a segment in degrees, counter-clockwise from the right with y pointing up.
        /// </summary>
        protected static double Direction(PointF from, PointF to)
        {
            return Math.Atan2(from.Y - to.Y, to.X - from.X) * 180 / Math.PI;
        }

        /// <summary>
        /// The angle between two directions, from 0 to 180 degrees.
        /// </summary>
        protected static double AngleBetween(double direction1, double direction2)
        {
            double angle = Math.Abs(direction1 - direction2) % 360;
            return angle > 180 ? 360 - angle : angle;
        }

        protected PointF P(int i)
        {
            return points[Math.Min(i, points.Count - 1)];
        }

        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("Measure");
            writer.WriteAttributeString("Type", TypeMeasure);
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Time", XmlConvert.ToString(Time));
            writer.WriteAttributeString("NuVideo", XmlConvert.ToString(NuVideo));
            SaveValues(writer);
            foreach (PointF point in points)
            {
                writer.WriteStartElement("Point");
                writer.WriteAttributeString("X", XmlConvert.ToString(point.X));
                writer.WriteAttributeString("Y", XmlConvert.ToString(point.Y));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        protected virtual void SaveValues(XmlWriter writer)
        {
        }

        protected virtual void LoadValues(XmlReader reader)
        {
        }

        /// <summary>
        /// Reads a measure written by Save; the reader is on its element and ends past it. Null for an unknown kind.
        /// </summary>
        public static StaticMeasure Load(XmlReader reader)
        {
            StaticMeasure measure;
            switch (reader.GetAttribute("Type"))
            {
                case StaticMeasureDistance.Type: measure = new StaticMeasureDistance(null, Size.Empty, Point.Empty); break;
                case StaticMeasureAngle3P.Type: measure = new StaticMeasureAngle3P(null, Size.Empty, Point.Empty); break;
                case StaticMeasureAngle2V.Type: measure = new StaticMeasureAngle2V(null, Size.Empty, Point.Empty); break;
                case StaticMeasureAngleH.Type: measure = new StaticMeasureAngleH(null, Size.Empty, Point.Empty); break;
                case StaticMeasureAngleV.Type: measure = new StaticMeasureAngleV(null, Size.Empty, Point.Empty); break;
                case StaticMeasureVertiRef.Type: measure = new StaticMeasureVertiRef(null, Size.Empty, Point.Empty); break;
                default: reader.Skip(); return null;
            }
            measure.Name = reader.GetAttribute("Name");
            measure.Time = XmlConvert.ToSingle(reader.GetAttribute("Time"));
            measure.NuVideo = XmlConvert.ToInt32(reader.GetAttribute("NuVideo"));
            measure.LoadValues(reader);
            measure.ended = true;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return measure;
            }
            reader.Read();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Point")
                    measure.points.Add(new PointF(XmlConvert.ToSingle(reader.GetAttribute("X")), XmlConvert.ToSingle(reader.GetAttribute("Y"))));
                reader.Skip();
            }
            reader.Read();
            measure.nbPoints = measure.points.Count;
            return measure;
        }
    }
}
