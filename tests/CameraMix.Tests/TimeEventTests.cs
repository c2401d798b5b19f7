/*
 * Exercises time events on a recorded document: their ordering and image slots, the filling of
 * missing images, and the import of start and end events from a step file. WriteSteps serializes
 * steps through FootscanStep.PutTo so that ImportTEForm.ReadSteps can read them back.
 * ImportTimeEvents does not return until its modal dialog closes, so the import test answers that
 * dialog from a timer. At 100 frames a second, the expected times are ten per frame.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ralralin;
using Ralralin.Document_Forms.Pressures;
using Ralralin.Time_Events;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// Time events: adding them, taking their images, importing them from a pressure step file.
    /// </summary>
    public class TimeEventTests
    {
        /// <summary>
        /// Writes a step file with FootscanStep.PutTo, at 100 frames a second: each three numbers are the side (1 for
        /// left), the first frame and the frame count of a step.
        /// </summary>
        private static string WriteSteps(string folder, params int[] steps)
        {
            string fileName = Path.Combine(folder, "steps.stp");
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                for (int i = 0; i < steps.Length; i += 3)
                {
                    int frames = steps[i + 2];
                    FootscanStep step = new FootscanStep();
                    step.Descriptor = new StepDescriptor { LeftRight = steps[i] == 1, StartFrame = steps[i + 1], frameNo = frames, FrameRate = 100, Width = 2, Height = 1 };
                    // Each step's arrays have one entry per frame, and each pressure frame is 1 x
                    // 2 to match Height 1 and Width 2.
                    step.pressures = Enumerable.Range(0, frames).Select(k => new short[1, 2]).ToArray();
                    step.maxPressures = new short[frames];
                    step.CoP = new Point[frames];
                    step.PutTo(writer);
                }
            }
            return fileName;
        }

        private static string[] NamesAndTimes(TimeEventArray timeEvents)
        {
            // Joining the short name and the time gives strings that check order, naming and times
            // in one comparison.
            return timeEvents.Select(te => te.ShortName + " " + te.Time).ToArray();
        }

        [Fact]
        public void EventsAddedOutOfOrderComeBackInTimeOrderWithAnImageSlotAVideo()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                fixture.Form.SetCurrentTime(320);
                fixture.Form.AddTimeEvent();
                fixture.Form.SetCurrentTime(80);
                fixture.Form.AddTimeEvent();
                TimeEventArray timeEvents = fixture.Form.CurrentDocument.itsTimeEventArray;
                // Short names follow the order of adding (TE1 at 320, then TE2 at 80), while the
                // array is kept in time order.
                Assert.Equal(new[] { "TE2 80", "TE1 320" }, NamesAndTimes(timeEvents));
                // Each event has one image slot for each of the two recorded videos.
                Assert.All(timeEvents, te => Assert.Equal(2, te.ImagesCount));
            }
        }

        [Fact]
        public void ImagesUpdateVisitsEachEventMissingAnImageAndKeepsTheOthers()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                fixture.Form.SetCurrentTime(80);
                TimeEvent first = fixture.Form.AddTimeEvent();
                fixture.Form.SetCurrentTime(320);
                TimeEvent second = fixture.Form.AddTimeEvent();
                Bitmap kept = new Bitmap(4, 3);
                first.SetImage(0, kept);
                fixture.Form.SetCurrentTime(200);
                TimeEventArray timeEvents = fixture.Form.CurrentDocument.itsTimeEventArray;
                // Both events count: the first has its first image set but still lacks its second.
                Assert.Equal(2, timeEvents.CountTEWithImagesToUpdate());
                // The argument is the index to search after, with -1 meaning start from the
                // beginning, and -1 comes back when no event is left.
                Assert.Equal(new[] { 0, 1, -1 }, new[] { timeEvents.NextTEWithImagesToUpdate(-1), timeEvents.NextTEWithImagesToUpdate(0), timeEvents.NextTEWithImagesToUpdate(1) });

                fixture.Form.UpdateTEsImages();
                Assert.Equal(0, timeEvents.CountTEWithImagesToUpdate());
                Assert.Same(kept, first.GetImage(0));
                Assert.NotNull(first.GetImage(1));
                Assert.NotNull(second.GetImage(0));
                // UpdateTEsImages leaves the current time where it was set before the call.
                Assert.Equal(200, fixture.Form.CurrentTime);
            }
        }

        [Fact]
        public void ImportReplacesTheEventWithTheSameShortName()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                TimeEvent old = fixture.Form.AddTimeEvent();
                old.ShortName = "rightStart1";
                old.Name = "old";
                old.SetImage(0, new Bitmap(4, 3));
                old.SetImage(1, new Bitmap(4, 3));
                // One right step starts at frame 5 and lasts 10 frames, so it is expected as
                // rightStart1 at 50 and rightEnd1 at 150.
                string steps = WriteSteps(fixture.Folder, 0, 5, 10);
                Timer timer = new Timer();
                timer.Interval = 50;
                // ImportTimeEvents shows the dialog modally and returns only once it closes. This
                // UI-thread timer runs inside that modal loop, fills the dialog from the step file
                // and sets DialogResult to OK to close it. Disposing the timer first keeps it from
                // firing again.
                timer.Tick += delegate
                {
                    ImportTEForm form = Application.OpenForms.OfType<ImportTEForm>().FirstOrDefault(f => f.Modal);
                    if (form != null)
                    {
                        timer.Dispose();
                        form.ReadSteps(steps);
                        form.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();
                FormFixture.Call(fixture.Form, "ImportTimeEvents");

                TimeEventArray timeEvents = fixture.Form.CurrentDocument.itsTimeEventArray;
                Assert.Equal(new[] { "rightStart1 50", "rightEnd1 150" }, NamesAndTimes(timeEvents));
                // The name "old" is gone: the imported event with the same short name replaced the
                // old one.
                Assert.Equal("rightStart1", timeEvents[0].Name);
                Assert.Equal(0, timeEvents.CountTEWithImagesToUpdate());
                fixture.Form.GetTimeEventsWindow().Close();
            }
        }

        [Fact]
        public void StepFileGivesEachStepsStartAndEndNumberedBySide()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cmx-steps-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                using (ImportTEForm form = new ImportTEForm(520, 40, 0, 2))
                {
                    form.ReadSteps(WriteSteps(folder, 1, 5, 5, 0, 20, 10, 1, 35, 8));
                    // Sides are numbered separately, so the second left step is leftStart2 even
                    // though rightStart1 comes before it. Each end is (first frame + frame count)
                    // x 10; for example, 35 and 8 give 430.
                    Assert.Equal(new[] { "leftStart1 50", "leftEnd1 100", "rightStart1 200", "rightEnd1 300", "leftStart2 350", "leftEnd2 430" },
                        form.ImportedTimeEvents.Select(te => te.ShortName + " " + te.Time));
                }
            }
            finally
            {
                // Deleting recursively removes the step file along with the folder, whether or not
                // the asserts pass.
                Directory.Delete(folder, true);
            }
        }
    }
}
