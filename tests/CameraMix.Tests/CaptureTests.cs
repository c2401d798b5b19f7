/*
 * Checks recording through the main window and through CaptureMonitor alone. A recording must
 * write one RIFF file per camera and hand its length to the caller's callback before the form
 * switches to playing mode. A stop raised during the start delay must end the monitor without
 * starting. The camera count is capped by the devices, and each camera takes a device no other
 * camera uses. With audio on, sound goes only into the first camera's file, and the recording
 * lands in the temporary file set the form is not naming.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Ralralin;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// The capture mode: recording with the stand-in cameras, the capture monitor, the devices each camera takes and
    /// the file sets of the temporary videos.
    /// </summary>
    public class CaptureTests
    {
        /// <summary>
        /// Reads the whole file as ASCII and looks for "auds", the stream type of an AVI audio
        /// stream header. A match anywhere in the bytes counts.
        /// </summary>
        private static bool HasAudio(string aviFile)
        {
            return Encoding.ASCII.GetString(File.ReadAllBytes(aviFile)).Contains("auds");
        }

        [Fact]
        public void RecordingWritesAFilePerCameraAndGivesTheCallerItsDuration()
        {
            using (FormFixture fixture = new FormFixture())
            {
                // Starts at -1 so that a callback delivering 0 is still seen as having run.
                long duration = -1;
                fixture.Form.StartRecording(d => duration = d);
                Assert.True(fixture.Form.RecordingInProgress);
                // The recording ends on its own. The loop pumps messages until the callback has
                // given a duration and the form is in playing mode, and the test fails if
                // PumpUntil answers false.
                Assert.True(FormFixture.PumpUntil(() => duration >= 0 && fixture.Form.PlayingMode));

                // Unregistered, the monitor stops the recording after 500 ms.
                Assert.InRange(duration, 450, 3000);
                Assert.False(fixture.Form.RecordingInProgress);
                CDocument document = fixture.Form.CurrentDocument;
                Assert.True(document.VideoFilesPresent && document.NewDocRecorded);
                Assert.Equal(2, document.NbVideo);
                foreach (string file in new[] { document.GetVideoFileName(1), document.GetVideoFileName(2) })
                    Assert.Equal("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
                Assert.InRange(document.Duration, 1, 3000);
            }
        }

        [Fact]
        public void StopDuringTheStartDelayRecordsNothing()
        {
            // SoundOn is a static flag and stays off after this test.
            Utilities.SoundOn = false;
            using (Form caller = new Form())
            {
                bool started = false;
                long duration = -1;
                // The monitor runs on its own thread. The first callback records that the
                // recording started, and the second receives the recorded duration.
                CaptureMonitor monitor = new CaptureMonitor(caller, () => started = true, d => duration = d, 500, true, 5);
                Thread thread = new Thread(monitor.Monitor);
                thread.Start();
                // 300 ms is inside the start delay, so the stop is raised before anything has
                // started. Join must then see the thread end within 2 s, with no start and a
                // duration of 0.
                Thread.Sleep(300);
                monitor.ForceToStop = true;
                Assert.True(thread.Join(2000));
                Assert.False(started);
                Assert.Equal(0, duration);
            }
        }

        [Fact]
        public void CameraCountStaysWithinTheDevicesAndEachCameraTakesAFreeOne()
        {
            using (FormFixture fixture = new FormFixture())
            {
                // Four cameras in the preferences, two stand-in devices.
                NumericUpDown count = FormFixture.Field<NumericUpDown>(fixture.Form, "cameraCountUpDown");
                Assert.Equal(2, count.Maximum);
                Assert.Equal(2, fixture.Form.VideoPanelsCount);

                // Changing the up-down value rebuilds the panels at once, from 2 to 1 and back to
                // 2.
                count.Value = 1;
                Assert.Equal(1, fixture.Form.VideoPanelsCount);
                count.Value = 2;
                Assert.Equal(new[] { "Stand-in camera 1", "Stand-in camera 2" },
                    fixture.Form.VideoPanels.Select(panel => panel.VideoCaptureGraph.DeviceName));
                // Recording after the count change checks that the document gets one file per
                // panel.
                fixture.Record();
                Assert.Equal(2, fixture.Form.CurrentDocument.NbVideo);

                // Without settings kept for it, a camera takes a device the others do not use, or none is left.
                FormFixture.Field<System.Collections.IList>(fixture.Form, "cameraSettingsList").Clear();
                StringCollection used = FormFixture.Field<StringCollection>(fixture.Form, "excludeDuplicatedDevices");
                used.Clear();
                used.AddRange(new[] { "Stand-in camera 1", "Stand-in camera 2" });
                // The same array is passed to both calls, asking for camera index 0 with a null
                // second argument. With both device names marked as used the answer is null; once
                // the second is freed it is returned.
                object[] args = { 0, null };
                Assert.Null(FormFixture.Call(fixture.Form, "ResolveDeviceName", args));
                used.Remove("Stand-in camera 2");
                Assert.Equal("Stand-in camera 2", FormFixture.Call(fixture.Form, "ResolveDeviceName", args));
            }
        }

        [Fact]
        public void TheOnlyMicrophoneGoesToTheFirstCameraAndEachRebuildTakesTheOtherFileSet()
        {
            using (FormFixture fixture = new FormFixture())
            {
                // Before any recording, camera 0's temporary file is in the "a" set.
                Assert.EndsWith("MC_PRO_a0.avi", fixture.Form.GetTemporaryAviFileName(0));
                // Audio is switched on through its click handler, which FormFixture.Call reaches
                // by reflection.
                FormFixture.Call(fixture.Form, "OnAudioToggleClicked", fixture.Form, EventArgs.Empty);
                fixture.Record();

                CDocument document = fixture.Form.CurrentDocument;
                // The recorded files are in the "b" set, numbered from 0, while GetVideoFileName
                // counts videos from 1.
                Assert.EndsWith("MC_PRO_b0.avi", document.GetVideoFileName(1));
                Assert.EndsWith("MC_PRO_b1.avi", document.GetVideoFileName(2));
                Assert.True(HasAudio(document.GetVideoFileName(1)));
                Assert.False(HasAudio(document.GetVideoFileName(2)));
                // The form names the "a" set again while the document holds the "b" files, so the
                // two sets alternate from one rebuild to the next.
                Assert.EndsWith("MC_PRO_a0.avi", fixture.Form.GetTemporaryAviFileName(0));
            }
        }
    }
}
