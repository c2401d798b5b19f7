/*
 * Contract for the main camera-mixing window, so other forms and services can drive it without
 * knowing its class. It covers document handling (open, save, test name, number and comment),
 * playback control (time, speed, stepping, sequence playback), recording, printing, and the
 * registration of helper forms. Time is exposed as a double through GetCurrentTime and as a float
 * through CurrentTime.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;

using Ralralin.Document_Forms.Pressures;
using Ralralin.Time_Events;
using Ralralin.Pref;
using BioDSLib;

namespace Ralralin
{
    public interface ICameraMixForm
    {
        void PositionToolStrips(Preferences.ToolStripPosition position);
        void EnableSaveButton(bool isChanged);
        void SetChanged(bool changed);

        Image GetPhoto();
        Image Photo { get; set; }

        Image GetCurrentImage(int nuVideo);

        VideoPlayer GetVideoPlayer(int nuVideo);

        /// <summary>
        /// forceUpdate defaults to true, so the images are refreshed unless the caller passes
        /// false.
        /// </summary>
        void UpdateTEImages(TimeEvent timeEvent, bool forceUpdate = true);
        TimeEvent AddTimeEvent();
        TimeEvent AddTimeEventRT();
        double GetCurrentTime();
        void SetCurrentTime(double time, int sleepDelay);
        void SetCurrentTime(double time);
        PageSettings PageSettings { get; }
        DialogResult DoPageSetup();
        void DoPreview(Object aPrintableContents);    // (IPrintableContents)
        void DoPrint(Object aPrintableContents);      // (IPrintableContents)
        float CurrentTime { get; }

        void SetPreferencesForm(Form aForm);
        void SetCaptOptionsForm(Form aForm);
        void SetTimeEventsWindow(Form aForm);
        void SetMeasuresWindow(Form aForm);
        void SetFootscanForm(Form aForm);
        Ralralin.Document_Forms.Pressures.FootscanForm GetFootscanForm();
        void ReRunVideoPanels();
        void ReInitMovies();

        bool Playing { get; }
        bool PlayingMode { get; }
        bool RecordingInProgress { get; set; }
        /// <summary>
        /// The callback is invoked with the recorded duration in milliseconds once acquisition stops.
        /// </summary>
        void StartRecording(EndAcqCallBack endRecordingCallBack);
        /// <summary>
        /// This three-argument form returns a bool and can skip alerts, while the two-argument form
        /// returns nothing.
        /// </summary>
        bool SetPlayModeAppearence(bool playMode, bool resizeForm, bool skipAlerts);
        void SetPlayModeAppearence(bool playMode, bool resizeForm);
        void PlayVideo();
        void PauseVideo();
        bool Mute { get; }
        /// <summary>
        /// Follows the Begin/End asynchronous pattern: the returned IAsyncResult and
        /// endPlaySequencesCB track the run, and EndPlaySequences closes it. PausePlaySequences and
        /// SkipSequence act on the run while it is going.
        /// </summary>
        IAsyncResult BeginPlaySequences(double[] begin, double[] end, float interSequenceTime, AsyncCallback endPlaySequencesCB);
        void EndPlaySequences();
        bool PausePlaySequences();
        void SkipSequence(int sens);
        void IncreaseSpeed();
        void DecreaseSpeed();
        void NormalSpeed();
        void Backward();
        void Forward();

        void UpdateTimeControlsTooltip();

        /// <summary>
        /// The folder queries return arrays of paths: all tests, the tests of a folder, the root
        /// folders, and the subfolders, so callers can walk the test tree one level at a time.
        /// </summary>
        String DefaultFolderPath { get; set; }
        String[] GetAllTestPaths();
        String[] GetTestPaths(String folder);
        String[] GetRootFoldersPaths();
        String[] GetFoldersPathsIn(String folder);
        String[] GetTestsPathsIn(String folder);

        bool DoOpenDocument(String testFileName, bool skipAlerts);
        bool Save(bool skipAlerts);
        bool DoSaveAs(String fileName);
        CDocument CurrentDocument { get; }
        void DoOnKeyPress(KeyPressEventArgs e);

        String TestName { get; set; }
        int TestNumber { get; set; }
        String Comment { get; set; }
        Double FrameRate { get; }

        double CaptureDuration { get; set; }

        int NbVideo { get; }
        int VideoPanelsCount { get; }
        /// <summary>
        /// Handle has the same signature as Form.Handle, so a Form that implements this interface
        /// already satisfies it.
        /// </summary>
        IntPtr Handle { get; }
    }
}
