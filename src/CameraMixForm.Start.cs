/*
 * Holds the main form's shared state and its life cycle. The form is built, then loaded: the photo
 * and the devices are loaded first, and any file given to the constructor opens after them. Once
 * the form shows, the tool strips are placed. It also routes the play-mode keys, enables controls
 * by mode and by the test's video count, and exposes document fields through properties that also
 * fill their text boxes. The static default folder is read from XML, read from an older binary
 * block, and written back as XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BioDSLib;
using Ralralin.Document_Forms.Pressures;
using Ralralin.Document_Forms.ViewForms;
using Ralralin.Measure;
using Ralralin.Pref;
using Ralralin.Services;
using Ralralin.Time_Events;
using Ralralin.Utility_classes;
using SAGAControlsLib1;

namespace Ralralin
{
    /// <summary>
    /// The main window's state, its start and end, its settings and the capture helpers.
    /// </summary>
    public partial class CameraMixForm
    {
        /// <summary>
        /// The default folder is static, so every instance shares it, and LoadSettings replaces it.
        /// It starts as the "Tests" folder under My Documents.
        /// </summary>
        private static string defaultFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Tests");

        /// <summary>
        /// The document is replaced rather than cleared, so it is never null.
        /// </summary>
        private CDocument document = new CDocument();
        private string fileToOpen;
        private Cursor timeCursor;
        private Cursor trackCursor;
        private Cursor zoomInCursor;
        private Cursor zoomOutCursor;
        private NumberFormatInfo numberFormat;
        private int topPanelHeight;
        private int leftPanelWidth;
        private int bottomPanelHeight;
        private int rightPanelWidth;
        private AnimationEventsHandler AnimationMonitor;
        /// <summary>
        /// Index 0 is read as the first video's panel by OnTrackBarTimerTick and CreateMixerPlayer.
        /// </summary>
        private List<IVideoPanel> videoPanels = new List<IVideoPanel>();
        private List<IVideoPanel> oldVideoPanels = new List<IVideoPanel>();
        private bool isRebuilding;
        private bool resetCursorRange = true;
        private Size lastClientSize;
        private bool verticalAxisFirst;
        private string startupDirectory;
        private StringCollection videoFileNames = new StringCollection();
        private StringCollection previousVideoFileNames;
        private SizeRatios sizeMode;
        private float scaleRatio = 1f;
        private NormRect[] streamRects = new NormRect[4];
        private int cameraCount;
        private StringCollection videoDeviceNames = new StringCollection();
        private StringCollection audioDeviceNames;
        private Form externalViewer;
        private UndoManager undoManager = new UndoManager();
        private TimeEventsWindow timeEventsWindow;
        private MeasuresWindow measuresWindow;
        private CaptOptionsForm mCaptOptionsForm;
        private ProjectorCalibForm projectorCalibForm;
        private FootscanForm footscanForm;
        private Form preferencesForm;
        private List<VideoCaptureGraph> m_videoCaptureGraph = new List<VideoCaptureGraph>();
        private List<DirectShowCameraSettings> cameraSettingsList = new List<DirectShowCameraSettings>();
        private StringCollection excludeDuplicatedDevices = new StringCollection();
        private StringCollection usedAudioDeviceNames = new StringCollection();
        private bool ignoreValueChanged;
        private bool forceLayoutRefresh;
        private bool audioCaptureEnabled;
        private string defaultTempFolder;
        private char fileSetToggle = 'a';
        private string capturedTimeText;
        private int fillingVideoIndex = -1;
        private bool hideMeasures;
        private int mAcqDelay;
        private CaptureMonitor captureMonitor;
        private Thread mThreadCapt;
        private bool playingMode;
        /// <summary>
        /// This is true from PlayVideo until PauseVideo; both return early on its value.
        /// </summary>
        private bool mRunTogether;
        /// <summary>
        /// This is in milliseconds on the common time line, like the two limits below it.
        /// </summary>
        private double currentTime;
        private double leftLimitTime;
        private double rightLimitTime;
        private List<VideoPlayer> videoPlayers = new List<VideoPlayer>();
        private VideoPlayer mPlayerPIP;
        private MixingModes mCurMixingMode;
        private uint mainMode;
        private uint subMode;
        private int pointedStream;
        private int streamCount;
        private int mNuMosaicVideo;
        /// <summary>
        /// There is one volume per video; SetPlayModeAppearence grows the array as needed.
        /// </summary>
        private int[] mPlayersVolume = new int[0];
        private int[] mVideoIdentifiersInMixer = new int[0];
        /// <summary>
        /// A 40 ms period matches 25 frames per second; the slider's interval is mPeriod / speed.
        /// </summary>
        private double mPeriod = 40;
        private double mFrameRate = 25;
        private double[] mVideosDuration = new double[0];
        private bool mAllMute;
        private bool mDeinterlaceOn;
        private bool mEdgeDectected;
        private double mRestoredFirstCommonTime;
        private int mLastFullScreenSelectedVideo = -1;
        private float[] mSourceVol;
        private float mSavedSourceVol;
        private float[] mMixerSrc0Vol;
        private float mPlayerPIPVol;
        private ImageListPopup paletteVideoMixModes;
        private bool isFolderDragOver;
        private bool isImageDragOver;
        private ToolStripMenuItem copyMenuItem;
        private ToolStripMenuItem pasteMenuItem;
        private ToolStripMenuItem toggleOverlaysMenuItem;
        private ToolStripMenuItem calibrateMenuItem;
        private ToolStripMenuItem projectorCalibMenuItem;
        private StaticMeasure.MeasureModes measureMode;
        private bool calibPtsMode;

        public CameraMixForm()
        {
            SetUpForm();
        }

        /// <summary>
        /// The window opens the test once it shows.
        /// </summary>
        public CameraMixForm(string fileName)
            : this()
        {
            // The name is only kept here; OnLoad opens it after the photo and the devices load.
            fileToOpen = fileName;
        }

        /// <summary>
        /// Fills what the designer does not: the mixing-mode images, the size modes and the blank images of the measure items.
        /// </summary>
        private void InitializeControls()
        {
            // One blank 16 x 16 image is added per MixingModes value, so a mode's index can
            // address the image list. The palette button shows a copy of the first image.
            for (int i = 0; i < Enum.GetValues(typeof(MixingModes)).Length; i++)
                mimageList16.Images.Add(new Bitmap(16, 16));
            bsMixModes.ThemedImage = new Bitmap(mimageList16.Images[0]);
            // Each measure item gets a blank 16 x 16 picture; the drop-down shows the one of the selected mode.
            foreach (ToolStripItem item in measureDropDown.DropDownItems)
                item.Image = new Bitmap(16, 16);
            measureDropDown.Image = measureNoneMenuItem.Image;
            // Each SizeRatios value gets a menu item whose text comes from "SizeMode_" plus the
            // value's name and whose click passes that value.
            foreach (SizeRatios mode in Enum.GetValues(typeof(SizeRatios)))
            {
                sizeDropDown.DropDownItems.Add(new ToolStripMenuItem(Utilities.GetString("SizeMode_" + mode), null, delegate { OnSizeModeClick(mode); }));
            }
            folderDropTarget.Text = defaultFolderPath;
            // Any change in the undo history refreshes the undo and redo buttons.
            undoManager.Changed += delegate { UpdateUndoItems(); };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The photo loads with ignoreValueChanged raised, then the devices are listed, and
            // only then does a given test open.
            ignoreValueChanged = true;
            LoadDocumentPhoto();
            ignoreValueChanged = false;
            RefreshVideoDevices();
            if (fileToOpen != null)
                DoOpenDocument(fileToOpen, false);
        }

        /// <summary>
        /// Joined tool strips take their places only once the window shows.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            PositionToolStrips(Preferences.Generalities.ToolStripsPosition);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only closes started by the user ask to save; refusing cancels the close.
            if (e.CloseReason == CloseReason.UserClosing && !ConfirmSaveChanges())
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        /// <summary>
        /// The play keys act unless a text field has the focus; the focused control is sought inside the tool strip
        /// container, which is the form's ActiveControl.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            Control focused = ActiveControl;
            // The search goes down through nested containers' ActiveControl. It stops at
            // NumericUpDown, which is itself a container whose active child is its own edit box.
            while (focused is ContainerControl && !(focused is NumericUpDown) && ((ContainerControl)focused).ActiveControl != null)
                focused = ((ContainerControl)focused).ActiveControl;
            // Keys typed into text or numeric fields never act as play keys.
            if (!(focused is TextBoxBase) && !(focused is NumericUpDown))
                DoOnKeyPress(e);
            base.OnKeyPress(e);
        }

        /// <summary>
        /// The keys of the play mode: space plays or pauses, + and - change the speed.
        /// </summary>
        public void DoOnKeyPress(KeyPressEventArgs e)
        {
            // In capture mode the key is left unhandled.
            if (!playingMode)
                return;
            switch (e.KeyChar)
            {
                case ' ': OnPlayClick(this, e); break;
                case '+': IncreaseSpeed(); break;
                case '-': DecreaseSpeed(); break;
                // Other keys return before e.Handled is set, so they pass on.
                default: return;
            }
            e.Handled = true;
        }

        public void SetPreferencesForm(Form aForm)
        {
            preferencesForm = aForm;
        }

        public void SetFootscanForm(Form aForm)
        {
            // Because of "as", a form of another type is stored as null.
            footscanForm = aForm as FootscanForm;
        }

        public FootscanForm GetFootscanForm()
        {
            return footscanForm;
        }

        private void OnServerClick(object sender, EventArgs e)
        {
            // Only one server window is kept: a new one is created, owned by this form, or the
            // existing one comes to the front.
            if (ServerForm.AppServerForm == null)
                new ServerForm().Show(this);
            else
                ServerForm.AppServerForm.BringToFront();
        }

        private void OnShowCaptOptionsClick(object sender, EventArgs e)
        {
            ShowCaptOptionsForm();
        }

        private void OnPlayModeClick(object sender, EventArgs e)
        {
            // This toggles the mode, resizes the panels and shows the recording warning if needed.
            SetPlayModeAppearence(!playingMode, true, false);
        }

        private void OnUndoClick(object sender, EventArgs e)
        {
            undoManager.Undo();
        }

        private void OnRedoClick(object sender, EventArgs e)
        {
            undoManager.Redo();
        }

        /// <summary>
        /// The Undo and Redo items name the change they would undo or redo.
        /// </summary>
        private void UpdateUndoItems()
        {
            undoButton.Enabled = undoManager.CanUndo;
            // The text is, for example, the "Undo" string followed by the change's UndoText when
            // there is one.
            undoButton.Text = Utilities.GetString("Undo") + (undoManager.CanUndo ? " " + undoManager.UndoText : "");
            redoButton.Enabled = undoManager.CanRedo;
            redoButton.Text = Utilities.GetString("Redo") + (undoManager.CanRedo ? " " + undoManager.RedoText : "");
        }

        private void OnImportTimeEventsClick(object sender, EventArgs e)
        {
            ImportTimeEvents();
        }

        /// <summary>
        /// Deletes the temporary videos once the recorded test is saved or given up, and the test loses them.
        /// </summary>
        private void OnCleanUpVideosClick(object sender, EventArgs e)
        {
            if (!ConfirmSaveChanges())
                return;
            // Only a test that has no file name is replaced by an empty one, with its photo
            // reloaded; a test with a file name keeps its document.
            if (document.FileName == null)
            {
                document = new CDocument();
                LoadDocumentPhoto();
            }
            Utilities.DeleteTemporaryFolder(ResetAviTempFolder: true);
            // The cameras keep their file names there for the next recording.
            EnsureTempFolders();
            EnableControls(true);
        }

        /// <summary>
        /// Stops a recording and waits for its end, answering the window's messages meanwhile; the graphs go on.
        /// </summary>
        private void StopAcquisition()
        {
            ForceStopAcq();
            // The wait pumps window messages until the capture thread ends and returns at once
            // when there is none.
            while (mThreadCapt != null && mThreadCapt.IsAlive)
                Application.DoEvents();
        }

        private void StopRecording()
        {
            ForceStopAcq();
        }

        private void SetRecordingState(bool recording)
        {
            btnRec.Enabled = !recording;
            btnStop.Enabled = recording;
            // This turns the play button off whether or not recording is on.
            btnPlay.Enabled = false;
            btnPause.Enabled = !recording;
        }

        /// <summary>
        /// The capture controls serve only in capture mode, the play controls only in play mode with videos.
        /// </summary>
        private void EnableControls(bool enable)
        {
            // Capture needs capture mode, and play controls need play mode with at least one
            // video. Mixing needs more than one video. Save depends only on whether video files
            // are present, not on enable.
            capturePanel.Enabled = enable && !playingMode;
            playbackPanel.Enabled = enable && playingMode && document.NbVideo > 0;
            playModeButton.Checked = playingMode;
            measureDropDown.Enabled = importTimeEventsButton.Enabled = enable && playingMode && document.NbVideo > 0;
            // In capture mode a time event is added while recording.
            addTimeEventButton.Enabled = enable && (!playingMode || document.NbVideo > 0);
            bsMixModes.Enabled = mixingDropDown.Enabled = enable && playingMode && document.NbVideo > 1;
            saveButton.Enabled = saveAsButton.Enabled = document.VideoFilesPresent;
            UpdateUndoItems();
        }

        private void CloseExternalViewer()
        {
            // externalViewer must be set; it is null again afterwards.
            externalViewer.Close();
            externalViewer = null;
        }

        /// <summary>
        /// The graph of a video: its player in play mode, its camera in capture mode; null when there is none.
        /// </summary>
        public DSGraph GetGraph(int nuVideo)
        {
            // In capture mode an index outside the camera graphs gives null rather than an error.
            if (playingMode)
                return GetVideoPlayer(nuVideo);
            return (nuVideo >= 0 && nuVideo < m_videoCaptureGraph.Count) ? m_videoCaptureGraph[nuVideo] : null;
        }

        public bool Mute
        {
            get { return mAllMute; }
        }

        public CDocument CurrentDocument
        {
            get { return document; }
        }

        public string TestName
        {
            get { return document.Name; }
            // The document and the text box get the same value.
            set { nameTextBox.Text = document.Name = value; }
        }

        public int TestNumber
        {
            get { return document.TestNumber; }
            // The text box shows the number as its ToString.
            set { testNumberTextBox.Text = (document.TestNumber = value).ToString(); }
        }

        public string Comment
        {
            get { return document.Comment; }
            set { commentTextBox.Text = document.Comment = value; }
        }

        public double FrameRate
        {
            get { return document.FrameRate; }
        }

        /// <summary>
        /// The length of a recording, in seconds.
        /// </summary>
        public double CaptureDuration
        {
            get { return (double)durationUpDown.Value; }
            // Seconds above the up-down's Maximum are cut to it: 900 with a Maximum of 600 gives
            // 600.
            set { durationUpDown.Value = Math.Min(durationUpDown.Maximum, (decimal)value); }
        }

        public static string XmlSettingsCategoryName
        {
            get { return "CameraMixForm"; }
        }

        public static void LoadSettings(XmlReader reader)
        {
            try
            {
                // The reader starts on the category's start element. Reading goes on until that
                // category's end element: non-element nodes are stepped over, DefaultFolder is
                // read as text, and other elements are skipped whole.
                string category = reader.Name;
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(category))
                {
                    // An exception ends the load without a message and keeps the folder read so
                    // far or the default.
                    if (reader.NodeType != XmlNodeType.Element)
                        reader.Read();
                    else if (reader.Name.Equals("DefaultFolder"))
                        defaultFolderPath = reader.ReadElementContentAsString();
                    else
                        XmlUtilities.SkipElement(reader);
                }
            }
            catch
            {
            }
        }

        public static void SaveSettings(XmlWriter writer)
        {
            // One DefaultFolder element follows the category header, then WriteEndElement closes
            // the open element.
            XmlUtilities.WriteCategorySettingsHeader(writer, XmlSettingsCategoryName);
            XmlUtilities.WriteElement(writer, "DefaultFolder", defaultFolderPath);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The old binary settings: the default folder, in a block of size bytes.
        /// </summary>
        public static void LoadSettings(BinaryReader reader, int size)
        {
            // The position goes to start plus size whatever ReadString used. A 40-byte block
            // holding a 20-byte string is therefore skipped whole, and the next block is read from
            // its start.
            long start = reader.BaseStream.Position;
            defaultFolderPath = reader.ReadString();
            reader.BaseStream.Position = start + size;
        }
    }
}
