using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.Text;

using BioDSLib;
using Ralralin;
using Ralralin.Pref;
using Ralralin.Utility_classes;
using Ralralin.Time_Events;
using Ralralin.Measure;
using Ralralin.Document_Forms.ViewForms;


#region Doing Camera Mix file definition
namespace Ralralin
{
    /// <summary>
    /// Define a Camera Mix Form,
    /// </summary>
    public partial class CameraMixForm : Form, IPrintableContents, IVideoForm, ICameraMixForm
    {
        #region Private methods

        /// <summary>
        /// Switch between placing the video panels rows first and columns first, and rebuild the layout of the form.
        /// </summary>
        private void OnVerticalAxisFirstClick(object sender, EventArgs e)
        {
            verticalAxisFirst = !verticalAxisFirst;
            verticalAxisFirstButton.Image = verticalAxisFirst ? App.Images.ImageResources.GetBitmap36() : App.Images.ImageResources.GetBitmap85();
            // Outside the maximised state the layout is rebuilt under SuspendLayout, with
            // isRebuilding set while it runs. The client size is recorded last, after
            // ResumeLayout.
            if (WindowState != FormWindowState.Maximized)
            {
                isRebuilding = true;
                this.SuspendLayout();
                ArrangeVideoPanels(true);
                ExtendCameraMixFormWithConstraints();
                this.ResumeLayout();
                lastClientSize = ClientSize;
                isRebuilding = false;
                return;
            }
            // When maximised, the same rebuild call is followed by OnFormResize instead.
            ArrangeVideoPanels(true);
            OnFormResize(this, null);
        }

