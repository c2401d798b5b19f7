using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Ralralin.Document_Forms.Pressures
{
    /// <summary>
    /// The pressure data of a test: the steps of a step file, one after the other in the format of FootscanStep.PutTo.
    /// Positions are plate units, 7 to a sensor (the unit of the centres of pressure), from the plate's corner; a
    /// frame's pressure is the sum of its sensors; times are milliseconds.
    /// </summary>
    public class Footscan
    {
        private List<FootscanStep> steps = new List<FootscanStep>();

        public List<FootscanStep> Steps
        {
            get { return steps; }
        }

        public int StepsCount
        {
            get { return steps.Count; }
        }

        public static Footscan Load(string fileName)
        {
            Footscan footscan = new Footscan();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                FootscanStep step;
                while (reader.BaseStream.Position < reader.BaseStream.Length && (step = FootscanStep.CreateFrom(reader)) != null)
                    footscan.steps.Add(step);
            }
            return footscan;
        }

        public void Save(string fileName)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
                foreach (FootscanStep step in steps)
                    step.PutTo(writer);
        }

        public static StepKind KindOf(FootscanStep step)
        {
            return step.Descriptor.LeftRight ? StepKind.Left : StepKind.Right;
        }

        /// <summary>
        /// The pressure of a frame at its centre of pressure, or null for a frame without one.
        /// </summary>
        private static PressureVect FramePressure(FootscanStep step, int frame)
        {
            Point cop = step.CoP[frame];
            if (cop.X < 0)
                return null;
            Point position = new Point(step.Descriptor.Left * 7 + cop.X, step.Descriptor.Bottom * 7 + cop.Y);
            return new PressureVect(step.pressuresSum[frame], position, KindOf(step));
        }

        public List<PressureVect> GetPressuresForStep(int nuStep)
        {
            List<PressureVect> pressures = new List<PressureVect>();
            FootscanStep step = steps[nuStep];
            for (int frame = 0; frame < step.Descriptor.frameNo; frame++)
            {
                PressureVect pressure = FramePressure(step, frame);
                if (pressure != null)
                    pressures.Add(pressure);
            }
            return pressures;
        }

        /// <summary>
        /// The pressure of each step on the plate at that time.
        /// </summary>
        public List<PressureVect> GetPressuresAt(double time)
        {
            List<PressureVect> pressures = new List<PressureVect>();
            foreach (FootscanStep step in steps)
            {
                if (time < step.StartTime || time >= step.EndTime)
                    continue;
                PressureVect pressure = FramePressure(step, (int)((time - step.StartTime) * step.Descriptor.FrameRate / 1000));
                if (pressure != null)
                    pressures.Add(pressure);
            }
            return pressures;
        }

        /// <summary>
        /// All the pressure at that time at the centre of the steps' pressures, or null when no step is on the plate.
        /// </summary>
        public PressureVect GetGlobalPressureAt(double time)
        {
            float total = 0;
            double x = 0, y = 0;
            foreach (PressureVect pressure in GetPressuresAt(time))
            {
                total += pressure.Pressure;
                x += pressure.Pos.X * pressure.Pressure;
                y += pressure.Pos.Y * pressure.Pressure;
            }
            if (total <= 0)
                return null;
            return new PressureVect(total, new Point((int)(x / total), (int)(y / total)), StepKind.Global);
        }

        /// <summary>
        /// The global pressure at each frame of the plate, from the first step's start to the last step's end.
        /// </summary>
        public List<PressureVect> GetGlobalPressures()
        {
            List<PressureVect> pressures = new List<PressureVect>();
            if (steps.Count == 0)
                return pressures;
            double start = double.MaxValue, end = 0;
            foreach (FootscanStep step in steps)
            {
                start = System.Math.Min(start, step.StartTime);
                end = System.Math.Max(end, step.EndTime);
            }
            double period = 1000.0 / steps[0].Descriptor.FrameRate;
            for (double time = start; time < end; time += period)
            {
                PressureVect pressure = GetGlobalPressureAt(time);
                if (pressure != null)
                    pressures.Add(pressure);
            }
            return pressures;
        }
    }
}
