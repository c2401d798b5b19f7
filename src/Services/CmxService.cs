/*
 * Exposes the main window to remote clients, with every operation going through Call. Call first
 * reports the operation to the OnCmxServiceEvent listeners, then runs the work through
 * Control.Invoke when the caller is off the UI thread. Times cross the interface in seconds and
 * are converted to and from the window's milliseconds on each call. The recording and
 * sequence-playing operations return an AsyncResult that a window callback completes later, and
 * EndRecord and EndPlaySequences block until that happens. Lookups by name use FindByName and
 * return false, -1 or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Ralralin.Measure;
using Ralralin.Pref;
using Ralralin.Time_Events;

namespace Ralralin.Services
{
    /// <summary>
    /// The remote-control service: each operation acts on the main window, on its UI thread, and is told to the
    /// server window through OnCmxServiceEvent. Times are in seconds, dates in ticks; a name that no time event or
    /// measure has gives false, -1 or null.
    /// </summary>
    public class CmxService : ICmxService
    {
        public delegate void CmxEventDelegate(object sender, CmxEventArgs e);

        /// <summary>
        /// Static, so one subscriber hears the calls of every service instance, on the caller's
        /// thread and before the work runs.
        /// </summary>
        public static event CmxEventDelegate OnCmxServiceEvent;

        /// <summary>
        /// Stays empty until SignalClientId sets it, and prefixes every reported operation.
        /// </summary>
        private string clientId = "";

        /// <summary>
        /// Read anew on each access, so every call acts on the current main window and its current
        /// document.
        /// </summary>
        private static ICameraMixForm Form
        {
            get { return Launcher.Bootstrap2.MainCameraMixForm; }
        }

        private static CDocument Document
        {
            get { return Form.CurrentDocument; }
        }

        /// <summary>
        /// Tells the server window of the call, then runs it on the main window's thread.
        /// </summary>
        private T Call<T>(string operation, Func<T> action)
        {
            // Copied to a local variable so that an unsubscribe between the null check and the
            // call cannot leave it null.
            CmxEventDelegate handler = OnCmxServiceEvent;
            if (handler != null)
                handler(this, new CmxEventArgs("[" + clientId + "] " + operation));
            Control control = Form as Control;
            // Invoke blocks the caller until the work has run on the UI thread and returns its
            // result as an object, hence the cast back to T.
            if (control != null && control.InvokeRequired)
                return (T)control.Invoke(action);
            return action();
        }

        private void Call(string operation, Action action)
        {
            // Wraps the action as a function returning bool so it can use the generic path; the
            // bool is discarded.
            Call(operation, delegate { action(); return true; });
        }

        public void SignalClientId(string clientId)
        {
            this.clientId = clientId;
            // Runs nothing, so its only effect is to report the new id.
            Call("SignalClientId", delegate { });
        }

        public long ServerDateAndTime
        {
            // The server's local time, in ticks.
            get { return Call("ServerDateAndTime", () => DateTime.Now.Ticks); }
        }

        public string DefaultFolder
        {
            get { return Call("DefaultFolder", () => Form.DefaultFolderPath); }
            set { Call("DefaultFolder=", delegate { Form.DefaultFolderPath = value; }); }
        }

        public string[] GetAllTestsPaths()
        {
            return Call("GetAllTestsPaths", () => Form.GetAllTestPaths());
        }

        public string[] GetTestsPaths(string folder)
        {
            return Call("GetTestsPaths", () => Form.GetTestPaths(folder));
        }

        public string[] GetRootFoldersPaths()
        {
            return Call("GetRootFoldersPaths", () => Form.GetRootFoldersPaths());
        }

        public string[] GetFoldersPathsIn(string folder)
        {
            return Call("GetFoldersPathsIn", () => Form.GetFoldersPathsIn(folder));
        }

        public string[] GetTestsPathsIn(string folder)
        {
            return Call("GetTestsPathsIn", () => Form.GetTestsPathsIn(folder));
        }

        public bool OpenTest(string testPath)
        {
            return Call("OpenTest " + testPath, () => Form.DoOpenDocument(testPath, true));
        }

        public bool SaveTest()
        {
            return Call("SaveTest", () => Form.Save(true));
        }

        public bool SaveTestAs(string fileName)
        {
            return Call("SaveTestAs " + fileName, () => Form.DoSaveAs(fileName));
        }

        public string GetTestName()
        {
            return Call("GetTestName", () => Form.TestName);
        }

        public string TestName
        {
            get { return GetTestName(); }
            set { Call("TestName=", delegate { Form.TestName = value; }); }
        }

        /// <summary>
        /// Setting it saves the test under that path.
        /// </summary>
        public string FilePath
        {
            get { return Call("FilePath", () => Document.FileName); }
            // The result of SaveTestAs is discarded, so a failed save is not reported to the
            // setter's caller.
            set { SaveTestAs(value); }
        }

        public int TestNumber
        {
            get { return Call("TestNumber", () => Form.TestNumber); }
            set { Call("TestNumber=", delegate { Form.TestNumber = value; }); }
        }

        public long DateAndTime
        {
            get { return Call("DateAndTime", () => Document.SessionDate.Ticks); }
        }

        public string Comment
        {
            get { return Call("Comment", () => Form.Comment); }
            set { Call("Comment=", delegate { Form.Comment = value; }); }
        }

        public void AppendComment(string text)
        {
            Call("AppendComment", delegate { Form.Comment += text; });
        }

        public double Duration
        {
            get { return Call("Duration", () => Document.Duration / 1000); }
        }

        public double CaptureDuration
        {
            get { return Call("CaptureDuration", () => Form.CaptureDuration); }
            set { Call("CaptureDuration=", delegate { Form.CaptureDuration = value; }); }
        }

        public double FrameRate
        {
            get { return Call("FrameRate", () => Form.FrameRate); }
        }

        public int VideoCount
        {
            get { return Call("VideoCount", () => Form.NbVideo); }
        }

        /// <summary>
        /// The current image of a video, or the photo for -1, as PNG bytes; null when there is none.
        /// </summary>
        public byte[] GetImage(int videoNum)
        {
            return Call("GetImage " + videoNum, delegate
            {
                // -1 gives the photo only when the document has one; any other number asks the
                // window for that video's current image.
                Image image = (videoNum == -1) ? (Document.PhotoPresent ? Form.GetPhoto() : null) : Form.GetCurrentImage(videoNum);
                if (image == null)
                    return null;
                using (MemoryStream stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            });
        }

        public bool SetTestImage(byte[] buffer)
        {
            return Call("SetTestImage", delegate
            {
                // Image.FromStream needs its stream to stay open for the life of the image, so the
                // stream is left undisposed. Bytes that are not an image make it throw instead of
                // returning false.
                Form.Photo = Image.FromStream(new MemoryStream(buffer));
                return true;
            });
        }

        public double CurrentTime
        {
            get { return Call("CurrentTime", () => Form.GetCurrentTime() / 1000); }
            // Seconds become milliseconds: 1.5 becomes 1500.
            set { Call("CurrentTime=", delegate { Form.SetCurrentTime(value * 1000); }); }
        }

        public bool PlayingMode
        {
            get { return Call("PlayingMode", () => Form.PlayingMode); }
            set { Call("PlayingMode=", delegate { Form.SetPlayModeAppearence(value, true, true); }); }
        }

        public bool Playing
        {
            get { return Call("Playing", () => Form.Playing); }
            set
            {
                Call("Playing=", delegate
                {
                    if (value)
                        Form.PlayVideo();
                    else
                        Form.PauseVideo();
                });
            }
        }

        public void ChangeSpeed(int speedChange)
        {
            Call("ChangeSpeed", delegate
            {
                // Only the sign counts: 3 acts like 1, giving one step faster, and 0 resets to
                // normal speed.
                if (speedChange > 0)
                    Form.IncreaseSpeed();
                else if (speedChange < 0)
                    Form.DecreaseSpeed();
                else
                    Form.NormalSpeed();
            });
        }

        public void Backward()
        {
            Call("Backward", delegate { Form.Backward(); });
        }

        public void Forward()
        {
            Call("Forward", delegate { Form.Forward(); });
        }

        public bool Recording
        {
            get { return Call("Recording", () => Form.RecordingInProgress); }
            set { Call("Recording=", delegate { Form.RecordingInProgress = value; }); }
        }

        /// <summary>
        /// Starts a recording of that duration, in seconds, in capture mode; the result is the recorded duration in
        /// seconds, 0 when no recording could start.
        /// </summary>
        public IAsyncResult BeginRecord(double duration, AsyncCallback callback, object state)
        {
            // Switches to capture mode if needed, sets the duration, and starts the recording. The
            // window's callback later completes the result with the recorded milliseconds as
            // seconds, so 4500 becomes 4.5. If no recording is in progress right after the start
            // call, the result completes at once with 0.
            AsyncResult result = new AsyncResult(callback, state);
            Call("BeginRecord", delegate
            {
                if (Form.PlayingMode)
                    Form.SetPlayModeAppearence(false, true, true);
                Form.CaptureDuration = duration;
                Form.StartRecording(delegate(long recorded) { result.Complete(recorded / 1000.0); });
                if (!Form.RecordingInProgress)
                    result.Complete(0.0);
            });
            return result;
        }

        public double EndRecord(IAsyncResult ar)
        {
            // Blocks until the result is completed and unboxes it as a double.
            return (double)((AsyncResult)ar).WaitResult();
        }

        public string CreateTimeEvent(double time, string name)
        {
            return Call("CreateTimeEvent " + name, delegate
            {
                // Moves the cursor first, because the new event is added at the current time.
                Form.SetCurrentTime(time * 1000);
                TimeEvent timeEvent = Form.AddTimeEvent();
                // A null or empty name keeps the name the window gave; the name returned is the
                // one actually used.
                if (!string.IsNullOrEmpty(name))
                    timeEvent.Name = name;
                Form.UpdateTEImages(timeEvent);
                return timeEvent.Name;
            });
        }

        public bool SetTimeEventName(string oldName, string newName)
        {
            return Call("SetTimeEventName " + oldName, delegate
            {
                TimeEvent timeEvent = Document.itsTimeEventArray.FindByName(oldName);
                if (timeEvent == null)
                    return false;
                timeEvent.Name = newName;
                // Setting the name alone does not notify anyone, so the change is broadcast for
                // the lists that show the name.
                Document.itsTimeEventArray.BroadcastChange(kReasons.itemRenamed, timeEvent);
                return true;
            });
        }

        public string[] GetTimeEventsNames()
        {
            return Call("GetTimeEventsNames", delegate
            {
                List<string> names = new List<string>();
                foreach (TimeEvent timeEvent in Document.itsTimeEventArray)
                    names.Add(timeEvent.Name);
                return names.ToArray();
            });
        }

        public bool SuppressTimeEvent(string name)
        {
            return Call("SuppressTimeEvent " + name, delegate
            {
                TimeEvent timeEvent = Document.itsTimeEventArray.FindByName(name);
                if (timeEvent != null)
                    Document.itsTimeEventArray.Remove(timeEvent);
                return timeEvent != null;
            });
        }

        public void SuppressAllTimeEvents()
        {
            Call("SuppressAllTimeEvents", delegate { Document.itsTimeEventArray.Clear(); });
        }

        public float GetTimeEventTime(string name)
        {
            return Call("GetTimeEventTime " + name, delegate
            {
                TimeEvent timeEvent = Document.itsTimeEventArray.FindByName(name);
                // -1 marks a name with no event; otherwise milliseconds become seconds.
                return timeEvent == null ? -1 : timeEvent.Time / 1000;
            });
        }

        public string GetTimeEventTimeText(string name)
        {
            return Call("GetTimeEventTimeText " + name, delegate
            {
                TimeEvent timeEvent = Document.itsTimeEventArray.FindByName(name);
                // Formatted with the time format of the play preferences.
                return timeEvent == null ? null : Utilities.GetTimeString(timeEvent.Time, Preferences.Play.TimeFormat);
            });
        }

        /// <summary>
        /// Plays each range in turn, times in seconds; the result tells whether all of them played.
        /// </summary>
        public IAsyncResult BeginPlaySequences(double[] begin, double[] end, float interSequenceTime, AsyncCallback endPlaySequencesCB, object state)
        {
            AsyncResult result = new AsyncResult(endPlaySequencesCB, state);
            Call("BeginPlaySequences", delegate
            {
                // Begin and end are paired by index. All times, including the gap between
                // sequences, go from seconds to milliseconds, and the inner result is passed on as
                // the outer one.
                Form.BeginPlaySequences(Array.ConvertAll(begin, t => t * 1000), Array.ConvertAll(end, t => t * 1000), interSequenceTime * 1000,
                    delegate(IAsyncResult played) { result.Complete(((AsyncResult)played).Result); });
            });
            return result;
        }

        public bool EndPlaySequences(IAsyncResult ar)
        {
            // Blocks until every sequence has played or playing has stopped, then unboxes the
            // bool.
            return (bool)((AsyncResult)ar).WaitResult();
        }

        public void StopPlaySequences()
        {
            Call("StopPlaySequences", delegate { Form.EndPlaySequences(); });
        }

        public bool PausePlaySequences()
        {
            return Call("PausePlaySequences", () => Form.PausePlaySequences());
        }

        public void SkipSequence(int sens)
        {
            // The direction value is passed on unchanged.
            Call("SkipSequence", delegate { Form.SkipSequence(sens); });
        }

        public string[] GetMeasuresNames()
        {
            return Call("GetMeasuresNames", delegate
            {
                List<string> names = new List<string>();
                foreach (StaticMeasure measure in Document.itsMeasures)
                    names.Add(measure.Name);
                return names.ToArray();
            });
        }

        public bool SuppressMeasure(string name)
        {
            return Call("SuppressMeasure " + name, delegate
            {
                StaticMeasure measure = Document.itsMeasures.FindByName(name);
                if (measure != null)
                    Document.itsMeasures.Remove(measure);
                return measure != null;
            });
        }

        public void SuppressAllMeasures()
        {
            Call("SuppressAllMeasures", delegate { Document.itsMeasures.Clear(); });
        }

        public float GetMeasureTime(string name)
        {
            return Call("GetMeasureTime " + name, delegate
            {
                StaticMeasure measure = Document.itsMeasures.FindByName(name);
                // -1 marks a name with no measure; otherwise milliseconds become seconds.
                return measure == null ? -1 : measure.Time / 1000;
            });
        }

        public string GetMeasureTimeText(string name)
        {
            return Call("GetMeasureTimeText " + name, delegate
            {
                StaticMeasure measure = Document.itsMeasures.FindByName(name);
                return measure == null ? null : Utilities.GetTimeString(measure.Time, Preferences.Play.TimeFormat);
            });
        }

        public float GetMeasureValue(string name)
        {
            return Call("GetMeasureValue " + name, delegate
            {
                StaticMeasure measure = Document.itsMeasures.FindByName(name);
                // -1 marks a name with no measure; otherwise the double value is narrowed to a
                // float.
                return measure == null ? -1 : (float)measure.Value;
            });
        }

        public string GetMeasureValueText(string name)
        {
            return Call("GetMeasureValueText " + name, delegate
            {
                StaticMeasure measure = Document.itsMeasures.FindByName(name);
                // The value text is the measure's own formatting, and null marks a name with no
                // measure.
                return measure == null ? null : measure.ValueText;
            });
        }
    }
}
