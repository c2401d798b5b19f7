/*
 * Checks the playback of recorded tests. The test's duration and the slider's limits are derived
 * from the AVI frame counts, and the frame the form shows at a time is compared with one read by a
 * separate VideoPlayer. Each mixing mode is mapped to its mixer modes and video count. Flip and
 * single-view double-clicks are checked on the mixer's layout. The slider's time-to-sample
 * rounding is checked, and timed sequences are played with skip and pause while the current time
 * is logged until the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BioDSLib;
using Ralralin;
using SAGAControlsLib1;
using Xunit;

namespace CameraMix.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// The frame count of an AVI file, read from its main header (dwTotalFrames at byte 48).
        /// </summary>
        private static int FrameCount(string aviFile)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(aviFile)))
            {
                // In the usual AVI layout, the RIFF header and the hdrl LIST header take 12 bytes
                // each and the avih chunk header 8 more, so the main header starts at 32. Its
                // fifth field, dwTotalFrames, lies 16 bytes further on, at 48.
                reader.BaseStream.Position = 48;
                return reader.ReadInt32();
            }
        }

        /// <summary>
        /// The frame of a video at that time, as a player of its own shows it.
        /// </summary>
        private static Bitmap FrameAt(string aviFile, double time)
        {
            using (Control container = new Control())
            {
                // A player of its own, in its own container, reads the file, so what it shows does
                // not depend on the form's players.
                VideoPlayer player = new VideoPlayer(container, IntPtr.Zero, RendererTypes.VMR9, 1, 0);
                int deinterlaceMode = 0;
                player.AddSrcFileName2(aviFile, ref deinterlaceMode, true);
                player.SetPosition(time);
                Bitmap frame = player.GetCurrentImage();
                player.Dispose();
                return frame;
            }
        }

        private static bool SameImage(Bitmap expected, Image actual)
        {
            Bitmap bitmap = new Bitmap(actual);
            // Every seventh pixel in each direction is compared, and the sizes are compared last.
            for (int y = 0; y < expected.Height; y += 7)
                for (int x = 0; x < expected.Width; x += 7)
                    if (expected.GetPixel(x, y) != bitmap.GetPixel(x, y))
                        return false;
            return expected.Size == bitmap.Size;
        }

        [Fact]
        public void OpenedTestSpansItsVideosAndShowsTheFrameOfTheTime()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                string fileName = Path.Combine(fixture.Folder, "walk.cmx");
                Assert.True(fixture.Form.DoSaveAs(fileName));
                Assert.True(fixture.Form.DoOpenDocument(fileName, true));
                string[] videos = { Path.Combine(fixture.Folder, "walk_1.avi"), Path.Combine(fixture.Folder, "walk_2.avi") };
                // The duration follows the longer video, longest frames times the frame period.
                // The slider's right limit is the last frame index both videos have, shortest - 1.
                int longest = Math.Max(FrameCount(videos[0]), FrameCount(videos[1]));
                int shortest = Math.Min(FrameCount(videos[0]), FrameCount(videos[1]));
                double period = fixture.Form.CurrentDocument.FramePeriod;
                Assert.Equal(longest * period, fixture.Form.CurrentDocument.Duration, 3);
                TimeTrackBar slider = (TimeTrackBar)FormFixture.Field<object>(fixture.Form, "videoTrackBar");
                Assert.Equal(0, slider.LeftLimitValue);
                Assert.Equal(shortest - 1, slider.RightLimitValue);

                // Three frame periods put the cursor on sample 3. Each video must show its own
                // frame 3 there, and that frame must differ from frame 0.
                fixture.Form.SetCurrentTime(3 * period);
                Assert.Equal(3, slider.CursorValue);
                for (int nuVideo = 0; nuVideo < 2; nuVideo++)
                {
                    Assert.True(SameImage(FrameAt(videos[nuVideo], 3 * period), fixture.Form.GetCurrentImage(nuVideo)));
                    Assert.False(SameImage(FrameAt(videos[nuVideo], 0), fixture.Form.GetCurrentImage(nuVideo)));
                }
                // An oversized cursor value is clamped to the longest frame count, not to the
                // right limit.
                slider.CursorValue = long.MaxValue;
                Assert.Equal(longest, slider.CursorValue);
            }
        }

        [Fact]
        public void MixingModesTakeTheirMixerModeAndAsManyVideosAsThereAre()
        {
            using (FormFixture fixture = new FormFixture())
            {
                // Two file names give the document two videos; the expected video count of every
                // mode follows that number.
                fixture.Form.CurrentDocument.SetVideoCaptureFileNames(new StringCollection { "a.avi", "b.avi" });
                // The columns are: the mixing mode, the main mixer mode, the sub mode and the
                // number of mosaic videos.
                object[,] expected =
                {
                    { MixingModes.None, 0u, 0u, 2 },
                    { MixingModes.Verti1, MIXER_MODE.Divide, MIXER_MODE.Vertical, 2 },
                    { MixingModes.Horiz1, MIXER_MODE.Divide, MIXER_MODE.Horizontal, 2 },
                    { MixingModes.Verti2, MIXER_MODE.Divide, MIXER_MODE.Vertical, 2 },
                    { MixingModes.Horiz2, MIXER_MODE.Divide, MIXER_MODE.Horizontal, 2 },
                    { MixingModes.PIP, MIXER_MODE.PIP, 0u, 2 },
                    { MixingModes.Blend, MIXER_MODE.Mix, 0u, 2 },
                };
                for (int i = 0; i < expected.GetLength(0); i++)
                {
                    // The mode is written straight into the private field, and GetMixingSubMode
                    // then derives the other three values from it.
                    typeof(CameraMixForm).GetField("mCurMixingMode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(fixture.Form, expected[i, 0]);
                    fixture.Form.GetMixingSubMode();
                    Assert.Equal(expected[i, 1], fixture.Form.CurrMainMode);
                    Assert.Equal(expected[i, 2], FormFixture.Field<object>(fixture.Form, "subMode"));
                    Assert.Equal(expected[i, 3], FormFixture.Field<object>(fixture.Form, "mNuMosaicVideo"));
                }
            }
        }

        [Fact]
        public void AfterAMixingModeFlipsActOnTheVideoAndTheSingleViewGivesAllVideosBack()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                CameraMixForm form = fixture.Form;
                VideoPanel panel = (VideoPanel)form.VideoPanels[0];
                panel.ContextMenuStrip.Show(Point.Empty);
                panel.ContextMenuStrip.Close();
                // Mode index 1 rebuilds the panels, so the first panel is read again afterwards.
                FormFixture.Call(form, "OnMixingModeSelected", null, new ImageListPopupEventArgs(1));
                panel = (VideoPanel)form.VideoPanels[0];
                // The mouse over the mixer's second video.
                Assert.Equal(1, FormFixture.Call(panel, "GetPointedStream", new Point(panel.Width * 3 / 4, panel.Height * 3 / 4)));
                FormFixture.Call(form, "OnMixingModeSelected", null, new ImageListPopupEventArgs(0));
                // A mode change starts the videos.
                form.PauseVideo();
                panel = (VideoPanel)form.VideoPanels[0];
                // The flip item, shown once in the dropped menu, is drawn in the new one.
                panel.ContextMenuStrip.Show(Point.Empty);
                Assert.True(FormFixture.Field<ToolStripMenuItem>(panel, "playerFlipHorizMenuItem").Visible);
                panel.ContextMenuStrip.Close();
                FormFixture.Call(panel, "OnPlayerFlipHorizontalClick", null, EventArgs.Empty);
                Assert.True(panel.VideoPlayer.IsFlipHorizontally(0));
                // Two double-clicks on video 1 enter the single view and leave it. The two rounds
                // check that the panels come back side by side inside their parent each time.
                for (int round = 0; round < 2; round++)
                {
                    form.OnVideoPlayerDoubleClic(1);
                    form.OnVideoPlayerDoubleClic(1);
                    Control first = (Control)form.VideoPanels[0], second = (Control)form.VideoPanels[1];
                    Assert.False(first.Bounds.IntersectsWith(second.Bounds));
                    Assert.True(first.Parent.ClientRectangle.Contains(Rectangle.Union(first.Bounds, second.Bounds)));
                }
            }
        }

        [Fact]
        public void SliderSamplesAreFramePeriods()
        {
            // Period is static, so it is restored in finally.
            double period = VidSliderValue.Period;
            try
            {
                VidSliderValue.Period = 40;
                // At 40 ms per frame, 1000 ms is 25 samples. 59 ms is 1.475 periods and rounds to
                // 1, while 61 ms is 1.525 and rounds to 2.
                Assert.Equal(25, VidSliderValue.TimeInMillisecToSample(1000));
                Assert.Equal(1, VidSliderValue.TimeInMillisecToSample(59));
                Assert.Equal(2, VidSliderValue.TimeInMillisecToSample(61));
                Assert.Equal(1000, VidSliderValue.SampleToTimeInMillisec(25));
                // At 30 frames a second the period is 33.33 ms, and 1000 ms is 30 samples.
                VidSliderValue.Period = 1000 / 30.0;
                Assert.Equal(30, VidSliderValue.TimeInMillisecToSample(1000));
            }
            finally
            {
                VidSliderValue.Period = period;
            }
        }

        [Fact]
        public void SequencesPlayInTurnSkipAndPause()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                CameraMixForm form = fixture.Form;
                object allPlayed = null;
                // Two ranges are played, 0 to 120 and 200 to 320. The callback's
                // AsyncResult.Result becomes true once every range has played.
                form.BeginPlaySequences(new double[] { 0, 200 }, new double[] { 120, 320 }, 100, result => allPlayed = ((AsyncResult)result).Result);
                Assert.Equal(0, form.GetCurrentTime());
                Assert.True(form.Playing);
                // Skipping by 1 jumps to the start of the next range, and -1 goes back to the
                // first.
                form.SkipSequence(1);
                Assert.Equal(200, form.GetCurrentTime());
                // PausePlaySequences toggles: true when it pauses, false when it resumes. While
                // paused, 200 ms of pumping leaves the time at 200.
                Assert.True(form.PausePlaySequences());
                Assert.False(form.Playing);
                FormFixture.Pump(200);
                Assert.Equal(200, form.GetCurrentTime());
                Assert.False(form.PausePlaySequences());
                Assert.True(form.Playing);
                form.SkipSequence(-1);
                Assert.Equal(0, form.GetCurrentTime());
                List<double> times = new List<double>();
                // The time is logged at each pump until the completion callback has run.
                Assert.True(FormFixture.PumpUntil(delegate
                {
                    times.Add(form.GetCurrentTime());
                    return allPlayed != null;
                }));
                Assert.Equal(true, allPlayed);
                Assert.False(form.Playing);
                // The first range, the pause between, then the second range, the time never going back.
                for (int i = 1; i < times.Count; i++)
                    Assert.True(times[i] >= times[i - 1] && (times[i] <= 120 || times[i] >= 200));
                // The first range plays up to its end, 120, and the last time seen is the second
                // range's end, 320.
                Assert.Contains(120.0, times);
                Assert.Equal(320, times[times.Count - 1]);
            }
        }
    }
}
