/*
 * Builds and runs a multi-camera capture and playback window. It wires its tool strips, track bar,
 * drag-and-drop targets and preference notifications, and keeps the editable fields and labels in
 * step with the current CDocument. Preference changes are handled by mode: general settings move
 * the tool strips and refresh the photo, while play or measure settings rebuild or redraw the
 * video panels during playback, and capture settings restart them during capture. State is shared
 * through fields such as document, playingMode, mRunTogether and the stored cursor limits.
 * RequestCursorReset only sets a flag that the next ApplyCursorRange consumes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using SAGAControlsLib1;

using Ralralin.Document_Forms.ViewForms;
using Ralralin.EmbeddedRsrc;
using Ralralin.Measure;
using Ralralin.Pref;
using Ralralin.Utility_classes;

using BioDSLib;

namespace Ralralin
{
	public partial class CameraMixForm : Form, IPrintableContents, IVideoForm, ICameraMixForm
	{
		/// <summary>
		/// InitializeComponent must run first because every later step touches designer-created
		/// controls. The tool strip panel sizes are recorded only after their maximum sizes are
		/// set, so the resize handlers start from the real initial sizes.
		/// </summary>
		private void SetUpForm()
		{
			InitializeComponent();
			Preferences.PreferencesChanged += OnPreferencesChanged;
			// The 4096 cap is reused below as the long side of each tool strip panel's maximum
			// size.
			MaximumSize = new Size(4096, 4096);
			Icon = App.Images.ImageResources.GetIcon02();
			InitializeControls();
			headerToolStrip.Renderer = new ToolStripProfessionalRenderer(new TanColorTable());
			mainToolStrip.Renderer = new ToolStripProfessionalRenderer(new TanColorTable());
			secondaryToolStrip.Renderer = new ToolStripProfessionalRenderer(new TanColorTable());
			PositionToolStrips(Preferences.Generalities.ToolStripsPosition);
			photoContextMenu.OwnerItem = null;
			BuildContextMenu();
			timeCursor = EmbedUtils.GetCursor(CursorsEmbedded.time);
			trackCursor = EmbedUtils.GetCursor(CursorsEmbedded.track);
			zoomInCursor = EmbedUtils.GetCursor(CursorsEmbedded.zoomIn);
			zoomOutCursor = EmbedUtils.GetCursor(CursorsEmbedded.zoomOut);
			numberFormat = new NumberFormatInfo();
			numberFormat.NumberDecimalDigits = 4;
			videoTrackBar.Location = new Point(0, 0);
			videoTrackBar.NewCursorValue += OnNewCursorValue;
			videoTrackBar.NewLeftDelimitorValue += OnNewLeftDelimitorValue;
			videoTrackBar.NewRightDelimitorValue += OnNewRightDelimitorValue;
			videoTrackBar.ReactOnAction += OnTrackBarAction;
			videoTrackBar.TimerTick += OnTrackBarTimerTick;
			videoTrackBar.SynchronizingObject = this;
			playbackPanel.Enabled = false;
			InitMixingModePalette();
			Size maximumSize = MaximumSize;
			// Horizontal panels are capped at 39 pixels high and vertical panels at 39 pixels
			// wide, so a single row or column of tool strips fits.
			Size horizontalSize = new Size(maximumSize.Width, 39);
			int verticalWidth = 39;
			Size verticalSize = new Size(verticalWidth, maximumSize.Height);
			ToolStripPanel topToolStripPanel = toolStripContainer.TopToolStripPanel;
			toolStripContainer.BottomToolStripPanel.MaximumSize = horizontalSize;
			topToolStripPanel.MaximumSize = horizontalSize;
			ToolStripPanel leftToolStripPanel = toolStripContainer.LeftToolStripPanel;
			toolStripContainer.RightToolStripPanel.MaximumSize = verticalSize;
			leftToolStripPanel.MaximumSize = verticalSize;
			// These remembered sizes let the Resize handlers skip relayout when the relevant
			// dimension did not actually change.
			topPanelHeight = toolStripContainer.TopToolStripPanel.Height;
			leftPanelWidth = toolStripContainer.LeftToolStripPanel.Width;
			bottomPanelHeight = toolStripContainer.BottomToolStripPanel.Height;
			rightPanelWidth = toolStripContainer.RightToolStripPanel.Width;
			toolStripContainer.TopToolStripPanel.Resize += OnTopPanelResize;
			toolStripContainer.LeftToolStripPanel.Resize += OnLeftPanelResize;
			toolStripContainer.BottomToolStripPanel.Resize += OnBottomPanelResize;
			toolStripContainer.RightToolStripPanel.Resize += OnRightPanelResize;
			splitContainer.IsSplitterFixed = true;
			KeyPreview = true;
			headerPanel.BackColor = SystemColors.Control;
			footerPanel.BackColor = SystemColors.Control;
			ShowPhotoFile(null);
			InitializeDisplay();
			AnimationMonitor = OnAnimationEvent;
			UpdateTimeControlsTooltip();
			// Validating with Cancel set keeps focus in the box until the text parses as an
			// integer.
			testNumberTextBox.Validating += ValidateTestNumber;
			folderDropTarget.DragEnter += HandleFolderDragEnter;
			folderDropTarget.DragOver += HandleFolderDragOver;
			folderDropTarget.DragDrop += HandleFolderDrop;
			folderDropTarget.AllowDrop = true;
			photoBox.DragEnter += HandleImageDragEnter;
			photoBox.DragOver += HandleImageDragOver;
			photoBox.DragDrop += HandleImageDrop;
			photoBox.AllowDrop = true;
			UpdateToolbarImages();
		}

		/// <summary>
		/// int.Parse throws on empty text, non-digits or values outside Int32, for example "12a" or
		/// "3000000000". In that case a warning sound plays and the validation is cancelled.
		/// </summary>
		private void ValidateTestNumber(object sender, CancelEventArgs e)
		{
			try
			{
				int.Parse(testNumberTextBox.Text);
			}
			catch
			{
				Utilities.PlaySound(kSound.Warning);
				e.Cancel = true;
			}
		}

		/// <summary>
		/// General preferences are handled in either mode. After that, play mode gives play
		/// settings precedence: if play and measure settings both changed, only ReInitMovies runs.
		/// Capture mode reacts only to capture settings.
		/// </summary>
		private void OnPreferencesChanged(object sender, PreferencesChangedEventArgs e)
		{
			if (e.GeneralitiesPrefChanged)
			{
				PositionToolStrips(Preferences.Generalities.ToolStripsPosition);
				if (document.PhotoFile == null || !File.Exists(document.PhotoFile))
				{
					photoBox.Image = Preferences.Generalities.GetDefaultPhoto();
				}
				ShowPhotoFile(document != null ? document.PhotoFile : null);
			}
			if (PlayingMode)
			{
				if (e.PlayPrefChanged)
				{
					UpdateTimeControlsTooltip();
					ReInitMovies();
				}
				else
				{
					// Measure changes redraw the panels only while playback is stopped; otherwise
					// the handler returns here.
					if (!e.MeasuresPrefChanged || Playing)
					{
						return;
					}
					foreach (IVideoPanel panel in videoPanels)
					{
						((VideoPanel)panel).Refresh();
					}
				}
			}
			else if (e.CapturePrefChanged)
			{
				ReRunVideoPanels();
			}
		}

		/// <summary>
		/// For single-side layouts, the secondary strip is joined first and offset 260 pixels along
		/// the panel's axis (x for top or bottom, y for left or right), then the main strip is
		/// placed at the origin. LeftRight puts each strip at the origin of its own side. Any other
		/// value leaves the strips where they are.
		/// </summary>
		public void PositionToolStrips(Preferences.ToolStripPosition position)
		{
			switch (position)
			{
			case Preferences.ToolStripPosition.Top:
				toolStripContainer.TopToolStripPanel.Join(secondaryToolStrip);
				secondaryToolStrip.Location = new Point(260, 0);
				toolStripContainer.TopToolStripPanel.Join(mainToolStrip);
				mainToolStrip.Location = new Point(0, 0);
				break;
			case Preferences.ToolStripPosition.Left:
				toolStripContainer.LeftToolStripPanel.Join(secondaryToolStrip);
				secondaryToolStrip.Location = new Point(0, 260);
				toolStripContainer.LeftToolStripPanel.Join(mainToolStrip);
				mainToolStrip.Location = new Point(0, 0);
				break;
			case Preferences.ToolStripPosition.Bottom:
				toolStripContainer.BottomToolStripPanel.Join(secondaryToolStrip);
				secondaryToolStrip.Location = new Point(260, 0);
				toolStripContainer.BottomToolStripPanel.Join(mainToolStrip);
				mainToolStrip.Location = new Point(0, 0);
				break;
			case Preferences.ToolStripPosition.Right:
				toolStripContainer.RightToolStripPanel.Join(secondaryToolStrip);
				secondaryToolStrip.Location = new Point(0, 260);
				toolStripContainer.RightToolStripPanel.Join(mainToolStrip);
				mainToolStrip.Location = new Point(0, 0);
				break;
			case Preferences.ToolStripPosition.LeftRight:
				toolStripContainer.LeftToolStripPanel.Join(mainToolStrip);
				mainToolStrip.Location = new Point(0, 0);
				toolStripContainer.RightToolStripPanel.Join(secondaryToolStrip);
				secondaryToolStrip.Location = new Point(0, 0);
				break;
			}
		}

		/// <summary>
		/// Only a height change matters for top and bottom panels, and only a width change for left
		/// and right ones; equal sizes cause no relayout.
		/// </summary>
		private void OnTopPanelResize(object sender, EventArgs e)
		{
			if (toolStripContainer.TopToolStripPanel.Height != topPanelHeight)
			{
				topPanelHeight = toolStripContainer.TopToolStripPanel.Height;
				RefreshPanelLayout();
			}
		}

		private void OnLeftPanelResize(object sender, EventArgs e)
		{
			if (toolStripContainer.LeftToolStripPanel.Width != leftPanelWidth)
			{
				leftPanelWidth = toolStripContainer.LeftToolStripPanel.Width;
				RefreshPanelLayout();
			}
		}

		private void OnBottomPanelResize(object sender, EventArgs e)
		{
			if (toolStripContainer.BottomToolStripPanel.Height != bottomPanelHeight)
			{
				bottomPanelHeight = toolStripContainer.BottomToolStripPanel.Height;
				RefreshPanelLayout();
			}
		}

		private void OnRightPanelResize(object sender, EventArgs e)
		{
			if (toolStripContainer.RightToolStripPanel.Width != rightPanelWidth)
			{
				rightPanelWidth = toolStripContainer.RightToolStripPanel.Width;
				RefreshPanelLayout();
			}
		}

		/// <summary>
		/// Layout is suspended so the video panels are arranged in one pass. isRebuilding is set
		/// only for the duration of ArrangeVideoPanels.
		/// </summary>
		private void RefreshPanelLayout()
		{
			SuspendLayout();
			isRebuilding = true;
			ArrangeVideoPanels();
			isRebuilding = false;
			ResumeLayout();
		}

		private void RequestCursorReset()
		{
			resetCursorRange = true;
		}

		/// <summary>
		/// RefreshDeviceLists runs before the camera count is read from videoDeviceNames. The count
		/// is the smaller of the preference and the detected devices, so NumOfCam 4 with 2 devices
		/// gives 2. The loop fills the first four streamRects slots with fresh NormRect instances.
		/// </summary>
		private void InitializeDisplay()
		{
			lastClientSize = ClientSize;
			hiddenPanel.Location = referencePanel.Location;
			hiddenPanel.Visible = false;
			verticalAxisFirst = Preferences.Generalities.PlaceAlongVerticalAxisFirst;
			if (verticalAxisFirst)
			{
				verticalAxisFirstButton.Image = App.Images.ImageResources.GetBitmap36();
			}
			else
			{
				verticalAxisFirstButton.Image = App.Images.ImageResources.GetBitmap85();
			}
			startupDirectory = Environment.CurrentDirectory;
			videoFileNames = new StringCollection();
			durationUpDown.Value = Preferences.Capture.DefaultDuration;
			sizeMode = Preferences.Generalities.SizeMode;
			SetSizeModeCheck(sizeMode, CheckState.Checked);
			scaleRatio = Preferences.Generalities.GetSizeFactor(sizeMode);
			for (int i = 0; i < 4; i++)
			{
				streamRects[i] = new NormRect();
			}
			RefreshDeviceLists();
			cameraCount = ((Preferences.Capture.NumOfCam < videoDeviceNames.Count) ? Preferences.Capture.NumOfCam : videoDeviceNames.Count);
			cameraCountUpDown.Value = cameraCount;
		}

		/// <summary>
		/// The camera count is clamped again after a device refresh. With at least one device, all
		/// cameras start in preview with recording off; with none, the form falls back to play
		/// mode. Controls are re-enabled either way.
		/// </summary>
		private void RefreshVideoDevices()
		{
			cameraCount = ((Preferences.Capture.NumOfCam < videoDeviceNames.Count) ? Preferences.Capture.NumOfCam : videoDeviceNames.Count);
			cameraCountUpDown.Value = cameraCount;
			if (videoDeviceNames.Count > 0)
			{
				StartAllCameras();
				SendActionToGraphs(dsConst.MC_Preview);
				SetRecordingState(false);
			}
			else
			{
				SetPlayModeAppearence(playMode: true, resetPanels: true);
			}
			EnableControls(true);
		}

		/// <summary>
		/// Teardown order is fixed: acquisition stops before graphs are disposed. Running playback
		/// is halted and players are closed before the current and previous video files are
		/// deleted.
		/// </summary>
		protected void OtherDispose()
		{
			StopAcquisition();
			if (externalViewer != null)
			{
				CloseExternalViewer();
			}
			if (undoManager != null)
			{
				undoManager.ClearUndoRedo();
			}
			CleanupTemporaryFiles();
			DisposeGraphs(true);
			if (mRunTogether)
			{
				videoTrackBar.Play(false, false);
			}
			ClosePlayers();
			Utilities.DeleteFiles(videoFileNames);
			Utilities.DeleteFiles(previousVideoFileNames);
		}

		/// <summary>
		/// Failures are swallowed so that a locked image or folder cannot abort the surrounding
		/// teardown.
		/// </summary>
		private void CleanupTemporaryFiles()
		{
			try
			{
				if (previewPictureBox.Image != null)
				{
					previewPictureBox.Image.Dispose();
					previewPictureBox.Image = null;
				}
				Utilities.DeleteTemporaryFolder(ResetAviTempFolder: false);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Fields are copied in order inside one try. If Convert.ToInt32 throws on non-numeric
		/// text, Name is already updated but TestNumber and Comment keep their old values.
		/// </summary>
		private void UpdateDocumentFromFields()
		{
			try
			{
				document.Name = nameTextBox.Text;
				document.TestNumber = Convert.ToInt32(testNumberTextBox.Text);
				document.Comment = commentTextBox.Text;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The time events and measures windows switch documents only when open and visible. An
		/// exception stops the remaining steps silently.
		/// </summary>
		private void RefreshDocumentView()
		{
			try
			{
				LoadDocumentPhoto();
				ClosePlayers();
				SetPlayModeAppearence(playMode: true, resetPanels: true);
				if (timeEventsWindow != null && timeEventsWindow.Visible)
				{
					timeEventsWindow.ChangeDoc(document);
				}
				if (measuresWindow != null && measuresWindow.Visible)
				{
					measuresWindow.ChangeDoc(document);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// ShowDocumentFields runs outside the try, so its errors reach the caller. If loading the
		/// photo throws, docChangeDlg is not attached to the document.
		/// </summary>
		private void LoadDocumentPhoto()
		{
			ShowDocumentFields();
			try
			{
				Image image;
				if (document.PhotoFile != null && File.Exists(document.PhotoFile))
				{
					image = GifWriter.ImageFromFile(document.PhotoFile);
					document.SetPhoto(true);
				}
				else
				{
					image = Preferences.Generalities.GetDefaultPhoto();
				}
				photoBox.Image = image;
				document.docChangeDlg = OnDocumentChanged;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Only the PDImagChanged reason is handled; it copies the document's limits onto the track
		/// bar. All other reasons are ignored.
		/// </summary>
		private void OnDocumentChanged(kDocChgReasons reason, object owner)
		{
			if (reason == kDocChgReasons.PDImagChanged)
			{
				videoTrackBar.LeftLimitValue = document.GetDBImag();
				videoTrackBar.RightLimitValue = document.GetFNImag();
			}
		}

		private void ShowDocumentFields()
		{
			nameTextBox.Text = document.Name;
			testNumberTextBox.Text = document.TestNumber.ToString();
			dateLabel.Text = document.Date;
			timeLabel.Text = document.Time;
			durationLabel.Text = document.DurationInSec;
			frameRateLabel.Text = document.FrameRate.ToString(StringResources.StringTable.GetString(2528));
			videoCountLabel.Text = document.NbVideo.ToString();
			commentTextBox.Text = document.Comment;
			// A document that has never been saved has no file name, so a placeholder string from
			// the resource table is shown instead.
			if (document.FileName == null)
			{
				fileStatusStrip.Items[0].Text = StringResources.StringTable.GetString(2536);
			}
			else
			{
				fileStatusStrip.Items[0].Text = document.FileName;
			}
		}

		private void SetDocumentDuration(double duration)
		{
			document.Duration = duration;
			durationLabel.Text = document.DurationInSec;
		}

		/// <summary>
		/// Only the first capture graph supplies the rate, and both mFrameRate and the document
		/// receive it. Without graphs, nothing changes.
		/// </summary>
		private void UpdateFrameRateFromStreams()
		{
			if (m_videoCaptureGraph != null && m_videoCaptureGraph.Count > 0)
			{
				document.FrameRate = (mFrameRate = (float)m_videoCaptureGraph[0].GetFrameRate());
				frameRateLabel.Text = mFrameRate.ToString(StringResources.StringTable.GetString(2528));
			}
		}

		/// <summary>
		/// length is in milliseconds and is converted to samples for the track bar. On reset, the
		/// limits span the whole range and the right limit stops one sample before the end: if
		/// length converts to 250 samples, the limits become 0 and 249, and rightLimitTime becomes
		/// length minus one sample's duration. Otherwise the stored millisecond limits are
		/// converted back, so a selection survives reloads.
		/// </summary>
		private void ApplyCursorRange(double length)
		{
			videoTrackBar.SetCursorRange(0L, VidSliderValue.TimeInMillisecToSample(length));
			if (resetCursorRange)
			{
				videoTrackBar.LeftLimitValue = 0L;
				leftLimitTime = 0.0;
				videoTrackBar.RightLimitValue = VidSliderValue.TimeInMillisecToSample(length) - 1;
				rightLimitTime = length - VidSliderValue.SampleToTimeInMillisec(1L);
				// Clearing the flag makes a requested reset apply to one call only.
				resetCursorRange = false;
			}
			else
			{
				videoTrackBar.LeftLimitValue = VidSliderValue.TimeInMillisecToSample(leftLimitTime);
				videoTrackBar.RightLimitValue = VidSliderValue.TimeInMillisecToSample(rightLimitTime);
			}
			videoTrackBar.CursorValueStep = 1L;
		}

		private void ResetSessionDateTime()
		{
			document.ResetSessionDate();
			dateLabel.Text = document.Date;
			timeLabel.Text = document.Time;
		}

		/// <summary>
		/// The change flag is left untouched while ignoreValueChanged is set or when the document
		/// has no video files.
		/// </summary>
		public void SetChanged(bool isChanged)
		{
			if (!ignoreValueChanged && document.VideoFilesPresent)
			{
				document.SetChanged(isChanged);
			}
		}

		public void EnableSaveButton(bool enable)
		{
			saveButton.Enabled = enable;
		}

		/// <summary>
		/// Returns true when the caller may go on. Yes returns Save's result, No returns true so
		/// changes are discarded, and Cancel returns false. When there are no videos or no changes,
		/// no prompt is shown.
		/// </summary>
		private bool ConfirmSaveChanges()
		{
			if (document.VideoFilesPresent && document.GetChanged())
			{
				DialogResult dialogResult;
				if ((dialogResult = Utilities.ShowMessage(this, StringResources.StringTable.GetString(2554), StringResources.StringTable.GetString(2578), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation)) == DialogResult.Yes)
				{
					return Save(false);
				}
				if (dialogResult == DialogResult.No)
				{
					return true;
				}
				return false;
			}
			return true;
		}

		public bool PlayingMode
		{
			get
			{
				return playingMode;
			}
		}

		/// <summary>
		/// In capture mode, a disabled record button is the sign that recording is under way; in
		/// play mode the getter always returns false. The setter calls StartRecording for true
		/// without checking the current state, but stops only when the button is disabled.
		/// </summary>
		public bool RecordingInProgress
		{
			get
			{
				if (!playingMode)
				{
					return !((Control)btnRec).Enabled;
				}
				return false;
			}
			set
			{
				try
				{
					// Recording cannot be started or stopped in play mode; any error while
					// starting or stopping is swallowed.
					if (playingMode)
					{
						return;
					}
					if (value)
					{
						StartRecording(null);
					}
					else if (!((Control)btnRec).Enabled)
					{
						StopRecording();
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Playback counts as running while mRunTogether is set.
		/// </summary>
		public bool Playing
		{
			get
			{
				return mRunTogether;
			}
		}

		public MixingModes MixingMode
		{
			get
			{
				return mCurMixingMode;
			}
		}

		public uint CurrMainMode
		{
			get
			{
				return mainMode;
			}
		}

		public int CurrPointedStream
		{
			get
			{
				return pointedStream;
			}
			set
			{
				pointedStream = value;
			}
		}

		public int CurrNbStream
		{
			get
			{
				return streamCount;
			}
		}

		public NormRect[] StreamRect
		{
			get
			{
				return streamRects;
			}
		}

		/// <summary>
		/// Refreshes the cached mainMode and subMode from the mixer parameters.
		/// </summary>
		public void GetMixingSubMode()
		{
			GetMixerModeParams(out mainMode, out subMode);
		}

		public CMeasureArray Measures
		{
			get
			{
				return document.itsMeasures;
			}
		}

		public float CurrentTime
		{
			get
			{
				return (float)currentTime;
			}
		}

		/// <summary>
		/// nuVideo indexes the document's SyncOffsets directly, and the offset is narrowed to
		/// float.
		/// </summary>
		public float GetVideoOffset(int nuVideo)
		{
			return (float)document.SyncOffsets[nuVideo];
		}

		public int NbVideo
		{
			get
			{
				return document.NbVideo;
			}
		}

		public int VideoPanelsCount
		{
			get
			{
				return videoPanels.Count;
			}
		}

		public List<IVideoPanel> VideoPanels
		{
			get
			{
				return videoPanels;
			}
		}

		public ProjectorCalibForm ProjectorCalibrationForm
		{
			get
			{
				return projectorCalibForm;
			}
			set
			{
				projectorCalibForm = value;
			}
		}

		public int FillingVideoIdx
		{
			get
			{
				return fillingVideoIndex;
			}
		}

		/// <summary>
		/// Returns null when GetGraph finds no graph for that video number.
		/// </summary>
		public Image GetCurrentImage(int nuVideo)
		{
			DSGraph graph = GetGraph(nuVideo);
			if (graph != null)
			{
				return graph.GetCurrentImage();
			}
			return null;
		}

		public CDocument Document
		{
			get
			{
				return document;
			}
		}

		public ToolTip ToolTip
		{
			get
			{
				return toolTip;
			}
		}

		public bool HideMeasures
		{
			get
			{
				return hideMeasures;
			}
		}

		/// <summary>
		/// The default folder is used when the preference asks for it or when no storage folders
		/// are configured. Its path is built once and cached in defaultTempFolder. Otherwise every
		/// configured folder is created if missing, and any CreateDirectory exception reaches the
		/// caller.
		/// </summary>
		private void EnsureTempFolders()
		{
			if (Preferences.Capture.UseDefaultTempFolderForTempAvi || Preferences.Capture.TempAviStorageFolders.Count == 0)
			{
				if (defaultTempFolder == null)
				{
					defaultTempFolder = Preferences.UserFolderPath + StringResources.StringTable.GetString(2608);
				}
				if (!Directory.Exists(defaultTempFolder))
				{
					Directory.CreateDirectory(defaultTempFolder);
				}
				return;
			}
			foreach (string tempAviStorageFolder in Preferences.Capture.TempAviStorageFolders)
			{
				if (!Directory.Exists(tempAviStorageFolder))
				{
					Directory.CreateDirectory(tempAviStorageFolder);
				}
			}
		}

		public StringCollection VideoDeviceNames
		{
			get
			{
				return videoDeviceNames;
			}
		}
	}
}
