/*
 * Tests camera calibration and test pressure data against a synthetic pinhole camera that projects
 * the corners of a fixed box. The helpers feed these exact pixels in three ways: through the main
 * window's calibration dialog, through the calibrator's correspondence search with targets in
 * scrambled order, and through a save and reload that also covers the older file layout. A
 * separate test writes a binary step file, then checks per-step, per-time and global pressures
 * against values derived by hand. Each test instance works in its own temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NR4B;
using Ralralin;
using Ralralin.Document_Forms.Pressures;
using Ralralin.Document_Forms.ViewForms;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// Camera calibration (DLT) and the pressure data of a test. The points are the corners of a box of
    /// 1000 x 800 x 600 mm seen by a known pinhole camera.
    /// </summary>
    public class CalibrationTests : IDisposable
    {
        /// <summary>
        /// Reference points in mm; an index into box is a point's number in every helper.
        /// </summary>
        private static readonly double[][] box =
        {
            new double[] { 0, 0, 0 }, new double[] { 1000, 0, 0 }, new double[] { 1000, 800, 0 }, new double[] { 0, 800, 0 },
            new double[] { 0, 0, 600 }, new double[] { 1000, 0, 600 }, new double[] { 1000, 800, 600 }, new double[] { 0, 800, 600 }
        };
        private static readonly double[] centre = { 500, -2600, 1400 };
        /// <summary>
        /// A new folder for each test instance, created by the constructor and deleted with all its
        /// files by Dispose.
        /// </summary>
        private string folder = Path.Combine(Path.GetTempPath(), "cmx-calib-" + Guid.NewGuid());

        public CalibrationTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The pixel (y down) where the camera, looking from its centre at (500, 400, 250) with a focal length of
        /// 1.4 image widths, sees a point.
        /// </summary>
        private static PointF Camera(double[] p, Size image)
        {
            // The optical axis runs from the camera centre toward the aim point; x is the
            // horizontal unit vector at right angles to it, and y completes the frame as z cross
            // x.
            double[] z = Unit(500 - centre[0], 400 - centre[1], 250 - centre[2]);
            double[] x = Unit(z[1], -z[0], 0);
            double[] y = { z[1] * x[2] - z[2] * x[1], z[2] * x[0] - z[0] * x[2], z[0] * x[1] - z[1] * x[0] };
            double[] d = { p[0] - centre[0], p[1] - centre[1], p[2] - centre[2] };
            // Dividing the side offsets by depth gives a focal length of 1.4 widths in pixels, 448
            // pixels for a 320-pixel image; a point on the axis lands exactly at the image centre.
            double depth = Dot(d, z) / (1.4 * image.Width);
            return new PointF((float)(image.Width / 2 + Dot(d, x) / depth), (float)(image.Height / 2 + Dot(d, y) / depth));
        }

        private static double[] Unit(double x, double y, double z)
        {
            // A zero vector gives a zero norm and NaN components.
            double norm = Math.Sqrt(x * x + y * y + z * z);
            return new double[] { x / norm, y / norm, z / norm };
        }

        private static double Dot(double[] a, double[] b)
        {
            return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        }

        private static PointD Ref(int i)
        {
            return new PointD(box[i][0], box[i][1], box[i][2]);
        }

        /// <summary>
        /// The calibration window of the main window, its points clicked on the first video, the reference points
        /// typed beside them, then its Calibrate button clicked.
        /// </summary>
        private static ProjectorCalibForm CalibrateInWindow(FormFixture fixture, int points)
        {
            VideoPanel panel = (VideoPanel)fixture.Form.VideoPanels[0];
            Size size = new Size(320, 240);
            // Without a loaded video the points are made for a 320 x 240 image; otherwise the
            // video's native size is used.
            if (panel.VideoPlayer != null)
                size = panel.NativeVideoSize;
            for (int i = 0; i < points; i++)
            {
                PointF pixel = Camera(box[i], size);
                // The window takes whole-pixel points measured from the image centre with y up:
                // pixel (200, 100) in a 320 x 240 image becomes (40, 20).
                panel.CalibImagePoints.Add(new PointD(Math.Round(pixel.X) - size.Width / 2, size.Height / 2 - Math.Round(pixel.Y)));
            }
            ProjectorCalibForm.ShowProjectorCalibForm(fixture.Form, fixture.Form.VideoPanels);
            ProjectorCalibForm window = fixture.Form.ProjectorCalibrationForm;
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            for (int i = 0; i < points; i++)
                for (int c = 0; c < 3; c++)
                    grid.Rows[i].Cells[2 + c].Value = box[i][c];
            // The button is found by its translated text, so changing that resource string breaks
            // this lookup.
            window.Controls.OfType<Button>().First(b => b.Text == Utilities.GetString("ProjectorCalib_Calibrate")).PerformClick();
            return window;
        }

        private static VideoDltCalibator CalibrateBySearch(int[] order)
        {
            VideoDltCalibator calibrator = new VideoDltCalibator(0);
            calibrator.RefPoints = Enumerable.Range(0, box.Length).Select(Ref).ToList();
            // Distance from the box's origin corner to the camera centre, about 2995 mm.
            calibrator.ExpectedDistToCamera = Math.Sqrt(centre.Sum(c => c * c));
            Size size = new Size(1280, 960);
            // Targets are pushed four at a time in the given order, which differs from the
            // reference order: 2, 0, 3, 1, 5, 7, 4, 6 gives the batches {2, 0, 3, 1} and {5, 7, 4,
            // 6}. These targets are rounded pixels with y down, not centred as in the window.
            for (int batch = 0; batch < order.Length; batch += 4)
                calibrator.PushTargets(order.Skip(batch).Take(4).Select(i => Camera(box[i], size))
                    .Select(p => new Target((int)Math.Round(p.X), (int)Math.Round(p.Y), 0, 0)).ToArray());
            calibrator.Calibrate();
            return calibrator;
        }

        [Fact]
        public void PointsOfAKnownCameraCalibrateItsVideo()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                using (CalibrateInWindow(fixture, 8))
                {
                    IVideoProjector projector = fixture.Form.CurrentDocument.FindProjector(0);
                    // The RMS error must be under 1, and each coordinate of the found optical
                    // centre within 30 mm of the true one.
                    Assert.InRange(projector.RmsError, 0, 1);
                    for (int i = 0; i < 3; i++)
                        Assert.InRange(projector.OpticalCenter[i], centre[i] - 30, centre[i] + 30);
                }
            }
        }

        [Fact]
        public void FewerThanSixPointsAreRefused()
        {
            using (FormFixture fixture = new FormFixture())
            using (ProjectorCalibForm window = CalibrateInWindow(fixture, 5))
            {
                // With five points no projector is stored, and the window's last label shows the
                // six-point message.
                Assert.Null(fixture.Form.CurrentDocument.FindProjector(0));
                Assert.Equal(Utilities.GetString("ProjectorCalib_SixPoints"), window.Controls.OfType<Label>().Last().Text);
            }
        }

        [Fact]
        public void CorrespondenceSearchFindsTheOrderOfTheTargets()
        {
            VideoDltCalibator calibrator = CalibrateBySearch(new int[] { 2, 0, 3, 1, 5, 7, 4, 6 });
            Assert.True(calibrator.Succeeded);
            Assert.InRange(calibrator.RmsError, 0, 1);
            for (int i = 0; i < box.Length; i++)
            {
                PointF expected = Camera(box[i], new Size(1280, 960));
                PointF projected = calibrator.Project(Ref(i));
                // Every reference point must reproject within 2 pixels, counting the X and Y
                // differences together.
                Assert.InRange(Math.Abs(projected.X - expected.X) + Math.Abs(projected.Y - expected.Y), 0, 2);
            }
            // Fewer targets than reference points.
            Assert.True(CalibrateBySearch(new int[] { 2, 0, 3, 1, 5, 4, 6 }).Succeeded);
        }

        [Fact]
        public void ProjectorIsSavedWithTheTestAndReadBackAlsoFromOlderFiles()
        {
            VideoDltCalibator calibrator = CalibrateBySearch(new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
            CDocument document = new CDocument();
            document.SetVideoProjector(0, calibrator);
            string fileName = Path.Combine(folder, "calibrated.cmx");
            document.Save(fileName);
            // Rewrites each AINVL or APPL element as an AINVd16 or APPd16 element with semicolons
            // in place of spaces, so older.cmx holds the same values in the other layout, which
            // Load must still read.
            string older = Regex.Replace(File.ReadAllText(fileName), "<(AINV|APP)L>([^<]*)</(AINV|APP)L>",
                m => string.Format("<{0}d16>{1}</{0}d16>", m.Groups[1].Value, m.Groups[2].Value.Replace(' ', ';')));
            File.WriteAllText(Path.Combine(folder, "older.cmx"), older);

            foreach (string file in new string[] { "calibrated.cmx", "older.cmx" })
            {
                IVideoProjector projector = CDocument.Load(Path.Combine(folder, file)).FindProjector(0);
                // Projections must match exactly; the optical centre's Y and the RMS error must
                // match to six decimal places.
                Assert.Equal(calibrator.Project(new float[] { 100, 200, 300 }), projector.Project(new float[] { 100, 200, 300 }));
                Assert.Equal(calibrator.OpticalCenter[1], projector.OpticalCenter[1], 6);
                Assert.Equal(calibrator.RmsError, projector.RmsError, 6);
            }
        }

        /// <summary>
        /// A step of ten frames at 100 frames a second on a plate of 2 x 2 sensors: frame k presses k + 4 in all, its
        /// centre of pressure moving 7 units (a sensor) a frame.
        /// </summary>
        private static FootscanStep Step(bool left, int startFrame, int plateLeft)
        {
            FootscanStep step = new FootscanStep();
            // At 100 frames a second each frame lasts 10 ms; Left and Bottom place the step on the
            // plate.
            step.Descriptor = new StepDescriptor { LeftRight = left, StartFrame = startFrame, frameNo = 10, FrameRate = 100, Left = plateLeft, Bottom = 20, Width = 2, Height = 2 };
            step.pressures = new short[10][,];
            step.maxPressures = new short[10];
            step.CoP = new Point[10];
            for (int k = 0; k < 10; k++)
            {
                step.pressures[k] = new short[,] { { (short)(k + 1), 1 }, { 1, 1 } };
                step.maxPressures[k] = (short)(k + 1);
                step.CoP[k] = new Point(7 * k, 3);
            }
            return step;
        }

        [Fact]
        public void FootscanOfATestAnswersFromItsStepFile()
        {
            string stepFile = Path.Combine(folder, "steps.fsc");
            using (BinaryWriter writer = new BinaryWriter(File.Create(stepFile)))
            {
                // A right step from frame 0 at plate column 10, and a left step from frame 5 at
                // column 30.
                Step(false, 0, 10).PutTo(writer);
                Step(true, 5, 30).PutTo(writer);
            }
            CDocument document = new CDocument();
            document.FootscanFile = stepFile;
            document.Save(Path.Combine(folder, "pressures.cmx"));
            // The document is saved and reloaded, so the step file is reached through the path
            // stored in the saved test.
            Footscan footscan = CDocument.Load(Path.Combine(folder, "pressures.cmx")).footscan;

            Assert.Equal(2, footscan.StepsCount);
            List<PressureVect> first = footscan.GetPressuresForStep(0);
            Assert.Equal(10, first.Count);
            // The expected position equals plate Left and Bottom times 7 plus the CoP: (10 * 7 +
            // 0, 20 * 7 + 3) gives (70, 143). Frame 0 presses 4, and LeftRight false makes this a
            // right step.
            Assert.Equal(new object[] { 4f, new Point(70, 143), StepKind.Right }, new object[] { first[0].Pressure, first[0].Pos, first[0].StepKind });
            // At 70 ms the first step is at its frame 7 and the second one, from 50 ms, at its frame 2.
            List<PressureVect> now = footscan.GetPressuresAt(70);
            Assert.Equal(new float[] { 11, 6 }, now.Select(p => p.Pressure));
            // Frame 7 of the first step gives 70 + 7 * 7 = 119 and a pressure of 7 + 4 = 11; frame
            // 2 of the second gives 30 * 7 + 2 * 7 = 224 and 2 + 4 = 6.
            Assert.Equal(new Point[] { new Point(119, 143), new Point(224, 143) }, now.Select(p => p.Pos));
            PressureVect global = footscan.GetGlobalPressureAt(70);
            // The global position is the pressure-weighted mean in integers: (1309 + 1344) / 17 =
            // 156, with a pressure of 11 + 6 = 17.
            Assert.Equal(new object[] { 17f, new Point((119 * 11 + 224 * 6) / 17, 143) }, new object[] { global.Pressure, global.Pos });
            // The expected 15 matches frames 0 to 9 and 5 to 14 taken together.
            Assert.Equal(15, footscan.GetGlobalPressures().Count);
        }
    }
}
