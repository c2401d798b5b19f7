/*
 * Checks measures drawn on a recorded test. Mouse and key events are sent straight to a
 * VideoPanel's protected handlers by reflection. Modal dialogs the form opens are answered from a
 * timer on the UI thread. Measure classes are also fed points directly to check their values. The
 * tests cover a distance kept with its time and video across save and open, the value of each
 * angle kind, the scale set by a horizontal reference, the unregistered limit of three measures,
 * and Escape during a drag.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ralralin;
using Ralralin.Measure;
using Ralralin.Pref;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// Measures drawn with the mouse on the videos of a recorded test.
    /// </summary>
    public class MeasureTests
    {
        /// <summary>
        /// Hands the panel a mouse or key event as Windows Forms does (its handlers are protected).
        /// </summary>
        private static void Send(Control panel, string handler, EventArgs e)
        {
            // The handler is looked up on Control, but Invoke dispatches virtually, so
            // VideoPanel's override is the one that runs.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { e });
        }

        private static MouseEventArgs At(int x, int y)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
        }

        private static void Drag(Control panel, int x1, int y1, int x2, int y2)
        {
            // One press, a single move and a release at the same end point make a complete drag.
            Send(panel, "OnMouseDown", At(x1, y1));
            Send(panel, "OnMouseMove", At(x2, y2));
            Send(panel, "OnMouseUp", At(x2, y2));
        }

        /// <summary>
        /// Answers the next modal window that opens over the main one.
        /// </summary>
        private static void Answer(Form main, Action<Form> answer)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires while the modal
            // dialog's message loop runs. It polls every 50 ms and disposes itself on the first
            // dialog found, so the answer is given only once.
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != main && f.Modal);
                if (dialog != null)
                {
                    timer.Dispose();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Makes a measure without a panel: each four numbers are a press, a move and a release.
        /// </summary>
        private static StaticMeasure Make(StaticMeasure measure, params int[] drags)
        {
            // The numbers are taken four at a time, so their count must be a multiple of four or
            // the indexing goes out of range.
            for (int i = 0; i < drags.Length; i += 4)
            {
                measure.OnMouseDown(new Point(drags[i], drags[i + 1]));
                measure.OnMouseMove(new Point(drags[i + 2], drags[i + 3]));
                measure.OnMouseUp(new Point(drags[i + 2], drags[i + 3]));
            }
            return measure;
        }

        [Fact]
        public void DistanceDrawnOnAVideoIsStoredWithItsTimeAndVideoAndComesBackWithTheTest()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                fixture.Form.SetCurrentTime(160);
                fixture.Form.MeasureMode = StaticMeasure.MeasureModes.Distance;
                VideoPanel panel = (VideoPanel)fixture.Form.VideoPanels[1];
                // The drag from (10,20) to (40,60) moves 30 across and 40 down, a distance of 50
                // pixels. The measure takes the current time, 160, and the index of the panel it
                // was drawn on.
                Drag(panel, 10, 20, 40, 60);

                StaticMeasure measure = fixture.Form.Measures.Single();
                Assert.Equal("Distance0", measure.Name);
                Assert.Equal(160, measure.Time);
                Assert.Equal(1, measure.NuVideo);
                Assert.Equal(50, measure.Value, 6);

                string fileName = Path.Combine(fixture.Folder, "measured.cmx");
                Assert.True(fixture.Form.DoSaveAs(fileName));
                Assert.True(fixture.Form.DoOpenDocument(fileName, true));
                measure = fixture.Form.Measures.Single();
                // With no reference set, the value reads back in pixels with one decimal.
                Assert.Equal(new object[] { "Distance0", 160f, 1, "50.0 px" }, new object[] { measure.Name, measure.Time, measure.NuVideo, measure.ValueText });
            }
        }

        [Fact]
        public void EachAngleKindMeasuresKnownPoints()
        {
            // Two drags give the points (0,0), (10,0) and (10,10); the second drag does not move.
            // The right angle of that triangle, at (10,0), gives 90.
            Assert.Equal(90, Make(new StaticMeasureAngle3P(null, Size.Empty, Point.Empty), 0, 0, 10, 0, 10, 10, 10, 10).Value, 6);
            // The vectors (0,0)-(10,0) and (0,0)-(10,10) are 45 degrees apart.
            Assert.Equal(45, Make(new StaticMeasureAngle2V(null, Size.Empty, Point.Empty), 0, 0, 10, 0, 0, 0, 10, 10).Value, 6);
            // From (0,0) to (30,40), atan2(40,30) is 53.130102 degrees from the horizontal. The
            // vertical angle is what remains of 90, 36.869898.
            Assert.Equal(53.130102, Make(new StaticMeasureAngleH(null, Size.Empty, Point.Empty), 0, 0, 30, 40).Value, 6);
            Assert.Equal(36.869898, Make(new StaticMeasureAngleV(null, Size.Empty, Point.Empty), 0, 0, 30, 40).Value, 6);
            // The vertical reference ends after one drag, stays permanent and carries the same
            // 36.869898 degrees.
            StaticMeasure reference = Make(new StaticMeasureVertiRef(null, Size.Empty, Point.Empty), 0, 0, 30, 40);
            Assert.True(reference.MeasureEnded && reference.Permanent);
            Assert.Equal(36.869898, reference.Value, 6);
        }

        [Fact]
        public void HorizontalReferenceSetsTheScaleAndUnitOfTheDistances()
        {
            // Distance_DefUnit is a static preference, so it is put back in finally and the unit
            // chosen here does not carry over to other tests.
            string unit = Preferences.Measures.Distance_DefUnit;
            try
            {
                using (FormFixture fixture = new FormFixture())
                {
                    fixture.Record();
                    VideoPanel panel = (VideoPanel)fixture.Form.VideoPanels[0];
                    fixture.Form.MeasureMode = StaticMeasure.MeasureModes.HorizRef;
                    // The answer is armed before the drag because the dialog opens modally during
                    // it, and Drag would not return until the dialog closes.
                    Answer(fixture.Form, delegate (Form dialog)
                    {
                        dialog.Controls.OfType<NumericUpDown>().Single().Value = 25;
                        dialog.Controls.OfType<ComboBox>().Single().Text = "cm";
                        dialog.DialogResult = DialogResult.OK;
                    });
                    // A 100-pixel horizontal reference given as 25 cm sets 4 pixels per cm. The
                    // reference itself is not added to the measures.
                    Drag(panel, 10, 10, 110, 10);
                    Assert.Equal(0, fixture.Form.Measures.Count);

                    fixture.Form.MeasureMode = StaticMeasure.MeasureModes.Distance;
                    // The drag from (10,30) to (50,60) is 50 pixels, which at 4 pixels per cm is
                    // 12.5 cm.
                    Drag(panel, 10, 30, 50, 60);
                    Assert.Equal("12.5 cm", fixture.Form.Measures.Single().ValueText);
                }
            }
            finally
            {
                Preferences.Measures.Distance_DefUnit = unit;
            }
        }

        [Fact]
        public void UnregisteredAFourthMeasureIsRefusedWithAMessage()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                VideoPanel panel = (VideoPanel)fixture.Form.VideoPanels[0];
                fixture.Form.MeasureMode = StaticMeasure.MeasureModes.AngleH;
                // Three horizontal-angle drags at different heights fill the unregistered
                // allowance.
                for (int i = 0; i < 3; i++)
                    Drag(panel, 10, 10 + 10 * i, 60, 20 + 10 * i);
                bool told = false;
                Answer(fixture.Form, delegate (Form dialog)
                {
                    told = true;
                    dialog.DialogResult = DialogResult.OK;
                });
                Drag(panel, 10, 50, 60, 60);
                Assert.True(told);
                Assert.Equal(3, fixture.Form.Measures.Count);
            }
        }

        [Fact]
        public void EscapeCancelsTheMeasureInProgress()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                VideoPanel panel = (VideoPanel)fixture.Form.VideoPanels[0];
                fixture.Form.MeasureMode = StaticMeasure.MeasureModes.Distance;
                // Escape is sent between the move and the release. The panel marks the key
                // handled, and the release afterwards adds no measure.
                Send(panel, "OnMouseDown", At(10, 10));
                Send(panel, "OnMouseMove", At(60, 10));
                KeyEventArgs escape = new KeyEventArgs(Keys.Escape);
                Send(panel, "OnKeyDown", escape);
                Send(panel, "OnMouseUp", At(60, 10));
                Assert.True(escape.Handled);
                Assert.Equal(0, fixture.Form.Measures.Count);
            }
        }
    }
}
