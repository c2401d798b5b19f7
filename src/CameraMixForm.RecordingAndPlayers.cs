/*
 * Drives recording and playback in the camera mix form. Recording starts on the UI thread, builds
 * a CaptureMonitor and runs its Monitor method on a worker thread. That monitor calls
 * OnCaptureStarted and OnCaptureEnded, and each of them re-invokes itself on the UI thread before
 * it touches graphs, buttons or the document. Playback builds VideoPlayer instances in one of
 * three ways: one per document video when there is no mixing, one mixer player in a mixing mode,
 * or a single player for the full view of one video. ClosePlayers saves volumes into
 * mPlayersVolume so the rebuilt players get them back. RebuildPlayers then derives the frame
 * period and rate and sets the trackbar limits from the document's common times.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BioDSLib;
using Ralralin.Pref;
using Ralralin.Registering;
using RiffGT;
using SAGAControlsLib1;

namespace Ralralin
{
    public partial class CameraMixForm : Form, IPrintableContents, IVideoForm, ICameraMixForm
    {
        /// <summary>
        /// The audio button is enabled only when at least one audio device name is known. Its image
        /// still follows the audioCaptureEnabled flag, even while the button is disabled.
        /// </summary>
        void UpdateToolbarImages()
        {
            btnAudio.Enabled = ((audioDeviceNames != null) && (audioDeviceNames.Count > 0));
            btnAudio.ThemedImage = audioCaptureEnabled ? 
                App.Images.ImageResources.GetBitmap47() : App.Images.ImageResources.GetBitmap45();
            btnCam.Image = audioCaptureEnabled ? App.Images.ImageResources.GetBitmap46() : App.Images.ImageResources.GetBitmap44();
        }



        /// <summary>
        /// A null or empty device list turns audio capture off even when the flag is set, so
        /// callers never try audio without a device.
        /// </summary>
        private bool AudioCaptureEnabled
        {
            get { return audioCaptureEnabled && (audioDeviceNames != null) && (audioDeviceNames.Count > 0); }
        }

        void OnPreviewClick(object sender, System.EventArgs e)
        {
            btnPlay.Enabled = false;
            btnPause.Enabled = true;
            btnRec.Enabled = true;
            SendActionToGraphs(dsConst.MC_Preview);
        }

        /// <summary>
        /// Record is disabled here, and StartRecording returns at once while Record is disabled, so
        /// a capture cannot begin from the paused state.
        /// </summary>
        void OnPauseClick(object sender, System.EventArgs e)
        {
            btnPlay.Enabled = true;
            btnPause.Enabled = false;
            btnRec.Enabled = false;
            SendActionToGraphs(dsConst.MC_Pause);
        }


        void OnRecordClick(object sender, System.EventArgs e)
        {
            StartRecording(null);
        }

        /// <summary>
        /// The Record button doubles as a guard: a call made while a capture runs, or after Pause,
        /// does nothing. The optional callback is added to EndAcqDlg alongside OnCaptureEnded, so
        /// both are notified when the capture ends.
        /// </summary>
        public void StartRecording(EndAcqCallBack endRecordingCallBack)
        {
            if (!btnRec.Enabled)
                return;

            // Field edits are pushed into the document first. NewDocRecorded stays false until
            // FinishRecording sets it, which happens only after a capture with a positive
            // duration.
            UpdateDocumentFromFields();
            btnRec.Enabled = false;
            btnStop.Enabled = true;
            btnPlay.Enabled = false;
            btnAudio.Enabled = btnCam.Enabled = false;
            btnCleanUpVideos.Enabled = false;
            document.NewDocRecorded = false;

            txtInformation.Text = Utilities.GetString("Str_PreparingCaptureFiles");

            ShowElapsedTime(TimeSpan.Zero);

            // With AboutForm visible, the delay comes from durationUpDown in seconds, converted to
            // milliseconds with a floor of 1000. For example, 0.4 gives 400, which is raised to
            // 1000, while 2.5 gives 2500. Otherwise the delay is a fixed 500 ms.
            if (AboutForm.IsVisible())
            {
                mAcqDelay = (int)(durationUpDown.Value * 1000);
                if (mAcqDelay < 1000)
                    mAcqDelay = 1000;
            }
            else
            {
                mAcqDelay = 500;
            }

            captureMonitor = new CaptureMonitor(this, new StartAcqCallback(OnCaptureStarted), new EndAcqCallBack(OnCaptureEnded), mAcqDelay,
                CaptOptionsForm.DelayCapture, CaptOptionsForm.CaptureDelay);

            if (endRecordingCallBack != null)
                captureMonitor.EndAcqDlg += endRecordingCallBack;

            captureMonitor.ProgressChanged += OnElapsedTimeChanged;
            // Joining any earlier capture thread keeps at most one monitor thread running, and the
            // UI thread blocks until that thread ends. OnCaptureEnded normally clears mThreadCapt,
            // so this Join is usually skipped.
            if (mThreadCapt != null)
                mThreadCapt.Join();

            // Monitor runs on this thread, so both callbacks arrive off the UI thread and must
            // marshal themselves back.
            mThreadCapt = new Thread(captureMonitor.Monitor);
            mThreadCapt.Name = "CaptThread";

            mThreadCapt.Start();
        }

        /// <summary>
        /// Invoke is synchronous, so the capture thread waits here until the graphs are ready. With
        /// audio, all graphs are reconnected. Without audio, cameras are refreshed only when
        /// DirectShow preview during capture is off.
        /// </summary>
        void OnCaptureStarted()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new StartAcqCallback(OnCaptureStarted));
            }
            else
            {
                if (AudioCaptureEnabled)
                    ReconnectAllGraphs(Preferences.Capture.DirectShowPreviewInCapture);
                else if (!Preferences.Capture.DirectShowPreviewInCapture)
                    RefreshCameras(true, false);

                RefreshVideoLayout();
                // Time events and measures from the previous content are dropped, and imported
                // video is suppressed, before synchronized recording starts, so the new files
                // replace them.
                document.itsTimeEventArray.Clear();
                document.itsMeasures.Clear();

                document.SuppressImportedVideo();
                SendActionToGraphs(dsConst.MC_StartSyncRecording);
                ApplyCallbackModes();
            }
        }

        /// <summary>
        /// A zero or negative duration skips the stop and finish steps. The buttons are still
        /// restored, and auto-save still runs, whatever the duration.
        /// </summary>
        void OnCaptureEnded(long duration)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EndAcqCallBack(OnCaptureEnded), duration);
            }
            else
            {
                if (duration > 0)
                {
                    SendActionToGraphs(dsConst.MC_StopRecording);
                    foreach (VideoPanel vp in videoPanels)
                        vp.UpdateCameraPanelEnd(true);
                    FinishRecording(duration);
                }

                btnRec.Enabled = true;
                btnStop.Enabled = false;
                btnPlay.Enabled = true;
                btnAudio.Enabled = (audioDeviceNames != null) && (audioDeviceNames.Count > 0);
                btnCam.Enabled = true;
                btnCleanUpVideos.Enabled = true;

                if (CaptOptionsForm.AutoSave)
                    DoSaveAs(CaptOptionsForm.NextCmxFileName);

                // Clearing the monitor turns ForceStopAcq into a no-op. A null thread lets the
                // next StartRecording skip its Join.
                captureMonitor = null;
                mThreadCapt = null;
            }
        }

        private void OnStopClick(object sender, System.EventArgs e)
        {
            ForceStopAcq();
        }

        //to force the stop of an asynchronous capture
        void ForceStopAcq()
        {
            // Only a flag is set here and nothing waits for the capture thread. When no capture is
            // running, the call does nothing.
            if (captureMonitor != null)
                captureMonitor.ForceToStop = true;
        }

        void FinishRecording(long duration)
        {
            // Cameras are refreshed and the document is marked as having video files with no sync
            // offsets before the duration from the monitor is applied.
            RefreshCameras(true);
            Utilities.PlaySound(kSound.Completed);
            document.SetVideoFilesPresent();
            document.ClearSyncOffsets();
            document.NewDocRecorded = true;
            SetDocumentDuration(duration);
            ResetSessionDateTime();
            UpdateFrameRateFromStreams();
            RequestCursorReset();
            txtInformation.Text = Utilities.GetString("Str_CaptureFinished");
            // The new test is shown in play mode once the capture thread has ended.
            BeginInvoke(new MethodInvoker(delegate { SetPlayModeAppearence(true, true, true); }));
        }


        /// <summary>
        /// mCaptOptionsForm changes only here and in SetCaptOptionsForm. While it holds a form,
        /// that form is brought forward instead of a second one being created.
        /// </summary>
        public void ShowCaptOptionsForm()
        {
            if (mCaptOptionsForm == null)
            {
                mCaptOptionsForm = new CaptOptionsForm();
                mCaptOptionsForm.RegisterAppForm(this);
                mCaptOptionsForm.Show();
            }
            else
                mCaptOptionsForm.BringToFront();
        }

        /// <summary>
        /// The as-cast yields null for any form that is not a CaptOptionsForm, so both branches can
        /// leave the field null.
        /// </summary>
        public void SetCaptOptionsForm(Form aForm)
        {
            if (aForm != null)
                mCaptOptionsForm = aForm as CaptOptionsForm;
            else
                mCaptOptionsForm = null;
        }

        #region IVideoForm implementation
        public List<VideoPlayer> VideoPlayers
        {
            get { return videoPlayers; }
        }

        /// <summary>
        /// The index is zero-based into videoPlayers. In the full view or a mixing mode only index
        /// 0 exists, so any other index returns null.
        /// </summary>
        public VideoPlayer GetVideoPlayer(int nuVideo)
        {
            if ((videoPlayers != null) && (nuVideo >= 0) && (nuVideo < videoPlayers.Count))
                return videoPlayers[nuVideo];

            return null;
        }

        public double GetCurrentTime()
        {
            return currentTime;
        }

        /// <summary>
        /// Place the video players streams as the common time is 
        /// equal to this time
        /// </summary>
        /// <param name="time"> Time in milliseconds. </param>
        public void SetCurrentTime(double time)
        {
            // Passing -1 skips the sleep. The document broadcast below is sent even when no stream
            // was repositioned.
            SetCurrentTime(time, -1);
            document.BroadcastDocChanged(kDocChgReasons.NewCurrentTime, this);
        }

        /// <summary>
        /// Place the video players streams as the common time is 
        /// equal to this time
        /// </summary>
        /// <param name="time"> Time in milliseconds. </param>
        /// <param name="sleepDelay"> Time to wait for the videos to be updated. </param>
        public void SetCurrentTime(double time, int sleepDelay)
        {
            // Streams are repositioned only when the time actually changes and playback is not
            // running together in play mode, or while recording; otherwise just the displayed
            // text is updated.
            if ((time != currentTime) &&
                 ((playingMode && !mRunTogether) || RecordingInProgress))
            {
                // The trackbar works in sample indexes, and the conversion uses the Period that
                // RebuildPlayers set on VidSliderValue.
                videoTrackBar.CursorValue = VidSliderValue.TimeInMillisecToSample(time);
                UpdateTimeDisplay(time);
                // Without mixing, ShowTime positions the players, and a non-negative delay (for
                // example 40 ms) gives them time to repaint. With mixing, only the one mixer
                // player and the optional PIP player are positioned.
                if (mCurMixingMode == MixingModes.None)
                {
                    ShowTime(time);
                    if (sleepDelay >= 0)
                        System.Threading.Thread.Sleep(sleepDelay);
                }
                else
                {
                    videoPlayers[0].SetPosition(time);
                    if (mPlayerPIP != null)
                        mPlayerPIP.SetPosition(time);
                }

                // currentTime changes only in this branch, so a request for the same time is never
                // seeked again.
                currentTime = time;
            }
            else
                UpdateTimeDisplay(time);
        }

        public void StepCurrentTime(int step)
        {
            // The step counts trackbar positions, not milliseconds.
            videoTrackBar.MoveCursorSteps(step);
        }
        #endregion

        void UpdateTimeDisplay(double time)
        {
            // mEdgeDectected latches to true the first time a displayed time reaches
            // mRestoredFirstCommonTime, and it is never reset here.
            if (!mEdgeDectected && (time >= mRestoredFirstCommonTime))
                mEdgeDectected = true;

            txtTimeDisplay.Text = Utilities.GetTimeString(time, Preferences.Play.TimeFormat);
            // Refresh repaints the text at once instead of waiting for the message loop.
            txtTimeDisplay.Refresh();
        }

        /// <summary>
        /// The popup takes its images from mimageList16. Either a right click or a long click (100
        /// ms) on the mix-modes button opens it. On any exception during setup, the popup is
        /// disposed and set to null.
        /// </summary>
        void InitMixingModePalette()
        {

            try
            {
                paletteVideoMixModes = new ImageListPopup();
                if (paletteVideoMixModes != null)
                {
                    paletteVideoMixModes.EnableDragDrop = true;
                    paletteVideoMixModes.Init(mimageList16, 8, 8, 7, 1);
                    paletteVideoMixModes.ItemClick += new ImageListPopupEventHandler(OnMixingModeSelected);
                    bsMixModes.RightClick += new EventHandler(ShowMixingModePalette);
                    bsMixModes.LongClick += new EventHandler(ShowMixingModePalette);
                    bsMixModes.LongClickDelay = 100;
                }
            }
            catch
            {
                if (paletteVideoMixModes != null)
                {
                    paletteVideoMixModes.Dispose();
                    paletteVideoMixModes = null;
                }
            }
        }

        void ShowMixingModePalette(object obj, EventArgs aArgs)
        {
            // The horizontal offsets of the strip, button, left split panel and left tool panel
            // are added up, and so are the vertical ones of the strip, button bottom, top toolbar
            // and top panel. The sum is then converted from client to screen coordinates, so the
            // popup opens just under the button.
            Point pos = PointToScreen(new Point(mixModesStrip.Location.X + bsMixModes.Left + this.splitContainer.Panel1.Width + this.toolStripContainer.LeftToolStripPanel.Width,
                mixModesStrip.Location.Y + bsMixModes.Bottom + toolStrip1.Height + toolStripContainer.TopToolStripPanel.Height));


            paletteVideoMixModes.Show(pos.X, pos.Y);
            bsMixModes.Select();
        }

        void OnMixingModeSelected(object obj, ImageListPopupEventArgs aArgs)
        {
            MixingModes currentMode = mCurMixingMode;
            // The selected item index is cast straight to MixingModes, and the same number indexes
            // mimageList16. The palette order must therefore match the enum values.
            MixingModes newMode = (MixingModes)aArgs.SelectedItem;

            // Nothing happens when the current mode is picked again. On failure, the previous mode
            // is rebuilt, and the layout steps run in both cases.
            if (aArgs.SelectedItem != (int)mCurMixingMode)
            {
                try
                {
                    SetCurrentMode(newMode);
                    bsMixModes.ThemedImage = new Bitmap(mimageList16.Images[(int)mCurMixingMode]);
                }
                catch
                {
                    Utilities.ShowMessage(this, null,
                        "An error occurred",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    SetCurrentMode(currentMode);
                }
                
                ArrangeVideoPanels(true);
                ComputeReducedForm();
                ExtendCameraMixForm();
            }
        }

        /// <summary>
        /// Playback is stopped and the players are closed before the mode changes, so no graph
        /// outlives its mode. When playing together, a mixing mode runs its single mixer player,
        /// and no mixing with VideosPlayThemselves starts each video itself. When not playing
        /// together, OnPlayClick is called.
        /// </summary>
        void SetCurrentMode(MixingModes modeToSet)
        {
            videoTrackBar.Play(false, false);
            ClosePlayers();

            mCurMixingMode = modeToSet;
            RebuildPlayers(false);

            if (mRunTogether)
            {
                videoTrackBar.Play(true, true);
                if (mCurMixingMode != MixingModes.None)
                {
                    videoPlayers[0].DoAction(dsConst.MC_Run, 0);
                    return;
                }
                else
                {
                    if (Preferences.Play.VideosPlayThemselves)
                    {
                        StartEachVideoSelf();
                        return;
                    }
                }
            }
            else
                OnPlayClick(this, null);
        }

        public void ReInitMovies()
        {
            // This is the same rebuild as a mode change, but with a forced resize of the form.
            ClosePlayers();
            RebuildPlayers(true);
        }

        /// <summary>
        /// First, the players for the current mode are built. Then the frame rate is found, trying
        /// the first player's frame period, then the AVI header of the first file, then
        /// ImagesToAvi, and finally a default of 25 fps (40 ms).
        /// </summary>
        void RebuildPlayers(bool forceToResize)
        {
            if (mCurMixingMode == MixingModes.None)
            {
                LoadVideoPlayers(forceToResize);
                PIPToolStripMenuItem.Enabled = true;
            }
            else
            {
                PIPToolStripMenuItem.Enabled = false;
                uint mixModeDisplayAsMosaic, mixModeMixingMethod;
                GetMixerModeParams(out mixModeDisplayAsMosaic, out mixModeMixingMethod);
                CreateMixerPlayer(mixModeDisplayAsMosaic, mixModeMixingMethod);
                OnFormResize(this, null);
            }

            // A 40 ms period from the first player gives 1000 / 40 = 25 fps.
            if ((videoPlayers.Count > 0) && (videoPlayers[0].GetFramePeriod(ref mPeriod) == 0) && (mPeriod > 0))
                mFrameRate = 1000 / mPeriod;
            else
            {
                // MJPEG streams ??
                DecodeHeader aviHeader = RiffParser.GetAviHeader(document.GetVideoFileName(1));
                if (aviHeader != null)
                {
                    // An AVI rate of 30 gives a period of 1000.0 / 30, about 33.33 ms.
                    mFrameRate = aviHeader.VideoDataRate;
                    mPeriod = 1000.0 / mFrameRate;
                }
                else if (ImagesToAvi.GetFrameRate(document.GetVideoFileName(1), ref mFrameRate) == 0)
                    mPeriod = 1000 / mFrameRate;
                else
                {
                    mFrameRate = 25;
                    mPeriod = 40;
                }
            }
            document.FrameRate = mFrameRate;
            VidSliderValue.Period = mPeriod;
            ApplyCursorRange(document.Duration);

            if (OtherDocumentIsOpenned())
                OtherDocOpen();

            // The play interval is truncated to whole milliseconds (33.33 becomes 33). The cursor
            // starts at the left limit, which is the first common time.
            videoTrackBar.SetPlayInterval((int)mPeriod);
            videoTrackBar.LeftLimitValue = VidSliderValue.TimeInMillisecToSample(document.FirstCommonTime);
            videoTrackBar.RightLimitValue = VidSliderValue.TimeInMillisecToSample(document.LastCommonTime);
            videoTrackBar.CursorValue = videoTrackBar.LeftLimitValue;
            // SetCurrentTime repositions streams only in play mode or while recording, so ShowTime
            // is called right after to show the frames.
            SetCurrentTime(VidSliderValue.SampleToTimeInMillisec(videoTrackBar.CursorValue));
            ShowTime(currentTime);
        }

        /// <summary>
        /// Mosaic modes map to Divide, with a vertical or horizontal method, for 2 or 3 videos. PIP
        /// and Blend use their own mixer modes with method 0. Any other mode gets 0 for both.
        /// </summary>
        void GetMixerModeParams(out uint mixModeDisplayAsMosaic, out uint mixModeMixingMethod)
        {
            mixModeDisplayAsMosaic = (uint)mCurMixingMode;
            mNuMosaicVideo = 0;

            switch (mCurMixingMode)
            {
                case MixingModes.Verti1:
                    mixModeDisplayAsMosaic = BioDSLib.MIXER_MODE.Divide;
                    mixModeMixingMethod = BioDSLib.MIXER_MODE.Vertical;
                    mNuMosaicVideo = 2;
                    break;
                case MixingModes.Horiz1:
                    mixModeDisplayAsMosaic = BioDSLib.MIXER_MODE.Divide;
                    mixModeMixingMethod = BioDSLib.MIXER_MODE.Horizontal;
                    mNuMosaicVideo = 2;
                    break;
                case MixingModes.Verti2:
                    mixModeDisplayAsMosaic = BioDSLib.MIXER_MODE.Divide;
                    mixModeMixingMethod = BioDSLib.MIXER_MODE.Vertical;
                    mNuMosaicVideo = 3;
                    break;
                case MixingModes.Horiz2:
                    mixModeDisplayAsMosaic = BioDSLib.MIXER_MODE.Divide;
                    mixModeMixingMethod = BioDSLib.MIXER_MODE.Horizontal;
                    mNuMosaicVideo = 3;
                    break;
                case MixingModes.PIP:
                    mixModeDisplayAsMosaic = BioDSLib.MIXER_MODE.PIP;
                    mixModeMixingMethod = 0;
                    break;
                case MixingModes.Blend:
                    mixModeDisplayAsMosaic = BioDSLib.MIXER_MODE.Mix;
                    mixModeMixingMethod = 0;
                    break;
                default:
                    mixModeDisplayAsMosaic = 0;
                    mixModeMixingMethod = 0;
                    break;
            }

            // A mosaic count of zero, or one above the number of videos, is clamped to that
            // number. For example, Verti2 with 2 videos gives 2, and PIP with 4 videos gives 4.
            if ((mNuMosaicVideo == 0) || (mNuMosaicVideo > document.NbVideo))
                mNuMosaicVideo = document.NbVideo;
        }

        void ClosePlayers()
        {
            if ((videoPlayers != null) && (videoPlayers.Count > 0))
            {
                // The loop walks backwards so that RemoveAt never shifts an index that has not
                // been visited yet. Each panel is locked while its player is disposed, then
                // cleaned and kept.
                for (int cmpVid = videoPlayers.Count - 1; cmpVid >= 0; cmpVid--)
                {
                    VideoPanel c = videoPanels[cmpVid] as VideoPanel;
                    if (c != null)
                        c.Lock();
                    // Volumes are saved before the players are disposed so that the rebuilt
                    // players get them back. In mixing mode each mixer input is mapped back to its
                    // 1-based video identifier; the one player of the single view is its video's.
                    if (mCurMixingMode == MixingModes.None)
                        mPlayersVolume[(mLastFullScreenSelectedVideo >= 0) ? mLastFullScreenSelectedVideo : cmpVid] = videoPlayers[cmpVid].GetUnmutedVolume(0);
                    else
                    {
                        // Mixer inputs carry 1-based video identifiers, so identifier 3 saves its
                        // volume into slot 2.
                        int count = videoPlayers[0].CountOfSources;
                        for (var inputNu = 0; inputNu < count; inputNu++)
                            mPlayersVolume[mVideoIdentifiersInMixer[inputNu] - 1] = videoPlayers[0].GetUnmutedVolume(inputNu);
                    }

                    videoPlayers[cmpVid].DoAction(dsConst.MC_Stop, 0);
                    videoPlayers[cmpVid].Dispose();
                    videoPlayers.RemoveAt(cmpVid);
                    if (c != null)
                    {
                        c.Clean();
                        c.Unlock();
                    }
                }
            }
        }

        int ConfigurePlayerGraph(VideoPlayer player)
        {
            // Preference bits are combined into one mask. For example, aspect adjust on and YUV
            // off give 4 | 24 | 1024 = 1052. The result returned is that of setting the background
            // color.
            uint mixingPref = Preferences.Play.AspectRatioAdjust ? 4u : 1u;

            mixingPref |= 24u;
            mixingPref |= Preferences.Play.YuvRendering ? 2048u : 1024u;

            player.SetMixingPref(mixingPref);
            return player.SetBackgroundColor(BackColor);
        }

        void LoadVideoPlayers(bool forceToResize)
        {
            double dur = 0;
            VideoPlayer player;
            var maxVidDur = 0.0;
            var res = -1;

            // Auto play on the trackbar is used when there are more videos than
            // MaxSimulAutoPlayVideo, or when videos do not play themselves. For example, with a
            // maximum of 4 and 6 videos it is on.
            videoTrackBar.AutoPlayEnabled = (document.NbVideo > Preferences.Play.MaxSimulAutoPlayVideo) ||
                                          !Preferences.Play.VideosPlayThemselves;
            mVideosDuration = new double[document.NbVideo];
            for (var vid = 0; vid < document.NbVideo; vid++)
            {
                if (vid < videoPlayers.Count)
                    videoPlayers[vid].Dispose();

                VideoPanel vp;
                // Existing panels are reused and renumbered. A new panel is sized like the first
                // panel and forwards captured photos.
                if (vid >= videoPanels.Count)
                {
                    vp = new VideoPanel(vid, this);
                    videoPanels.Add(vp);
                    splitContainer.Panel2.Controls.Add(vp);
                    vp.Size = new Size(videoPanels[0].Width, videoPanels[0].Height);
                    vp.PhotoCapturedEvent += OnPhotoCaptured;
                }
                else
                {
                    vp = videoPanels[vid] as VideoPanel;
                    vp.VideoId = vid;
                    vp.UpdateDelegates();
                    vp.UpdateDoc();
                }

                player = new VideoPlayer(vp, Handle, Preferences.Play.PlayRendererType, 1, vid);
                videoPlayers.Add(player);
                if (Preferences.Play.PlayRendererType == RendererTypes.None)
                    player.SetNumberOfStreams(1);//avoid any IRenderer creation

                res = ConfigurePlayerGraph(player);

                var deinterlaceMode = Preferences.Play.DeinterlaceMode;
                if (Preferences.Play.UseBicxDecoderForMjpeg)
                    res = player.AddBicxDecoderFilter();

                // Document video files are numbered from 1, hence vid + 1. An error is shown but
                // the loop goes on with the next video.
                res = player.AddSrcFileName2(document.GetVideoFileName(vid + 1), ref deinterlaceMode, Preferences.Play.UpperFieldFirst);
                if (res != 0)
                    Utilities.ShowError(BioDSLib.Utilities.GetErrorMessage(res),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                player.Mute = mAllMute;
                // The volume saved by ClosePlayers for this video is restored here.
                player.Volume = mPlayersVolume[vid];

                vp.VideoPlayer = player;

                res = player.FitToContainer(null);
                if (res != 0)
                    Utilities.ShowError(BioDSLib.Utilities.GetErrorMessage(res),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                // This flag is overwritten on each pass, so it ends up reflecting the last video
                // loaded.
                mDeinterlaceOn = (deinterlaceMode != 0);

                player.GetDuration(ref dur);
                mVideosDuration[vid] = dur;
                if (dur > maxVidDur)
                    maxVidDur = dur;

                player.PlaceAutomatically(MIXER_MODE.Divide, 0);
                player.DoAction(dsConst.MC_RunAndPause, 0);
                SetVideoMetadata(vid, false);
                document.itsMeasures.SetMeasuresOfContainer(vp, vid);
            }

            // Panels left over from an earlier, larger video count are disposed from the end.
            for (var vid = videoPanels.Count - 1; vid >= document.NbVideo; vid--)
            {
                videoPanels[vid].Dispose();
                videoPanels.RemoveAt(vid);
            }

            // When not maximized and the size ratio is kept without a forced resize, the form is
            // extended only if ComputeReducedForm reports a change or the full view is being left.
            // A forced resize uses the constraint path, with isRebuilding set. When maximized, the
            // panels are arranged and the resize handler runs.
            if (WindowState != FormWindowState.Maximized)
            {
                if (Preferences.Generalities.PreserveVideoSizeRatio && !forceToResize)
                {
                    if (ComputeReducedForm() || forceLayoutRefresh)
                    {
                        ExtendCameraMixForm();
                    }
                }
                else if (forceToResize)
                {
                    ArrangeVideoPanels(true);
                    isRebuilding = true;
                    ExtendCameraMixFormWithConstraints();
                    isRebuilding = false;
                }
            }
            else
            {
                ArrangeVideoPanels(true);
                OnFormResize(this, null);
            }

            // The document decides the duration from the per-video durations, so the running
            // maximum is replaced here.
            maxVidDur = document.ComputeDuration(mVideosDuration);
            SetDocumentDuration(maxVidDur);

            ShowTime(currentTime);
            RefreshVideoLayout();
        }

        public void OnVideoPlayerDoubleClic(int nuVideo)
        {
            // Full-view toggling applies only in play mode, without mixing and when not playing
            // together.
            if (!playingMode || (mCurMixingMode != MixingModes.None) || mRunTogether)
                return;

            // forceLayoutRefresh doubles as the full-view flag: false enters the single view of
            // nuVideo, and true goes back to all videos. On entry, the first source and mixer
            // volumes are saved and set to 1. On exit, they are restored.
            if (!forceLayoutRefresh)
            {
                mLastFullScreenSelectedVideo = nuVideo;
                if (mSourceVol != null)
                {
                    mSavedSourceVol = mSourceVol[0];
                    mSourceVol[0] = 1f;
                }

                if (mMixerSrc0Vol != null)
                {
                    mPlayerPIPVol = mMixerSrc0Vol[0];
                    mMixerSrc0Vol[0] = 1f;
                }
                LoadSingleVideo(nuVideo);
            }
            else
            {
                // Closing first lets ClosePlayers save the single player's volume into the slot of
                // mLastFullScreenSelectedVideo before that index is reset to -1.
                ClosePlayers();
                mLastFullScreenSelectedVideo = -1;
                if (mSourceVol != null) mSourceVol[0] = mSavedSourceVol;
                if (mMixerSrc0Vol != null) mMixerSrc0Vol[0] = mPlayerPIPVol;
                LoadVideoPlayers(false);
            }

            forceLayoutRefresh = !forceLayoutRefresh;
            // A 40 ms pause comes before the current time is shown again with the rebuilt players.
            Thread.Sleep(40);
            ShowTime(currentTime);
        }


        void LoadSingleVideo(int nuVideo)
        {
            double maxVidDur = 0;
            double dur = 0;
            int res = -1;
            videoTrackBar.AutoPlayEnabled = !Preferences.Play.VideosPlayThemselves;
            mVideosDuration = new double[document.NbVideo];

            // Both lists are assumed to hold one entry per document video, since each index up to
            // NbVideo is disposed before the lists are cleared.
            for (int vid = 0; vid < document.NbVideo; vid++)
            {
                videoPlayers[vid].Dispose();
                videoPanels[vid].Dispose();
            }

            videoPlayers.Clear();
            videoPanels.Clear();

            // The panel keeps the video's own identifier, while the player is index 0 in
            // videoPlayers and opens file nuVideo + 1.
            VideoPanel vp = new VideoPanel(nuVideo, this);
            videoPanels.Add(vp);
            splitContainer.Panel2.Controls.Add(vp);
            vp.Size = new Size(videoPanels[0].Width, videoPanels[0].Height);
            vp.UpdateDelegates();
            vp.PhotoCapturedEvent += OnPhotoCaptured;

            VideoPlayer player = new VideoPlayer(vp, Handle, Preferences.Play.PlayRendererType, 1, 0);
            videoPlayers.Add(player);
            if (Preferences.Play.PlayRendererType == RendererTypes.None)
                player.SetNumberOfStreams(1);//avoid any IRenderer creation
            res = ConfigurePlayerGraph(player);

            var deinterlaceMode = Preferences.Play.DeinterlaceMode;
            if (Preferences.Play.UseBicxDecoderForMjpeg)
                res = player.AddBicxDecoderFilter();

            res = player.AddSrcFileName2(document.GetVideoFileName(nuVideo + 1), ref deinterlaceMode, Preferences.Play.UpperFieldFirst);
            if (res != 0)
                Utilities.ShowError(BioDSLib.Utilities.GetErrorMessage(res),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

            player.Mute = mAllMute;
            player.Volume = mPlayersVolume[nuVideo];

            vp.VideoPlayer = player;

            res = player.FitToContainer(null);

            mDeinterlaceOn = (deinterlaceMode != 0);
            player.GetDuration(ref dur);
            // Only the shown video's slot gets a duration, so the document duration is computed
            // with zeros for the other videos.
            mVideosDuration[nuVideo] = dur;

            if (dur > maxVidDur)
                maxVidDur = dur;

            player.PlaceAutomatically(MIXER_MODE.Divide, 0);
            player.DoAction(dsConst.MC_RunAndPause, 0);
            // The metadata uses player index 0, while the measures use the document's video
            // number.
            SetVideoMetadata(0, false);
            document.itsMeasures.SetMeasuresOfContainer(vp, nuVideo);

            AdjustFormToVideo();
            // Without a kept size ratio, the form is extended under the rebuilding constraints.
            // With one, it is reduced and then extended.
            if (!Preferences.Generalities.PreserveVideoSizeRatio)
            {
                isRebuilding = true;
                ExtendCameraMixFormWithConstraints();
                isRebuilding = false;
            }
            else
            {
                ComputeReducedForm();
                ExtendCameraMixForm();
            }

            maxVidDur = document.ComputeDuration(mVideosDuration);
            SetDocumentDuration(maxVidDur);

            ShowTime(currentTime);
            RefreshVideoLayout();
        }
    }
}
