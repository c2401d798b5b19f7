/*
 * Builds and rebuilds the form's camera capture graphs, one VideoCaptureGraph per VideoPanel, and
 * keeps three lists aligned by camera index: m_videoCaptureGraph, videoPanels and videoFileNames.
 * StartAllCameras and OnCameraCountChanged create panels through CreateCameraPanel, while
 * RefreshCameras rebuilds graphs on panels that already exist through ConfigureCameraPanel and
 * ReconnectGraph tears down and re-renders one graph in place. Device choice runs through
 * ResolveDeviceName, which first reuses settings saved by SnapshotCameraSettings and otherwise
 * takes a name not yet in excludeDuplicatedDevices, so both lists must be cleared before each full
 * pass. Failures shrink cameraCount and the up-down control while ignoreValueChanged is set, so
 * the change handler does not run again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Windows.Forms;
using BioDSLib;
using System.Collections.Specialized;
using System.Resources;
using Ralralin.Pref;
using Ralralin.Registering;

namespace Ralralin
{
    public partial class CameraMixForm : System.Windows.Forms.Form, IPrintableContents, IVideoForm, ICameraMixForm
    {
        /// <summary>
        /// Returns the temporary AVI path for a camera. The name joins fileSetToggle and the index,
        /// so toggle 'a' with videoNum 2 gives "MC_PRO_a2.avi" in the chosen folder.
        /// </summary>
        public string GetTemporaryAviFileName(int videoNum)
        {
            string path;
            // The default folder is used when the preference asks for it or no storage folders are
            // listed, and its path is built once and cached.
            if (Preferences.Capture.UseDefaultTempFolderForTempAvi == true || Preferences.Capture.TempAviStorageFolders.Count == 0)
            {
                if (defaultTempFolder == null) defaultTempFolder = Preferences.UserFolderPath + "temp\\";
                path = defaultTempFolder;
            }
            else            {
                // Cameras are spread round-robin over the listed folders: with three folders,
                // camera 4 goes to folder 4 % 3 = 1.
                path = Preferences.Capture.TempAviStorageFolders[videoNum % Preferences.Capture.TempAviStorageFolders.Count] + System.IO.Path.DirectorySeparatorChar;
            }
            // The loop ends only once the directory exists. Answering Yes switches to the default
            // folder for good by setting the preference; answering No tries the same folder again.
            while (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                                }
                catch (System.IO.IOException e)
                {
                    DialogResult answer = Utilities.ShowMessage(null, null,
                        "temp",
                        e.Message,
                           MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    if (answer == DialogResult.Yes)
                    {
                        Preferences.Capture.UseDefaultTempFolderForTempAvi = true;
                        if (defaultTempFolder == null)
                            defaultTempFolder = Preferences.UserFolderPath + "temp\\";
                        path = defaultTempFolder;
                    }
                    else if (answer == DialogResult.No)
                        continue;
                }
            }

            return path + "MC_PRO_" + fileSetToggle.ToString() + videoNum.ToString() + ".avi";
        }

        /// <summary>
        /// Device lists are read again here, and the camera count control's Maximum is tied to the
        /// number of video devices found.
        /// </summary>
        void RefreshDeviceLists()
        {
            videoDeviceNames = VideoInputDevices.GetVideoDevices(true, Preferences.Capture.OnlyDV);
            audioDeviceNames = AudioInputDevices.GetAudioDevices(true);
            cameraCountUpDown.Maximum = videoDeviceNames.Count;
        }

        /// <summary>
        /// Sends the same action code, with 0 as the second argument, to every graph in list order.
        /// </summary>
        void SendActionToGraphs(int event_code)
        {            
            for (int i = 0; i < m_videoCaptureGraph.Count; ++i)            
                (m_videoCaptureGraph[i]).DoAction(event_code, 0);            
        }
        void ApplyCallbackModes()
        {
            // Waits for the grabbers to be synchronised before any callback mode changes. The mode
            // is Normal when DirectShow preview is on during capture and Both otherwise.
            VideoCaptureGraph.WaitForGrabbersSynchronised();
            for (int i = 0; i < m_videoCaptureGraph.Count; ++i)
            {
                if (Preferences.Capture.DirectShowPreviewInCapture == true)
                    m_videoCaptureGraph[i].SetCallback(CallbackModes.Normal);
                else
                    m_videoCaptureGraph[i].SetCallback(CallbackModes.Both);
            }
        }

        void DisposeGraphs(bool releaseDeviceLists)
        {
            // Every graph is disposed and the list emptied, and each panel's graph reference is
            // cleared so no panel still points at a disposed graph.
            foreach (VideoCaptureGraph gh in m_videoCaptureGraph)
                gh.Dispose();
            foreach (IVideoPanel panel in this.videoPanels)
                panel.VideoCaptureGraph = null;
            m_videoCaptureGraph.Clear();
                
            // The static device lists are released only on request. ReRunVideoPanels does this and
            // then calls RefreshDeviceLists to rebuild them.
            if (releaseDeviceLists == true) 
            {
                BioDSLib.VideoInputDevices.Dispose_S();
                BioDSLib.AudioInputDevices.Dispose_S();
            }
        }

        /// <summary>
        /// Copies capture preferences onto a graph before a device is selected. The frame rate,
        /// binning and pixel clock settings always apply.
        /// </summary>
        void ConfigureGraph(int num, VideoCaptureGraph gh)
        {
            gh.FrameRate = Preferences.Capture.FrameRate;
            gh.BinningFactorValue = Preferences.Capture.BinningFactor;
            gh.UsePixelClockMax = Preferences.Capture.UsePixelClockMax;
            // Compression, AOI and image format settings apply only when options are activated.
            // Otherwise the graph gets no compressor and AOI is turned off.
            if (AboutForm.OptionsActivated == true)
            {
                int quality;
                gh.CompressorName = Preferences.Capture.GetCompressor(num, out quality);
                // The "PalmeraNR4B" compressor takes B264params, and the quality from
                // GetCompressor and the MJPEG flag are left unset. Any other compressor, or none,
                // gets quality and the MJPEG flag.
                if (gh.CompressorName != null && gh.CompressorName.Equals("PalmeraNR4B"))
                {
                    gh.B264Params = Preferences.Capture.B264params;
                }
                else
                {
                    gh.Quality = quality;
                    gh.MjpegCompatible = Preferences.Capture.MjpegCompatible;
                }
                gh.AOI_Used = Preferences.Capture.AOI_used;
                gh.AOI_Size = new Size(Preferences.Capture.AOI_width, Preferences.Capture.AOI_height);
                gh.ImageFormat_Used = Preferences.Capture.ImageFormatUsed;     // より下位フォーマットを使う設定。太陽用。
                gh.ImageFormatID = ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).ID;
            }
            else
            {
                gh.CompressorName = null;
                gh.AOI_Used = false;
            }
        }

        /// <summary>
        /// Stores each graph's camera settings in graph order, so index i here matches camera i
        /// when ResolveDeviceName reads the list later.
        /// </summary>
        private void SnapshotCameraSettings()
        {
            cameraSettingsList.Clear();
            foreach (VideoCaptureGraph gh in m_videoCaptureGraph)
            {
                cameraSettingsList.Add(gh.CameraSettings);
            }
        }

        // 前回の設定があればそのデバイス名を、なければvideoDeviceNamesの中でまだ使用されていないデバイス名を返す。
        string ResolveDeviceName(int index, out DirectShowCameraSettings settings)
        {
            // Saved settings for this index win only while their device is still present in
            // videoDeviceNames. The settings are then handed back for SetSettings.
            if (cameraSettingsList != null && cameraSettingsList.Count > index && videoDeviceNames.Contains(cameraSettingsList[index].deviceName))
            {
                settings = cameraSettingsList[index];
                return cameraSettingsList[index].deviceName;
            }
            // The scan stops as soon as the unused device sits exactly at position index.
            // Otherwise it keeps the last unused device it saw, so with [A,B,C], A in use and
            // index 0 it returns C. It returns null when no device qualifies or
            // excludeDuplicatedDevices is null.
            int deviceNum = -1;
            for (int i = 0; deviceNum != index && i < videoDeviceNames.Count; ++i)
                if (excludeDuplicatedDevices != null && excludeDuplicatedDevices.Contains(videoDeviceNames[i]) == false)
                    deviceNum = i;
            settings = null;
            if (deviceNum >= 0)
                return videoDeviceNames[deviceNum];
            else return null;
        }

        // まだ使用されていない音声デバイスをグラフに割り当てる。
        void ConnectAudioDevice(int index, VideoCaptureGraph gh)
        {
            // Audio devices are chosen by the same scan as video devices, against
            // usedAudioDeviceNames.
            int deviceNum = -1;
            for (int i = 0; deviceNum != index && i < audioDeviceNames.Count; ++i)
                if (usedAudioDeviceNames != null && usedAudioDeviceNames.Contains(audioDeviceNames[i]) == false)
                    deviceNum = i;
            if (deviceNum >= 0)
            {
                int hr = gh.SelectAudioDevice(audioDeviceNames[deviceNum], true);
                // A name is marked as used only when selection returns 0. On an error a message is
                // shown and the graph goes on without audio.
                if (hr == 0) // assign name if no error occurred
                {
                    usedAudioDeviceNames.Add(audioDeviceNames[deviceNum]);

                }
                else
                    System.Windows.Forms.MessageBox.Show(BioDSLib.Utilities.GetErrorMessage(hr), Utilities.GetString("video_device_error"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Add a new video + audio panel to the panel container
        int CreateCameraPanel(int num)
        {
            // Returns 0 on success, -1 when no device is left or an exception follows successful
            // steps, and otherwise the failing HRESULT. A panel and graph reach the form's lists
            // only on success.
            VideoCaptureGraph gh = null;
            VideoPanel iPanel = new VideoPanel(num, this);
            int hr = 0;
            try
            {
                DirectShowCameraSettings settings;
                string deviceName = ResolveDeviceName(num, out settings);

                if (deviceName == null)
                {
                    iPanel.Dispose();
                    return -1;
                }

                iPanel.BackColor = System.Drawing.Color.Black;
                gh = new VideoCaptureGraph(iPanel, Preferences.Capture.CaptureRendererType, num);
                ConfigureGraph(num, gh);

                hr = gh.SelectDevice(deviceName, true);
                if (hr == 0)
                {
                    if (AudioCaptureEnabled == true)
                    {
                        ConnectAudioDevice(num, gh);
                    }

                    // The device is marked as used right after selection, so later cameras in the
                    // same pass skip it.
                    excludeDuplicatedDevices.Add(deviceName);
                    double mjpgFrameRate = 0;
                    // With an image format set, the MJPEG setup takes its width and height.
                    // Otherwise the preferred frame rate goes in by reference. A result of 0 leads
                    // into the frame-rate mode selection below.
                    if (Preferences.Capture.ImageFormatUsed == true)
                    {
                        mjpgFrameRate = gh.SetupMJPGDevice(ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Width, ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Height, 0);
                    }
                    else
                    {
                        mjpgFrameRate = Preferences.Capture.FrameRate;
                        gh.SetupMJPGDevice(ref mjpgFrameRate);
                    }

                    Size size = new Size();
                    float fps = 0f;
                    if (mjpgFrameRate == 0)
                    {
                        if (gh.SupportFrameRate == false)
                        {
                            gh.SelectFrameRateMode(Preferences.Capture.CaptureMode);
                        }
                        else if (!gh.IsIdsDevice)
                        {
                            if (Preferences.Capture.ImageFormatUsed == true)
                            {
                                hr = gh.SetFormat(ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Width, ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Height);
                                if (hr != 0)
                                {
                                    if (!gh.IsMagewellDevice)
                                        gh.SelectFrameRateMode(Preferences.Capture.CaptureMode, ref size, ref fps);
                                }
                            }
                            else
                            {
                                if (!gh.IsMagewellDevice)
                                    gh.SelectFrameRateMode(Preferences.Capture.CaptureMode);
                            }
                            // The rate chosen by SelectFrameRateMode wins only when it is lower
                            // than the preference. With a preference of 30, fps 15 gives 15, while
                            // fps 60 or 0 gives 30.
                            gh.SetFrameRate((fps != 0 && fps < Preferences.Capture.FrameRate) ? fps : Preferences.Capture.FrameRate);
                        }
                    }
                    gh.CreateSyncFilter();
                    // Saved settings, or null for a newly chosen device, are applied after the
                    // format and frame rate are set.
                    gh.SetSettings(settings);
                    iPanel.VideoCaptureGraph = gh;

                    string videoName = GetTemporaryAviFileName(num);
                    // Inserting at num keeps videoFileNames aligned with the camera index; after a
                    // camera that failed and left no name, the name goes to the end.
                    videoFileNames.Insert(Math.Min(num, videoFileNames.Count), videoName);

                    hr = gh.SetFileName(videoName);
                    CheckGraphResult(hr, deviceName);
                    hr = gh.AddAuthorName(Utilities.GetProductNameAndVersion());

                    // For the overlay renderer the mixing preferences are read, one bit is cleared
                    // and another set, then written back before Render.
                    if (Preferences.Capture.CaptureRendererType == RendererTypes.Overlay)
                    {
                        uint mode = 0;
                        hr = gh.GetMixingPref(ref mode);
                        mode &= ~BioDSLib.BitConstants.BITS_4;  // DirectSowのバージョンが古いためHDMIキャプチャデバイスの対応を止める
                        mode |= BioDSLib.BitConstants.BITS_8;
                        hr = gh.SetMixingPref(mode);
                    }
                    hr = gh.Render();
                    CheckGraphResult(hr, deviceName);
                    // The panel is sized and the graph fitted before the graph and panel enter the
                    // lists and the panel joins the container.
                    iPanel.SetSizeToScaledNativeSize(scaleRatio);
                    gh.FitToContainer(iPanel);
                    m_videoCaptureGraph.Add(gh);

                    this.videoPanels.Add(iPanel);
                    iPanel.PhotoCapturedEvent += new EventHandler<PhotoEventArgs>(OnPhotoCaptured);
                    this.splitContainer.Panel2.Controls.Add(iPanel);
                }
                else
                {
                    gh.Dispose();
                    iPanel.Dispose();
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, Utilities.GetString("video_device_error"),
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
                // On any exception the graph and panel are disposed and a failure is returned,
                // -1 when the steps before had succeeded.
                if (gh != null) gh.Dispose();
                if (iPanel != null) iPanel.Dispose();
                if (hr == 0) hr = -1;
            }
            return hr;
        }

        /// <summary>
        /// Clears both used-device lists so that every device can be chosen again in this pass.
        /// </summary>
        private void StartAllCameras()
        {
            excludeDuplicatedDevices.Clear();
            usedAudioDeviceNames.Clear();
            for (int loop = 0; loop < cameraCount; loop++)
            {
                // On failure the count drops and loop-- retries the same index with the next
                // device ResolveDeviceName picks. Each failure lowers cameraCount, so the loop
                // ends.
                if (CreateCameraPanel(loop) != 0)
                {
                    if (cameraCount > 0)
                    {
                        cameraCount--;
                        loop--;
                    }
                    // ignoreValueChanged is raised around the up-down change so
                    // OnCameraCountChanged does not rebuild panels during startup. Its old value
                    // is then restored.
                    bool savedIgnore = ignoreValueChanged;
                    ignoreValueChanged = true;
                    cameraCountUpDown.Value--;
                    ignoreValueChanged = savedIgnore;
                }
            }
            // Layout, frame rate and the settings snapshot are skipped when no camera came up.
            if (cameraCount == 0)
                return;
            ArrangeVideoPanels(true);
            ExtendCameraMixFormWithConstraints();
            UpdateFrameRateFromStreams();
            SnapshotCameraSettings();
        }

        /// <summary>
        /// Tears everything down, including the device lists, and rebuilds from freshly listed
        /// devices.
        /// </summary>
        public void ReRunVideoPanels()
        {
            isRebuilding = true;
            DisposeGraphs(true);
            
            for (int loop = this.videoPanels.Count - 1; loop >= 0; loop--)
            {
                this.videoPanels[loop].Dispose();
                this.videoPanels.RemoveAt(loop);
            }

            isRebuilding = false;
            RefreshDeviceLists();
            // The camera count is the preferred number capped by the devices found. For example, 4
            // preferred with 2 devices gives 2.
            cameraCount = (Preferences.Capture.NumOfCam < videoDeviceNames.Count) ? Preferences.Capture.NumOfCam : videoDeviceNames.Count;
            // cameraCount is already updated and Maximum was reset in RefreshDeviceLists, so any
            // handler this raises finds no panels to add or remove.
            cameraCountUpDown.Value = cameraCount;
            RefreshCameras(false);
        }
        /// <summary>
        /// Rebuilds the cameras with preview rendering on.
        /// </summary>
        void RefreshCameras(bool destroyGraphIfCreated)
        {
            RefreshCameras(destroyGraphIfCreated, true);
        }
        void RefreshCameras(bool destroyGraphIfCreated, bool renderPreview)
        {
            // When rebuilding, settings are saved before the graphs are disposed so each camera
            // gets them back, and the document receives the current file names. Otherwise the
            // document's file names are cleared.
            if (destroyGraphIfCreated == true)
            {
                SnapshotCameraSettings();
                DisposeGraphs(false);
                document.SetVideoCaptureFileNames(videoFileNames);
            }
            else
            {
                document.SetVideoCaptureFileNames(null);
            }

            // The current names are kept as previousVideoFileNames, and flipping fileSetToggle
            // between 'a' and 'b' gives the new set different file names, such as MC_PRO_b0.avi
            // after MC_PRO_a0.avi.
            previousVideoFileNames = videoFileNames;
            videoFileNames = new StringCollection();
            fileSetToggle = (fileSetToggle == 'a') ? 'b' : 'a';

            excludeDuplicatedDevices.Clear();
            usedAudioDeviceNames.Clear();

            for (int loop = 0; loop < cameraCount; loop++)
            {
                ConfigureCameraPanel(loop, renderPreview);
            }
            // Panels beyond the camera count are disposed from the end so the remaining indices
            // stay valid.
            for (int i = this.videoPanels.Count - 1; i >= cameraCount; --i)
            {
                this.videoPanels[i].Dispose();
                this.videoPanels.RemoveAt(i);
            }

            if (WindowState != FormWindowState.Maximized)
            {
                if (!IsMaxSizeBySizeRatios() || forceLayoutRefresh)
                {
                    ScalePanelsToNativeSize();
                    ArrangeVideoPanels(oldVideoPanels.Count > 0 || !(oldVideoPanels.Count == this.videoPanels.Count));
                    isRebuilding = true;
                    ExtendCameraMixFormWithConstraints();
                    isRebuilding = false;
                }
                else
                {
                    OnFormResize(this, null);
                }
            }
            else
            {
                ArrangeVideoPanels(true);
                OnFormResize(this, null);
            }

            // Preview starts only for graphs that exist, because a camera that failed adds no
            // graph and the list may be shorter than cameraCount.
            for (int i = 0; i < cameraCount && i < m_videoCaptureGraph.Count; ++i)
                (m_videoCaptureGraph[i]).DoAction(BioDSLib.dsConst.MC_Preview, 0);

            UpdateFrameRateFromStreams();
        }

        /// <summary>
        /// Builds a graph for camera num, reusing the panel at that index or adding one. Returns
        /// true only when a new panel was added and the graph succeeded. It returns false when an
        /// existing panel was reused, no device is left, or an exception occurs.
        /// </summary>
        bool ConfigureCameraPanel(int num, bool renderPreview)
        {
            VideoCaptureGraph gh = null;
            VideoPanel panel = null;
            bool panelAdded = false;
            int hr;
            try
            {
                DirectShowCameraSettings settings;
                string deviceName = ResolveDeviceName(num, out settings);
                if (deviceName == null)
                    return false;

                // A new panel copies the size of the first panel. For camera 0 with no panels it
                // is added first, so it copies its own size.
                if (num >= this.videoPanels.Count)
                {
                    panel = new VideoPanel(num, this);
                    this.videoPanels.Add(panel);
                    splitContainer.Panel2.Controls.Add(panel);
                    panel.Size = new Size(this.videoPanels[0].Width, this.videoPanels[0].Height);
                    panelAdded = true;
                    panel.PhotoCapturedEvent += new EventHandler<PhotoEventArgs>(OnPhotoCaptured);
                }
                else
                    panel = this.videoPanels[num] as VideoPanel;

                gh = new VideoCaptureGraph(panel, Preferences.Capture.CaptureRendererType, num, renderPreview);
                ConfigureGraph(num, gh);
                
                hr = gh.SelectDevice(deviceName, true);
                // When device selection fails the graph is disposed and an error shown, but the
                // panel stays in place without a graph.
                if (hr == 0)
                {
                    if (AudioCaptureEnabled == true)
                        ConnectAudioDevice(num, gh);

                    excludeDuplicatedDevices.Add(deviceName);
                    double mjpgFrameRate = 0;
                    if (Preferences.Capture.ImageFormatUsed == true)
                    {
                        mjpgFrameRate = gh.SetupMJPGDevice(ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Width, ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Height, 0);
                    }
                    else
                    {
                        mjpgFrameRate = Preferences.Capture.FrameRate;
                        gh.SetupMJPGDevice(ref mjpgFrameRate);
                    }

                    Size size = new Size();
                    float fps = 0f;
                    if (mjpgFrameRate == 0)
                    {
                        if (gh.SupportFrameRate == false)
                        {
                            gh.SelectFrameRateMode(Preferences.Capture.CaptureMode, ref size, ref fps);
                        }
                        else if (!gh.IsIdsDevice)
                        {
                            if (Preferences.Capture.ImageFormatUsed == true)
                            {
                                hr = gh.SetFormat(ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Width, ImageFormatG.ImageFormatFrom(Preferences.Capture.ImageFormatName).Height);
                                if (hr != 0)
                                {
                                    if (!gh.IsMagewellDevice)
                                        gh.SelectFrameRateMode(Preferences.Capture.CaptureMode, ref size, ref fps);
                                }
                            }
                            else
                            {
                                if (!gh.IsMagewellDevice)
                                    gh.SelectFrameRateMode(Preferences.Capture.CaptureMode, ref size, ref fps);

                            }
                            gh.SetFrameRate((fps != 0 && fps < Preferences.Capture.FrameRate) ? fps : Preferences.Capture.FrameRate);
                        }
                    }
                    gh.CreateSyncFilter();
                    gh.SetSettings(settings);
                    panel.VideoCaptureGraph = gh;

                    string videoName = GetTemporaryAviFileName(num);
                    videoFileNames.Insert(Math.Min(num, videoFileNames.Count), videoName);
                    // When renderPreview is true, a preview plus file graph is rendered. Otherwise
                    // a capture-only graph is built and the panel is refreshed on a timer using
                    // RefreshPeriod.
                    if (renderPreview == true)
                    {
                        hr = gh.SetFileName(videoName);
                        CheckGraphResult(hr, deviceName);
                        hr = gh.AddAuthorName(Utilities.GetProductNameAndVersion());

                        if (Preferences.Capture.CaptureRendererType == RendererTypes.Overlay)
                        {
                            uint mode = 0;
                            hr = gh.GetMixingPref(ref mode);
                            mode &= ~BioDSLib.BitConstants.BITS_4;  // DirectSowのバージョンが古いためHDMIキャプチャデバイスの対応を止める
                            mode |= BioDSLib.BitConstants.BITS_8;
                            hr = gh.SetMixingPref(mode);
                        }

                        hr = gh.Render();
                        CheckGraphResult(hr, deviceName);
                    }
                    else
                    {
                        hr = gh.BuildCaptureOnlyGraph(videoName, Utilities.GetProductNameAndVersion());
                        CheckGraphResult(hr, deviceName);
                        panel.UpdateCameraPanelBegin(Preferences.Capture.RefreshPeriod);
                    }
                    gh.FitToContainer(panel);
                    m_videoCaptureGraph.Add(gh);
                }
                else
                {
                    gh.Dispose();
                    Utilities.ShowWinError(this, hr, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                // On an exception the graph is first written to a file named after the camera, for
                // example "videoDevice2.grf", then disposed. The panel is removed from videoPanels
                // and disposed.
                if (gh != null) gh.SaveGraphFile("videoDevice" + num + ".grf");
                System.Windows.Forms.MessageBox.Show(this, e.Message, Utilities.GetString("video_device_error"),
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (gh != null) gh.Dispose();
                if (panel != null) 
                {
                    this.videoPanels.Remove(panel);
                    panel.Dispose();
                }
                return false;
            }
            return panelAdded;
        }

        private void ReconnectAllGraphs(bool renderPreview)
        {
            // From the end, so a graph that fails and leaves the list moves no graph still to do.
            for (int i = m_videoCaptureGraph.Count - 1; i >= 0; --i)
            {
                ReconnectGraph(i, renderPreview);
            }
        }

        /// <summary>
        /// Rebuilds camera num's graph on the same device and reuses videoFileNames[num], so
        /// videoPanels, the graph list and the file names must stay aligned by index.
        /// </summary>
        bool ReconnectGraph(int num, bool renderPreview)
        {
            VideoPanel panel = null;
            VideoCaptureGraph gh = null;
            try
            {
                panel = this.videoPanels[num] as VideoPanel;
                gh = panel.VideoCaptureGraph;

                int hr;
                // The graph is rebuilt only when teardown returns 0. A nonzero teardown result
                // still leads to a return of true.
                if ((hr = gh.TearDownGraph()) == 0)
                {
                    gh.CreateSyncFilter();
                    string videoName = videoFileNames[num];

                    if (renderPreview == true)
                    {
                        hr = gh.SetFileName(videoName);
                        CheckGraphResult(hr, gh.DeviceName);
                        hr = gh.AddAuthorName(Utilities.GetProductNameAndVersion());

                        if (Preferences.Capture.CaptureRendererType == BioDSLib.RendererTypes.Overlay)
                        {
                            uint mode = 0;
                            hr = gh.GetMixingPref(ref mode);
                            mode &= ~BioDSLib.BitConstants.BITS_4;  // DirectSowのバージョンが古いためHDMIキャプチャデバイスの対応を止める
                            mode |= BioDSLib.BitConstants.BITS_8;
                            hr = gh.SetMixingPref(mode);
                        }

                        hr = gh.Render();
                        CheckGraphResult(hr, gh.DeviceName);
                    }
                    else
                    {
                        hr = gh.BuildCaptureOnlyGraph(videoName, Utilities.GetProductNameAndVersion());
                        CheckGraphResult(hr, gh.DeviceName);
                        panel.UpdateCameraPanelBegin(Preferences.Capture.RefreshPeriod);
                    }

                    gh.FitToContainer(panel);
                }
                // false comes only from an exception, in which case the graph and panel are both
                // dropped from their lists and disposed.
                return true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(this, e.Message, Utilities.GetString("video_device_error"),
                          MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (gh != null)
                {
                    m_videoCaptureGraph.Remove(gh);
                    gh.Dispose();
                }
                if (panel != null)
                {
                    this.videoPanels.Remove(panel);
                    panel.Dispose();
                }
                return false;
            }
        }

        /// <summary>
        /// Turns a nonzero HRESULT into an exception carrying the device name and error text, so
        /// the callers' catch blocks show it and clean up.
        /// </summary>
        void CheckGraphResult(int hr, string deviceName)
        {
            if (hr != 0)
                throw new Exception(Utilities.GetString("device_error_of") + deviceName + ":" + BioDSLib.Utilities.GetErrorMessage(hr) + Utilities.GetString("devicelist_is"));
        }

        /// <summary>
        /// Each panel that is a VideoPanel is resized by the current scaleRatio. Other panel types
        /// are skipped.
        /// </summary>
        void ScalePanelsToNativeSize()
        {
            for (int i = 0; i < this.videoPanels.Count; i++)
            {
                VideoPanel panel = this.videoPanels[i] as VideoPanel;
                if (panel != null)
                {
                    panel.SetSizeToScaledNativeSize(scaleRatio);
                }
            }
        }

        /// <summary>
        /// Runs only while ignoreValueChanged is false. Changes made by code set that flag first so
        /// they don't run this handler.
        /// </summary>
        private void OnCameraCountChanged(object sender, System.EventArgs e)
        {
            if (ignoreValueChanged == false)
            {
                isRebuilding = true;
                this.SuspendLayout();
                int newValue = (int)cameraCountUpDown.Value;
                bool savedIgnore;
                if (cameraCount > newValue)
                {
                    // Removal starts at the lower of the graph count and cameraCount, so with
                    // cameraCount 4, three graphs and a new value of 1, indices 2 and 1 are
                    // removed.
                    for (int i = ((m_videoCaptureGraph.Count < cameraCount) ? m_videoCaptureGraph.Count : cameraCount) - 1; i >= newValue; i--)
                    {
                        m_videoCaptureGraph[i].Dispose();
                        m_videoCaptureGraph.RemoveAt(i);
                        this.splitContainer.Panel2.Controls.Remove(this.videoPanels[i] as Control);
                        this.videoPanels[i].Dispose();
                        this.videoPanels.RemoveAt(i);
                        // The camera records no more, so its file name leaves the test's videos.
                        if (i < videoFileNames.Count) videoFileNames.RemoveAt(i);
                    }
                }
                else
                {
                    for (int i = cameraCount; i < newValue; ++i)
                    {
                        // A failed camera lowers newValue, which is also the loop bound. From 2 to
                        // 4, a failure at index 2 makes the bound 3, so index 3 is not tried.
                        if (CreateCameraPanel(i) != 0)
                        {
                            if (newValue > 0)
                                newValue--;
                            savedIgnore = ignoreValueChanged;
                            ignoreValueChanged = true;
                            cameraCountUpDown.Value--;
                            ignoreValueChanged = savedIgnore;
                        }
                        else
                        {
                            // The new graph is the last one; earlier failures leave fewer graphs than i.
                            m_videoCaptureGraph[m_videoCaptureGraph.Count - 1].DoAction(BioDSLib.dsConst.MC_Preview, 0);
                        }
                    }
                }
                // cameraCount takes the value actually reached after any failures.
                cameraCount = newValue;

                // MakeSizeByNum runs with ignoreValueChanged false, and the old value is restored
                // afterwards.
                savedIgnore = ignoreValueChanged;
                ignoreValueChanged = false;
                MakeSizeByNum(sizeMode);
                ignoreValueChanged = savedIgnore;
                this.ResumeLayout();                
                lastClientSize = ClientSize;
                isRebuilding = false;
                
                UpdatePanelLayout(true);
            }
        }

        void OnElapsedTimeChanged(object sender, ProgressChangedEventArg e)
        {
            ShowElapsedTime(e.EllapsedTime);
        }
        /// <summary>
        /// The hours, minutes and seconds parts are formatted with two digits, so 1 h 2 min 5 s
        /// shows "01:02:05". TimeSpan.Hours leaves out whole days, so 25 hours shows "01".
        /// </summary>
        private void ShowElapsedTime(TimeSpan elapsed)
        {
            if (capturedTimeText == null)
                capturedTimeText = Utilities.GetString("captured_time");
            SetStatusText(capturedTimeText + elapsed.Hours.ToString("00") + ":" + elapsed.Minutes.ToString("00") + ":" + elapsed.Seconds.ToString("00"), Color.Empty);
        }

        private void SetStatusText(string text, Color color)
        {
            // Calls from a thread other than the UI thread are sent back through Invoke, because
            // the label may be touched only on the thread that owns it.
            if (this.InvokeRequired)
                this.Invoke(new SetStatusTextHandler(SetStatusText), new object[] { text, color });
            else
            {
                // Color.Empty keeps the label's current color, and the label is made visible the
                // first time text is set.
                if (!color.Equals(Color.Empty))
                    statusLabel.ForeColor = color;
                statusLabel.Text = text;
                if (!statusLabel.Visible)
                    statusLabel.Visible = true;
            }
        }

        private void OnAudioToggleClicked(object sender, System.EventArgs e)
        {
            ToggleAudioCapture();
        }

        /// <summary>
        /// Flips the audio flag and rebuilds all graphs, since audio devices are attached only when
        /// a graph is configured.
        /// </summary>
        void ToggleAudioCapture()
        {
            audioCaptureEnabled = !audioCaptureEnabled;
            UpdateToolbarImages();
            RefreshCameras(true);
        }
    }
}