        /// <summary>
        /// Accept the drag only if at least one dropped item is a folder.
        /// </summary>
        private void HandleFolderDragEnter(object sender, DragEventArgs e)
        {
            // Reset on every drag enter so a previous drag's result does not carry over. Any
            // existing folder among the dropped items allows a link drop.
            isFolderDragOver = false;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] dataFile = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (dataFile.Length != 0)
                    foreach (string _folder in dataFile)
                    {
                        if (Directory.Exists(_folder))
                            isFolderDragOver = true;
                    }
            }
        }

        private void HandleFolderDragOver(object sender, DragEventArgs e)
        {
            e.Effect = isFolderDragOver ? DragDropEffects.Link : DragDropEffects.None;
        }

        // Just get a folder name, then process the directory.
        private void HandleFolderDrop(object sender, DragEventArgs e)
        {
            // Every dropped item that is an existing folder is processed in turn; plain files are
            // ignored.
            if (e.Effect == DragDropEffects.Link && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] t = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (t != null)
                    foreach (string dir in t)
                    {
                        if (Directory.Exists(dir))
                        {
                            UseDroppedFolder(dir);
                        }
                    }
            }
        }

        private void HandleImageDragEnter(object sender, DragEventArgs e)
        {
            isImageDragOver = false;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Avoid for non image extensions.
                string[] t = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (t.Length > 0)
                {
                    // Only the first dropped item is checked. It must be an existing file whose
                    // extension, lower-cased, is in the image extension list.
                    if (File.Exists(t[0]) == false)
                        return;

                    string img_ext = Path.GetExtension(t[0]).ToLower();
                    if (Preferences.ImageExtensions.Contains(img_ext))
                        isImageDragOver = true;
                }
            }
        }

        private void HandleImageDragOver(object sender, DragEventArgs e)
        {
            e.Effect = (isImageDragOver) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void HandleImageDrop(object sender, DragEventArgs e)
        {
            if (e.Effect == DragDropEffects.Copy && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string [] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                Image photo;
                // A file that is no image leaves the photo as it is.
                if (files.Length > 0)
                    if (File.Exists(files[0]) && (photo = GifWriter.ImageFromFile(files[0])) != null)
                        SetPhoto(photo);

            }
        }

        /// <summary>
        /// Enable the photo context menu items before it opens.
        /// </summary>
        private void OnPhotoMenuOpening(object sender, CancelEventArgs e)
        {
            clearPhotoMenuItem.Enabled = document.PhotoPresent;
            // Each camera item is enabled only when at least that many video panels exist.
            // GrabFromCamera uses a zero-based index, so camera 1 is index 0.
            fromCamera1MenuItem.Enabled = videoPanels.Count >= 1;
            fromCamera2MenuItem.Enabled = videoPanels.Count >= 2;
            fromCamera3MenuItem.Enabled = videoPanels.Count >= 3;
            fromCamera4MenuItem.Enabled = videoPanels.Count >= 4;
            pasteMenuItem.Enabled = System.Windows.Forms.Clipboard.ContainsImage();
        }

        /// <summary>
        /// Add the copy and paste items to the photo context menu.
        /// </summary>
        private void BuildContextMenu()
        {
            copyMenuItem = new System.Windows.Forms.ToolStripMenuItem(Utilities.GetString("ClipboardCopyToolName"),
                                        App.Images.ImageResources.Copy);
            copyMenuItem.Click += new System.EventHandler(OnCopyClick);
            pasteMenuItem = new System.Windows.Forms.ToolStripMenuItem(Utilities.GetString("PasteImage"), App.Images.ImageResources.GetBitmap81());
            pasteMenuItem.Click += new System.EventHandler(OnPasteClick);
            photoContextMenu.Items.AddRange(new ToolStripItem[] { copyMenuItem, pasteMenuItem });
        }

        /// <summary>
        /// Load the photo from an image file.
        /// </summary>
        private void OnOpenPhotoClick(object sender, EventArgs e)
        {
            Image photo;
            if (openPhotoDialog.ShowDialog() == DialogResult.OK && (photo = GifWriter.ImageFromFile(openPhotoDialog.FileName)) != null)
            {
                SetPhoto(photo);
            }
        }

        private void OnFromCamera1Click(object sender, EventArgs e)
        {
            GrabFromCamera(0);
        }

        private void OnFromCamera2Click(object sender, EventArgs e)
        {
            GrabFromCamera(1);
        }

        private void OnFromCamera3Click(object sender, EventArgs e)
        {
            GrabFromCamera(2);
        }

        private void OnFromCamera4Click(object sender, EventArgs e)
        {
            GrabFromCamera(3);
        }

        private void OnClearPhotoClick(object sender, EventArgs e)
        {
            SetPhoto(null);
        }

        /// <summary>
        /// Paste image from clipboard into the photo box.
        /// </summary>
        private void OnPasteClick(object sender, EventArgs e)
        {
            try
            {
                // Clipboard read failures are swallowed, so a failed paste leaves the photo as it
                // was.
                SetPhoto(System.Windows.Forms.Clipboard.GetImage());
            }
            catch { }
        }

        /// <summary>
        /// Copy the photo box image into clipboard.
        /// </summary>
        private void OnCopyClick(object sender, EventArgs e)
        {
            System.Windows.Forms.Clipboard.SetImage(photoBox.Image);
        }

        #endregion


        #region Properties and methods

        /// <summary>
        /// Return the the image displayed
        /// </summary>
        /// <returns></returns>
        public Image GetPhoto()
        {
            return photoBox.Image;
        }

        /// <summary>
        /// Set and get the photo of the photo displayed
        /// </summary>
        public Image Photo
        {
            get { return photoBox.Image; }
            set
            {
                // Disposes the old image before replacing it, whether the new value is null or
                // not. Anything else still holding a reference to the old box image loses a usable
                // image here.
                if (photoBox.Image != null)
                {
                    photoBox.Image.Dispose();
                }

                if (value != null)
                {
                    // Clones the incoming image so the box owns its own copy; the previous image
                    // was disposed above, so the caller's image is never held here and the caller
                    // stays free to dispose it.
                    photoBox.Image = (Image)value.Clone();
                    document.SetPhoto(true);
                }
                else
                {
                    // A null value marks the document as having no photo, but the box still shows
                    // the default photo, so photoBox.Image is not null afterwards. Use
                    // document.PhotoPresent, not the image, to tell whether a photo was set.
                    document.SetPhoto(false);
                    photoBox.Image = Preferences.Generalities.GetDefaultPhoto();
                }

                // Every assignment, including a clear, also puts the displayed image on the
                // clipboard. On a clear that is the default photo.
                System.Windows.Forms.Clipboard.SetImage(photoBox.Image);
            }
        }

        /// <summary>
        /// Set the Photo Display and add this action in Undo List.
        /// </summary>
        /// <param name="photo"></param>
        public void SetPhoto(Image photo)
        {
            try
            {
                // The photo change goes through an undo command rather than the Photo setter
                // directly, so each load, drop, paste, camera grab or clear can be undone. Any
                // failure while building or adding the command is swallowed and the photo stays
                // unchanged.
                undoManager.AddUndoCommand(new UndoCmd_SetPhoto(this, photo));
            }
            catch { }
        }
        #endregion
        #region Extract current picture from VideoCaptureGraph
        /// <summary>
        /// Called when a photo is available.
        /// </summary>
        private void OnPhotoCaptured(object sender, PhotoEventArgs e)
        {
            Utilities.PlaySound(kSound.Completed2);
            SetPhoto(e.Photo);
        }

        /// <summary>
        /// Extract the current picture of a video and push it into the photo box.
        /// </summary>
        /// <param name="iVideo">The video number</param>
        private void GrabFromCamera(int iVideo)
        {
            Image photo = null;
            try
            {
                DSGraph graph;
                // A camera with no graph, or a graph that returns no image, gives no sound and no
                // photo change. Any exception is swallowed.
                if ((graph = GetGraph(iVideo)) != null)
                    photo = graph.GetCurrentImage();
                if (photo != null)
                {
                    Utilities.PlaySound(kSound.Completed2);
                    SetPhoto(photo);
                }
            }
            catch { }
        }
        #endregion
        #region ShowTimeEvantsWindow
        /// <summary>
        /// Show the TE window and add a Event if already showed.
        /// </summary>
        private void OnAddTimeEventClick(object sender, EventArgs e)
        {
            ShowOrAddTimeEvent(false);
        }
        /// <summary>
        /// Show the time event window. If alwaysCreateTE is true, also add a TE, even if the time event exist.
        /// </summary>
        /// <param name="alwaysCreateTE"></param>
        public void ShowOrAddTimeEvent(bool alwaysCreateTE)
        {
            // Records whether the window was already open before it is shown. On the first call an
            // event is added only when alwaysCreateTE is true, so a first click just opens the
            // window.
            bool showed = (timeEventsWindow != null);
            if (!showed)
                ShowTimeEventsWindow();
            if (showed ||alwaysCreateTE)
            {
                // Play mode uses the playback time; otherwise an event is added only
                // while recording, from the live streams. With neither, nothing is added.
                if (playingMode)
                    AddTimeEvent();
                else if (RecordingInProgress)
                    AddTimeEventRT();
            }
        }

        /// <summary>
        /// This method create a new timeEvent and add it to the list of timeEvents
        /// </summary>
        /// <returns></returns>
        public TimeEvent AddTimeEvent()
        {
            // The new event takes the current array count as its index and a slot for each video.
            // The array is reordered right after adding so it stays sorted, then the document is
            // flagged as changed.
            TimeEvent te = new TimeEvent(document.itsTimeEventArray.Count, (float)currentTime, document.NbVideo);
            document.itsTimeEventArray.Add(te);
            document.itsTimeEventArray.ReorderTimeEvent();
            SetChanged(true);
            return te; // By returning, the te can be update.
        }

        /// <summary>
        /// This method create a new time event for realtime stream and add it to the list of time events
        /// </summary>
        /// <returns></returns>
        public TimeEvent AddTimeEventRT()
        {
            if (m_videoCaptureGraph == null || m_videoCaptureGraph.Count == 0)
                return null;

            // Frame period in milliseconds, e.g. 25 fps gives 40 ms. A frame rate of zero yields
            // infinity here.
            double T = 1000.0 / m_videoCaptureGraph[0].FrameRate; // Ms per frame...
            Double CurrentTimeMS;
            int nbFrames = m_videoCaptureGraph[0].CurrentFramesCount;
            // A non-negative frame count means the stream is counted in frames, so the time is
            // count times period; e.g. 50 frames at 40 ms gives 2000 ms.
            if (nbFrames >= 0)
            { // Launched from pictures...
                CurrentTimeMS = nbFrames * T;
            }
            else
            { // In realtime video 
                // Otherwise the time is taken from the wall clock since the capture monitor
                // started.
                CurrentTimeMS = (DateTime.Now - captureMonitor.StartTime).TotalMilliseconds;
                // Truncates down to a whole number of frames, e.g. 1234 ms at 40 ms per frame
                // gives 30 frames, so 1200 ms.
                CurrentTimeMS = (int)(CurrentTimeMS / T) * T; // Ms number in multiple of frame number.
            }

            // The event gets one image slot per capture graph, and the images are pushed in the
            // order of m_videoCaptureGraph. Unlike AddTimeEvent, this neither reorders the array nor marks
            // the document changed.
            TimeEvent te = new TimeEvent(document.itsTimeEventArray.Count, (float)CurrentTimeMS, m_videoCaptureGraph.Count);
            foreach (VideoCaptureGraph cap in m_videoCaptureGraph)
                te.PushImage(cap.GetCurrentImage());

            document.itsTimeEventArray.Add(te);
            return te; // By returning, the te can be update.
        }

        /// <summary>
        /// Import time events
        /// </summary>
        private void ImportTimeEvents()
        {
            ImportTEForm importTEForm = new ImportTEForm(document.Duration, document.FramePeriod, document.GetCurrentTime(), document.NbVideo);
            importTEForm.InitialDirectory = Preferences.Pressures.defaultPressuresFolder;
            importTEForm.CursorMove += new EventHandler<TimeCursorEventArg>(OnTimeCursorMove);
            if (importTEForm.ShowDialog() == DialogResult.OK)
            {
                foreach (TimeEvent te in importTEForm.ImportedTimeEvents)
                {
                    // An imported event replaces any existing event with the same short name, so
                    // short names stay unique among imported events.
                    TimeEvent teExisting = document.itsTimeEventArray.FindByShortName(te.ShortName);
                    if (teExisting != null)
                    {
                        document.itsTimeEventArray.Remove(teExisting);
                    }

                    // Moves playback to the event's time first so that UpdateTEImages grabs the
                    // frames at that time. forceUpdate is false, so images the event already holds
                    // are kept.
                    SetCurrentTime(te.Time);
                    UpdateTEImages(te, false);
                    document.itsTimeEventArray.Add(te);
                    document.itsTimeEventArray.ReorderTimeEvent();
                }
                ShowTimeEventsWindow();
            }

        }

        private void OnTimeCursorMove(object sender, TimeCursorEventArg e)
        {
            SetCurrentTime(e.Time);
        }
        #endregion
        #region Display and update TimeEvents window

        public TimeEventsWindow GetTimeEventsWindow()
        {
            return timeEventsWindow;
        }

        /// <summary>
        /// Show the Time Event Array window (or bring it to top)
        /// </summary>
        public void ShowTimeEventsWindow()
        {
            if (timeEventsWindow == null)
            {
                timeEventsWindow = new TimeEventsWindow();
                timeEventsWindow.RegisterDoc(document);
                timeEventsWindow.Show();
                VerifyTEsImages();
            }
            else
                timeEventsWindow.BringToFront(); // Window open : we bring it to pointed object.
        }

        public void SetTimeEventsWindow(Form aForm)
        {
            timeEventsWindow = aForm as TimeEventsWindow;
        }

        /// <summary>
        /// Verify the unused images in TE, if the TEWindow is just displayed and if some TE don't have images, display a question for ask if we want build this images.
        /// </summary>
        public void VerifyTEsImages()
        {
            // Asks only when the window shows images and at least one event still needs images.
            // Called right after the window is created, so timeEventsWindow is not null at that
            // point.
            if (timeEventsWindow.ImagesShowed()) // If TE window is on, we ask to update images.
                if (document.itsTimeEventArray.CountTEWithImagesToUpdate() != 0)
                    if (Utilities.ShowError("TimeEventAskForUpdateImages", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        UpdateTEsImages();
                        timeEventsWindow.Refresh();
                    }
        }

        /// <summary>
        /// Update the set of TE in the document without forcing the images update and showing TEWindow.
        /// </summary>
        public void UpdateTEsImages()
        {
            // Saves the current time so playback can be put back after visiting each event.
            double t = GetCurrentTime();
            int i = -1;

            // NextTEWithImagesToUpdate returns a negative index when there are no more events,
            // which ends the loop. Starting from -1 makes the search begin at the first event.
            while ((i = document.itsTimeEventArray.NextTEWithImagesToUpdate(i)) >= 0)
            {
                TimeEvent te = document.itsTimeEventArray[i];
                SetCurrentTime(te.Time, Preferences.Play.DelayAfterTimeEventPositionning);
                // Waits an extra 100 ms on the UI thread after positioning so the players can show
                // the frame before it is grabbed.
                System.Threading.Thread.Sleep(100);
                UpdateTEImages(te, false);
            }

            SetCurrentTime(t);
        }

        /// <summary>
        /// Update a TE images list (of nbViewer images only, other images are preserved...)
        /// </summary>
        /// <param name="te"></param>
        public void UpdateTEImages(TimeEvent te, bool forceUpdate = true)
        {
            try
            {
                // Only the first NbVideo slots are touched; any further images in the event are
                // left as they are. Any exception stops the loop and is swallowed, so some slots
                // may stay stale.
                for (int i = 0; i < document.NbVideo; i++)
                {
                    if (forceUpdate || !te.ImageUpdated(i))
                    {
                        te.SetImage(i, videoPlayers[i].GetCurrentImage());
                    }
                }
            }
            catch { }
        }

        #endregion
        #region Display or hide the Measure Window and mesure tools
        /// <summary>
        /// Add menu items for managing mesure tools when the measure drop down opens.
        /// </summary>
        private void OnDropDownOpening(object sender, System.EventArgs e)
        {
            // The overlay item is created once, on the first opening. Later openings only refresh
            // its icon and text to match hideMeasures.
            if (toggleOverlaysMenuItem == null)
            {
                measureDropDown.DropDownItems.Add(new ToolStripSeparator());
                toggleOverlaysMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                toggleOverlaysMenuItem.Click += new System.EventHandler(OnToggleOverlays);

                measureDropDown.DropDownItems.Add(toggleOverlaysMenuItem);
            }


            toggleOverlaysMenuItem.Image =  (hideMeasures ? App.Images.ImageResources.GetBitmap42()  : App.Images.ImageResources.GetBitmap43());
            toggleOverlaysMenuItem.Text = hideMeasures ? Utilities.GetString(CategoryMess.Info, "MeasureMenuEnableCalibPtsNxLocation") : Utilities.GetString(CategoryMess.Info, "MeasureMenuDisableCalibPtsNxLocation");
            AddMeasureMenuItems();
        }

        private void OnToggleOverlays(object sender, EventArgs e)
        {
            hideMeasures = !hideMeasures;
            foreach (IVideoPanel panel in videoPanels)
            {
                ((VideoPanel)panel).Refresh();
            }
        }

        public StaticMeasure.MeasureModes MeasureMode
        {
            get { return measureMode; }
            set
            {
                // Setting the same mode again does nothing, unless calibration point mode is on.
                // In that case it still runs, so calibration mode is left even when the mode is
                // unchanged.
                if (!calibPtsMode && measureMode == value)
                    return;

                calibPtsMode = false;
                measureMode = value;
                switch (value)
                {
                    case StaticMeasure.MeasureModes.None :
                        {
                            measureDropDown.Image = measureNoneMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.ZoomIn :
                        {
                            measureDropDown.Image = zoomInMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.ZoomOut :
                        {
                            measureDropDown.Image = zoomOutMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.HorizRef :
                        {
                            measureDropDown.Image = horizRefMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.Distance :
                        {
                            measureDropDown.Image = distanceMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.Angle3P :
                        {
                            measureDropDown.Image = angle3PMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.Angle2V :
                        {
                            measureDropDown.Image = angle2VMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.AngleH :
                        {
                            measureDropDown.Image = angleHMenuItem.Image;
                            break;
                        }
                    case StaticMeasure.MeasureModes.AngleV :
                        {
                            measureDropDown.Image = angleVMenuItem.Image;
                            break;
                        }
                }
            }
        }

        private void OnMeasureNoneClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.None;
        }

        private void OnZoomInClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.ZoomIn;
        }

        private void OnZoomOutClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.ZoomOut; 
        }

        private void OnHorizRefClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.HorizRef;
        }

        private void OnDistanceClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.Distance;
        }

        private void OnAngle3PClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.Angle3P;
        }

        private void OnAngle2VClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.Angle2V;
        }

        private void OnAngleHClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.AngleH;
        }

        private void OnAngleVClick(object sender, EventArgs e)
        {
            MeasureMode = StaticMeasure.MeasureModes.AngleV;
        }
        /// <summary>
        /// Add the calibration menu items to the measure drop down.
        /// </summary>
        private void AddMeasureMenuItems()
        {
            // Each calibration item is created only once, so repeated openings of the drop down do
            // not add duplicates.
            if (calibrateMenuItem == null)
            {
                measureDropDown.DropDownItems.Add(new ToolStripSeparator());
                calibrateMenuItem = new System.Windows.Forms.ToolStripMenuItem(Utilities.GetString(CategoryMess.Info, "MeasEnterCalibPts"));
                calibrateMenuItem.Image = App.Images.ImageResources.calib_points();
                calibrateMenuItem.Click += new System.EventHandler(OnCalibrateClick);

                measureDropDown.DropDownItems.Add(calibrateMenuItem);
                
            }
            if (projectorCalibMenuItem == null)
            {
                projectorCalibMenuItem = new System.Windows.Forms.ToolStripMenuItem(Utilities.GetString(CategoryMess.Info, "MeasEnterProjCalib"));
                projectorCalibMenuItem.Image = App.Images.ImageResources.GetBitmap08();
                projectorCalibMenuItem.Click += new System.EventHandler(OnProjectorCalibClick);

                measureDropDown.DropDownItems.Add(projectorCalibMenuItem);
            }
        }

        public bool EnterCalibPtsMode
        {
            get { return calibPtsMode; }
        }
        private void OnCalibrateClick(object sender, EventArgs e)
        {
            // Clears the measure mode first, because the setter resets calibPtsMode to false;
            // calibration mode is switched on only afterwards.
            MeasureMode = StaticMeasure.MeasureModes.None;
            calibPtsMode = true;
            measureDropDown.Image = App.Images.ImageResources.calib_points();
        }

        private void OnProjectorCalibClick(object sender, EventArgs e)
        {
            ProjectorCalibForm.ShowProjectorCalibForm(this, videoPanels);
        }

        /// <summary>
        /// Return the Measure Window
        /// </summary>
        public MeasuresWindow GetMeasuresWindow()
        {
            return measuresWindow;
        }
        /// <summary>
        /// Show Measures Window, indeed bring it front if already shows
        /// </summary>
        public void ShowMeasuresWindow()
        {
             if (measuresWindow == null)
            {
                measuresWindow = new MeasuresWindow();
                measuresWindow.RegisterDoc(document);
                measuresWindow.Show();
            }
            else
                measuresWindow.BringToFront(); // Window open : we bring it to pointed object.
        }

        public void SetMeasuresWindow(Form aForm)
        {
            if (aForm == null)
            {
                measuresWindow = null;
                return;
            }

            measuresWindow = aForm as MeasuresWindow;
        }
        #endregion
        #region Event treatments
        private void OnShowMeasuresClick(object sender, EventArgs e)
        {
            ShowMeasuresWindow();
        }

        #endregion
    }
}
#endregion
