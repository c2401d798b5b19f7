/*
 * Runs the play half of the main form. It switches between capture and play, plays the videos,
 * handles the time slider and speed, builds the mixer and plays timed sequences. Playback has two
 * modes. In the first, the slider's own timer steps the cursor and OnNewCursorValue moves every
 * player through ShowTime. In the second, the players run by themselves and OnTrackBarTimerTick
 * copies the first player's position back to the slider. mRunTogether is the shared "playing" flag
 * that PlayVideo and PauseVideo guard on. Sequences run on sequenceTimer and compare currentTime
 * with each range end, so they only work while playback is running.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using BioDSLib;
using Ralralin.Pref;
using SAGAControlsLib1;

namespace Ralralin
{
    /// <summary>
    /// The play mode: switching modes, the time slider, play and pause, the speed, the mixer and the sequences.
    /// Times are milliseconds on the common time line.
    /// </summary>
    public partial class CameraMixForm
    {
        /// <summary>
        /// Playback multiplier, kept between 0.125 and 8 by the speed methods. It divides mPeriod
        /// to get the slider's interval, for example 40 ms at x1 and 20 ms at x2.
        /// </summary>
        private double speed = 1;
        /// <summary>
        /// Begins and ends are parallel arrays in milliseconds, indexed by sequenceIndex. The tick
        /// reads sequenceEnds[sequenceIndex], so ends needs at least as many entries as begins.
        /// </summary>
        private double[] sequenceBegins;
        private double[] sequenceEnds;
        private double interSequenceTime;
        private int sequenceIndex;
        private bool sequencePaused;
        /// <summary>
        /// sequenceWaiting is true only in the gap after a range ends, until the absolute time
        /// sequenceRestart.
        /// </summary>
        private bool sequenceWaiting;
        private DateTime sequenceRestart;
        /// <summary>
        /// This is non-null only while sequences run. PausePlaySequences and SkipSequence do
        /// nothing when it is null.
        /// </summary>
        private AsyncResult sequencesResult;

        /// <summary>
        /// This overload always shows the warning when a recording blocks the switch.
        /// </summary>
        public void SetPlayModeAppearence(bool playMode, bool resetPanels)
        {
            SetPlayModeAppearence(playMode, resetPanels, false);
        }

        /// <summary>
        /// With playMode set, shows the test's videos, their panels resized when resetPanels is set; capture
        /// mode shows the cameras again. Refused while recording, with a message unless skipAlerts.
        /// </summary>
        public bool SetPlayModeAppearence(bool playMode, bool resetPanels, bool skipAlerts)
        {
            // While recording, the mode stays as it is and false is returned.
            if (RecordingInProgress)
            {
                if (!skipAlerts)
                    Utilities.ShowMessage(this, Utilities.GetString("RecordingInProgress"), Utilities.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (playMode)
            {
                // The cameras are stopped and their panels and graphs dropped only when coming
                // from capture mode. A second call in play mode only rebuilds the players.
                if (!playingMode)
                {
                    StopAcquisition();
                    RemoveVideoPanels();
                    DisposeGraphs(false);
                }
                playingMode = true;
                // The volume array grows to hold one entry per video but never shrinks, so volumes
                // set earlier are kept. CreateMixerPlayer reads one entry per mixed video.
                Array.Resize(ref mPlayersVolume, Math.Max(mPlayersVolume.Length, document.NbVideo));
                // The players are always closed first, so calling this again in play mode reloads
                // the test's videos.
                ClosePlayers();
                if (document.NbVideo > 0)
                    RebuildPlayers(resetPanels);
                // ignoreValueChanged stays true only while the fields are filled from the
                // document. OnLoad brackets LoadDocumentPhoto the same way.
                ignoreValueChanged = true;
                ShowDocumentFields();
                ignoreValueChanged = false;
            }
            else if (playingMode)
            {
                // Pausing first stops both the slider and the players before they close. The
                // mixing mode and the list of video file names are reset before the cameras are
                // listed again.
                PauseVideo();
                ClosePlayers();
                RemoveVideoPanels();
                playingMode = false;
                mCurMixingMode = MixingModes.None;
                videoFileNames = new StringCollection();
                RefreshVideoDevices();
            }
            // Every path that is not refused ends here and returns true, including a repeated call
            // in the same mode.
            EnableControls(true);
            return true;
        }

        private void RemoveVideoPanels()
        {
            // Each panel is disposed before the list is cleared, so no disposed panel is left in
            // it.
            foreach (IVideoPanel panel in videoPanels)
                panel.Dispose();
            videoPanels.Clear();
        }

        /// <summary>
        /// Shows that time in every video, drawing its measures first.
        /// </summary>
        private void ShowTime(double time)
        {
            // For each VideoPanel that has a player, the player is moved to the time minus that
            // video's offset. For example, time 5000 with offset 1200 puts the player at 3800.
            // Other panels are skipped, and currentTime is left to the callers.
            document.SetCurrentTime(time);
            foreach (IVideoPanel panel in videoPanels)
            {
                VideoPanel videoPanel = panel as VideoPanel;
                if (videoPanel != null && videoPanel.VideoPlayer != null)
                {
                    videoPanel.DrawMeasures((float)time);
                    videoPanel.VideoPlayer.SetPosition(time - GetVideoOffset(videoPanel.VideoId));
                }
            }
        }

        private void OnPlayClick(object sender, EventArgs e)
        {
            // The one button toggles on the playing flag, not on its checked state.
            if (mRunTogether)
                PauseVideo();
            else
                PlayVideo();
        }

        /// <summary>
        /// The mixer and, when the preferences say so, the players play themselves; otherwise the slider drives them.
        /// </summary>
        public void PlayVideo()
        {
            // This does nothing outside play mode, without players, or when already playing, so
            // repeated calls never restart playback.
            if (!playingMode || videoPlayers.Count == 0 || mRunTogether)
                return;
            mRunTogether = true;
            // The slider ticks once per frame period divided by speed: 40 ms at x1 and 80 ms at
            // x0.5.
            videoTrackBar.SetPlayInterval((int)(mPeriod / speed));
            videoTrackBar.Play(true, true);
            // The players run on their own when a mix mode is active or the slider's auto-play is
            // off. CreateMixerPlayer turns auto-play off.
            if (mCurMixingMode != MixingModes.None || !videoTrackBar.AutoPlayEnabled)
                StartEachVideoSelf();
            AnimationMonitor(this, AnimationEvents.play);
        }

        public void PauseVideo()
        {
            // Calling this when not playing does nothing. Otherwise, after the players pause,
            // ShowTime(currentTime) moves each one back to the last time shown, with its own
            // offset.
            if (!mRunTogether)
                return;
            mRunTogether = false;
            videoTrackBar.Play(false, false);
            foreach (VideoPlayer player in videoPlayers)
                player.DoAction(dsConst.MC_Pause, 0);
            ShowTime(currentTime);
            AnimationMonitor(this, AnimationEvents.pause);
        }

        private void StartEachVideoSelf()
        {
            foreach (VideoPlayer player in videoPlayers)
            {
                // Each player's rate is set before MC_Run, so every player starts at the current
                // speed.
                player.Rate = speed;
                player.DoAction(dsConst.MC_Run, 0);
            }
        }

        private void OnNewCursorValue(object sender, TrackBarValueEventArgs e)
        {
            // The cursor value is a sample index, converted here to milliseconds. While playing,
            // only the players, currentTime and the time display are updated; when paused,
            // SetCurrentTime handles the change.
            double time = VidSliderValue.SampleToTimeInMillisec(e.Value);
            if (mRunTogether)
            {
                ShowTime(time);
                currentTime = time;
                UpdateTimeDisplay(time);
            }
            else
                SetCurrentTime(time);
        }

        private void OnNewLeftDelimitorValue(object sender, TrackBarValueEventArgs e)
        {
            // The form keeps the limit in milliseconds, while the document gets the raw sample
            // values of both limits. Moving a limit marks the test as changed.
            leftLimitTime = VidSliderValue.SampleToTimeInMillisec(e.Value);
            document.SetLimits(e.Value, videoTrackBar.RightLimitValue);
            SetChanged(true);
        }

        private void OnNewRightDelimitorValue(object sender, TrackBarValueEventArgs e)
        {
            rightLimitTime = VidSliderValue.SampleToTimeInMillisec(e.Value);
            document.SetLimits(videoTrackBar.LeftLimitValue, e.Value);
            SetChanged(true);
        }

        private void OnTrackBarAction(object sender, TrackBarActionEventArgs e)
        {
            // The slider's buttons reach the same methods as the tool buttons. The two go-to
            // actions convert a limit sample to milliseconds first.
            switch (e.Action)
            {
                case TrackBarActions.GoToLeftLimit:
                    SetCurrentTime(VidSliderValue.SampleToTimeInMillisec(videoTrackBar.LeftLimitValue));
                    break;
                case TrackBarActions.StepBackward:
                    Backward();
                    break;
                case TrackBarActions.PlayPause:
                    OnPlayClick(sender, e);
                    break;
                case TrackBarActions.StepForward:
                    Forward();
                    break;
                case TrackBarActions.GoToRightLimit:
                    SetCurrentTime(VidSliderValue.SampleToTimeInMillisec(videoTrackBar.RightLimitValue));
                    break;
            }
        }

        /// <summary>
        /// While the videos play themselves, the slider and the time follow the first of them, and go back to the left
        /// limit at the right one.
        /// </summary>
        private void OnTrackBarTimerTick(object sender, EventArgs e)
        {
            // This reads the players only while they run by themselves. When the slider drives
            // them (auto-play on and no mix), the slider's own steps do the work.
            if (!mRunTogether || videoPlayers.Count == 0 || (videoTrackBar.AutoPlayEnabled && mCurMixingMode == MixingModes.None))
                return;
            VideoPanel firstPanel = videoPanels[0] as VideoPanel;
            // Without a mix, the first player's position plus its video's offset gives the common
            // time: 3800 + 1200 = 5000. A mixer's position is used as it is.
            double time = videoPlayers[0].GetCurrentPosition() + ((mCurMixingMode == MixingModes.None) ? GetVideoOffset(firstPanel.VideoId) : 0);
            // At or past the right limit, playback loops: every player is moved to the left limit
            // and run again.
            if (time >= VidSliderValue.SampleToTimeInMillisec(videoTrackBar.RightLimitValue))
            {
                time = VidSliderValue.SampleToTimeInMillisec(videoTrackBar.LeftLimitValue);
                ShowTime(time);
                StartEachVideoSelf();
            }
            currentTime = time;
            document.SetCurrentTime(time);
            // The cursor is set from the time through the inverse conversion, milliseconds to
            // sample.
            videoTrackBar.CursorValue = VidSliderValue.TimeInMillisecToSample(time);
            UpdateTimeDisplay(time);
        }

        private void OnAnimationEvent(object sender, AnimationEvents animationState)
        {
            // Only the play event checks the button; pause, backward and forward all uncheck it.
            playButton.Checked = (animationState == AnimationEvents.play);
            playButton.Text = Utilities.GetString(playButton.Checked ? "Pause" : "Play");
        }

        /// <summary>
        /// The tooltips tell how the videos play and at which speed.
        /// </summary>
        public void UpdateTimeControlsTooltip()
        {
            // The play tooltip follows the VideosPlayThemselves preference.
            playButton.ToolTipText = Utilities.GetString(Preferences.Play.VideosPlayThemselves ? "PlayTip_Self" : "PlayTip_Slider");
            // The speed shows as, for example, "x0.5" or "x8".
            normalSpeedButton.Text = "x" + speed;
            slowerButton.ToolTipText = fasterButton.ToolTipText = Utilities.GetString("SpeedTip") + " x" + speed;
        }

        /// <summary>
        /// One frame back, the videos paused.
        /// </summary>
        public void Backward()
        {
            // Pausing comes first, so the step acts on stopped players and the monitor hears pause
            // before backward.
            PauseVideo();
            StepCurrentTime(-1);
            AnimationMonitor(this, AnimationEvents.backward);
        }

        public void Forward()
        {
            PauseVideo();
            StepCurrentTime(1);
            AnimationMonitor(this, AnimationEvents.forward);
        }

        /// <summary>
        /// Doubles the speed, up to eight times.
        /// </summary>
        public void IncreaseSpeed()
        {
            // Speeds stay powers of two. From 8, doubling gives Math.Min(8, 16) = 8.
            SetSpeed(Math.Min(8, speed * 2));
        }

        public void DecreaseSpeed()
        {
            // From 0.125, halving gives Math.Max(0.125, 0.0625) = 0.125.
            SetSpeed(Math.Max(0.125, speed / 2));
        }

        public void NormalSpeed()
        {
            SetSpeed(1);
        }

        private void SetSpeed(double newSpeed)
        {
            // The new speed applies at once, to the slider interval and every player, whether
            // playing or paused.
            speed = newSpeed;
            videoTrackBar.SetPlayInterval((int)(mPeriod / speed));
            foreach (VideoPlayer player in videoPlayers)
                player.Rate = speed;
            UpdateTimeControlsTooltip();
        }

        private void OnBackwardClick(object sender, EventArgs e)
        {
            Backward();
        }

        private void OnForwardClick(object sender, EventArgs e)
        {
            Forward();
        }

        private void OnSlowerClick(object sender, EventArgs e)
        {
            DecreaseSpeed();
        }

        private void OnNormalSpeedClick(object sender, EventArgs e)
        {
            NormalSpeed();
        }

        private void OnFasterClick(object sender, EventArgs e)
        {
            IncreaseSpeed();
        }

        private void OnMuteClick(object sender, EventArgs e)
        {
            // The shared mute flag is toggled; CreateMixerPlayer also applies it to the player it
            // builds.
            mAllMute = !mAllMute;
            muteButton.Checked = mAllMute;
            foreach (VideoPlayer player in videoPlayers)
                player.Mute = mAllMute;
        }

        private void OnPIPClick(object sender, EventArgs e)
        {
            // The PIP button goes through the same handler as the mix-mode palette, passing PIP's
            // index.
            OnMixingModeSelected(sender, new ImageListPopupEventArgs((int)MixingModes.PIP));
        }

        /// <summary>
        /// One player mixes the first videos in the first panel, which is the only one left; it plays itself.
        /// </summary>
        private void CreateMixerPlayer(uint mixModeDisplayAsMosaic, uint mixModeMixingMethod)
        {
            // Panels are removed from the last down to index 1, so removing one never shifts the
            // ones still to visit; panel 0 is kept.
            for (int i = videoPanels.Count - 1; i > 0; i--)
            {
                videoPanels[i].Dispose();
                videoPanels.RemoveAt(i);
            }
            VideoPanel panel;
            // With no panel left, a new one for video 0 goes into the right pane of the split
            // container and gets the photo handler.
            if (videoPanels.Count == 0)
            {
                panel = new VideoPanel(0, this);
                videoPanels.Add(panel);
                splitContainer.Panel2.Controls.Add(panel);
                panel.PhotoCapturedEvent += OnPhotoCaptured;
            }
            else
            {
                // A kept panel is pointed back at video 0 and refreshed.
                panel = (VideoPanel)videoPanels[0];
                panel.VideoId = 0;
                panel.UpdateDelegates();
                panel.UpdateDoc();
            }
            VideoPlayer player = new VideoPlayer(panel, Handle, Preferences.Play.PlayRendererType, mNuMosaicVideo, 0);
            videoPlayers.Add(player);
            ConfigurePlayerGraph(player);
            // The mixer takes the document's videos 1 to mNuMosaicVideo. With 3, it gets files 1,
            // 2 and 3 and the ids [1, 2, 3]. Volumes come from mPlayersVolume[i], which needs that
            // many entries.
            mVideoIdentifiersInMixer = new int[mNuMosaicVideo];
            for (int i = 0; i < mNuMosaicVideo; i++)
            {
                // A fresh copy of the preference is taken for each source because it is passed by
                // reference.
                int deinterlaceMode = Preferences.Play.DeinterlaceMode;
                int res = player.AddSrcFileName2(document.GetVideoFileName(i + 1), ref deinterlaceMode, Preferences.Play.UpperFieldFirst);
                // A source that fails shows its error, and the loop goes on with the next one.
                if (res != 0)
                    Utilities.ShowError(BioDSLib.Utilities.GetErrorMessage(res), MessageBoxButtons.OK, MessageBoxIcon.Error);
                mVideoIdentifiersInMixer[i] = i + 1;
                player.SetVolume(i, mPlayersVolume[i]);
            }
            player.Mute = mAllMute;
            panel.VideoPlayer = player;
            player.FitToContainer(null);
            player.PlaceAutomatically(mixModeDisplayAsMosaic, mixModeMixingMethod);
            // The placement modes and the number of sources are kept in mainMode, subMode and
            // streamCount.
            mainMode = mixModeDisplayAsMosaic;
            subMode = mixModeMixingMethod;
            streamCount = mNuMosaicVideo;
            // With auto-play off, the slider follows the mixer through OnTrackBarTimerTick.
            videoTrackBar.AutoPlayEnabled = false;
            double duration = 0;
            player.GetDuration(ref duration);
            // The test's duration becomes the mixer's duration.
            SetDocumentDuration(duration);
            player.DoAction(dsConst.MC_RunAndPause, 0);
        }

        /// <summary>
        /// Names a panel after the file of the video it shows, for accessibility tools.
        /// </summary>
        private void SetVideoMetadata(int panelIndex, bool fullPath)
        {
            VideoPanel panel = (VideoPanel)videoPanels[panelIndex];
            // The panel's VideoId is zero-based and the document's file numbers start at 1, as in
            // CreateMixerPlayer.
            string fileName = document.GetVideoFileName(panel.VideoId + 1);
            panel.AccessibleName = fullPath ? fileName : Path.GetFileName(fileName);
        }

        private bool OtherDocumentIsOpenned()
        {
            return externalViewer != null;
        }

        private void OtherDocOpen()
        {
            // externalViewer must be set; OtherDocumentIsOpenned tells whether it is.
            externalViewer.Refresh();
        }

        /// <summary>
        /// Plays each range begin[i]..end[i] in turn, waiting interSequenceTime between them; the callback gets an
        /// AsyncResult whose Result tells whether all of them played.
        /// </summary>
        public IAsyncResult BeginPlaySequences(double[] begin, double[] end, float interSequenceTime, AsyncCallback endPlaySequencesCB)
        {
            // Sequences already running end first, and their callback gets false before the new
            // result replaces them.
            EndPlaySequences();
            sequencesResult = new AsyncResult(endPlaySequencesCB, null);
            sequenceBegins = begin;
            sequenceEnds = end;
            this.interSequenceTime = interSequenceTime;
            sequencePaused = false;
            // The first range starts before the timer, and interSequenceTime is kept in
            // milliseconds.
            StartSequence(0);
            sequenceTimer.Start();
            return sequencesResult;
        }

        private void StartSequence(int index)
        {
            // Each range pauses, seeks to its begin and plays again, and it clears any wait.
            sequenceIndex = index;
            sequenceWaiting = false;
            PauseVideo();
            SetCurrentTime(sequenceBegins[index]);
            PlayVideo();
        }

        private void OnSequenceTimerTick(object sender, EventArgs e)
        {
            // Pausing stops the checks, but sequenceRestart is an absolute time. A pause that
            // outlasts the gap lets the next range start on the first tick after resuming.
            if (sequencePaused)
                return;
            if (sequenceWaiting)
            {
                // A range that ends at time T with interSequenceTime 2000 lets the next one start
                // on the first tick at or after T plus 2 s.
                if (DateTime.Now >= sequenceRestart)
                    StartSequence(sequenceIndex + 1);
            }
            else if (currentTime >= sequenceEnds[sequenceIndex])
            {
                // Once currentTime reaches the range end, playback pauses.
                PauseVideo();
                // With 3 ranges, index 2 is the last: 2 + 1 < 3 is false, so the sequences finish
                // with true.
                if (sequenceIndex + 1 < sequenceBegins.Length)
                {
                    sequenceWaiting = true;
                    sequenceRestart = DateTime.Now.AddMilliseconds(interSequenceTime);
                }
                else
                    FinishSequences(true);
            }
        }

        private void FinishSequences(bool allPlayed)
        {
            // The field is cleared before Complete, so each result completes at most once; later
            // calls find null and only stop the timer and pause.
            sequenceTimer.Stop();
            PauseVideo();
            AsyncResult result = sequencesResult;
            sequencesResult = null;
            if (result != null)
                result.Complete(allPlayed);
        }

        /// <summary>
        /// Stops the sequences being played.
        /// </summary>
        public void EndPlaySequences()
        {
            FinishSequences(false);
        }

        /// <summary>
        /// Pauses or goes on with the sequences; returns whether they are paused now.
        /// </summary>
        public bool PausePlaySequences()
        {
            // With no sequences running, this returns false and changes nothing.
            if (sequencesResult == null)
                return false;
            sequencePaused = !sequencePaused;
            // Resuming during a gap does not play; the tick starts the next range once
            // sequenceRestart is reached.
            if (sequencePaused)
                PauseVideo();
            else if (!sequenceWaiting)
                PlayVideo();
            return sequencePaused;
        }

        /// <summary>
        /// Goes to the next (sens &gt; 0) or previous sequence; past the last one the sequences end.
        /// </summary>
        public void SkipSequence(int sens)
        {
            if (sequencesResult == null)
                return;
            // Math.Sign moves by one in the sign's direction; 0 restarts the current range. The
            // floor of 0 makes "previous" on the first range restart it.
            int index = Math.Max(0, sequenceIndex + Math.Sign(sens));
            if (index >= sequenceBegins.Length)
                FinishSequences(true);
            else
                StartSequence(index);
        }
    }
}
