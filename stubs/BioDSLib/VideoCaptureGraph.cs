// Stand-in for BioDSLib, the DirectShow capture/playback library: one stand-in camera that generates
// frames, shows them in its container and records them into an MJPEG AVI file.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BioDSLib
{
    /// <summary>
    /// How grabbed frames are delivered to the program.
    /// </summary>
    public enum CallbackModes
    {
        None,
        Normal,
        Both
    }

    /// <summary>
    /// A capture graph on one stand-in camera. A worker thread generates frames at FrameRate (moving
    /// stripes and a ball, the device name, the frame number and the time since the graph first ran)
    /// while the graph runs (MC_Preview) and is not paused (MC_Pause). After Render a Forms timer draws
    /// them into the container; after BuildCaptureOnlyGraph they are only fetched with GetLastImage.
    /// Between MC_StartSyncRecording and MC_StopRecording each frame is written, with real timing, to
    /// the AVI file named by SetFileName or BuildCaptureOnlyGraph. Camera properties are plain values.
    /// </summary>
    public class VideoCaptureGraph : DSGraph
    {
        private const double ZoomMin = 1;
        private const double ZoomMax = 4;
        private const double ZoomStep = 0.1;
        private const int DefaultQuality = 85;

        private static readonly Color[] palette = { Color.SteelBlue, Color.SeaGreen, Color.IndianRed, Color.DarkOrchid };
        // libgdiplus lays text out through Pango, which breaks when two threads lay out text at once.
        private static readonly object textLock = new object();

        private readonly int number;
        private readonly RendererTypes rendererType;
        private readonly bool forceCapture;
        private readonly object frameLock = new object();
        private readonly Thread generator;
        private readonly Stopwatch runClock = new Stopwatch();
        private volatile bool disposed;
        private volatile bool running;
        private volatile bool paused;
        private bool rendered;
        private System.Windows.Forms.Timer previewTimer;
        private Bitmap lastFrame;
        private int frameNumber;
        private int drawnFrameNumber = -1;
        private Size frameSize = new Size(640, 480);
        private double frameRate = 25;
        private string fileName;
        private string authorName;
        private string audioDeviceName;
        private AviWriter writer;
        private Stopwatch recordClock;
        private uint mixingPref;
        private CallbackModes callbackMode;
        private DirectShowCameraSettings values = new DirectShowCameraSettings
        {
            exposure = 20,
            focus = 125,
            zoomFactor = ZoomMin,
            contrast = 1,
            sharpness = 5
        };

        public VideoCaptureGraph(Control container, RendererTypes rendererType, int num)
            : this(container, rendererType, num, true)
        {
        }

        /// <summary>
        /// num: index of the camera (it picks the colour of the pattern). forceCapture (preview graph
        /// asked, or capture only) is only kept for SaveGraphFile.
        /// </summary>
        public VideoCaptureGraph(Control container, RendererTypes rendererType, int num, bool forceCapture)
            : base(container)
        {
            number = num;
            this.rendererType = rendererType;
            this.forceCapture = forceCapture;
            generator = new Thread(GeneratorLoop);
            generator.IsBackground = true;
            generator.Name = "BioDSLib camera " + num;
            generator.Start();
        }

        public string DeviceName { get; private set; }

        /// <summary>
        /// Selects a stand-in camera by name (refresh: read the device list again); it delivers a first
        /// frame at once. Returns 0, or an error code when there is no such camera.
        /// </summary>
        public int SelectDevice(string name, bool refresh)
        {
            if (!VideoInputDevices.GetVideoDevices(refresh, false).Contains(name))
            {
                return Utilities.ErrorDeviceNotFound;
            }
            DeviceName = name;
            GenerateFrame();
            return 0;
        }

        /// <summary>
        /// Selects a stand-in microphone by name: recordings then also hold a silent audio stream.
        /// Returns 0, or an error code when there is no such microphone.
        /// </summary>
        public int SelectAudioDevice(string name, bool refresh)
        {
            if (!AudioInputDevices.GetAudioDevices(refresh).Contains(name))
            {
                return Utilities.ErrorDeviceNotFound;
            }
            audioDeviceName = name;
            return 0;
        }

        /// <summary>
        /// Frames per second generated and recorded (25 at first); values &lt;= 0 are ignored.
        /// </summary>
        public double FrameRate
        {
            get { return frameRate; }
            set { frameRate = (value > 0) ? value : frameRate; }
        }

        public int SetFrameRate(double fps)
        {
            FrameRate = fps;
            return 0;
        }

        public double GetFrameRate() => frameRate;

        /// <summary>
        /// -1: a live camera, not counted in frames.
        /// </summary>
        public int CurrentFramesCount => -1;

        /// <summary>
        /// AOI_Size when AOI_Used, otherwise the format chosen (640x480 at first).
        /// </summary>
        public override Size GetVideoSize()
        {
            return (AOI_Used && AOI_Size.Width > 0 && AOI_Size.Height > 0) ? AOI_Size : frameSize;
        }

        /// <summary>
        /// Sets the frame size (any positive size). Returns 0 or an error code.
        /// </summary>
        public int SetFormat(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return Utilities.ErrorInvalidFormat;
            }
            frameSize = new Size(width, height);
            return 0;
        }

        /// <summary>
        /// Sets width x height (and fps when positive) and returns the frame rate in use; 0 when the
        /// size is not valid, so that the caller makes the general format selection.
        /// </summary>
        public double SetupMJPGDevice(int width, int height, int fps)
        {
            if (SetFormat(width, height) != 0)
            {
                return 0;
            }
            FrameRate = fps;
            return frameRate;
        }

        /// <summary>
        /// Uses the requested rate, which stays in fps (non-zero), so the caller skips the general
        /// format selection. Returns 0.
        /// </summary>
        public int SetupMJPGDevice(ref double fps)
        {
            FrameRate = fps;
            return 0;
        }

        /// <summary>
        /// Capture mode = index in the stand-in formats (clamped): 0: 640x480 up to 30 fps, 1: 1280x720
        /// up to 30, 2: 1920x1080 up to 15, 3: 320x240 up to 60. Sets the size and lowers FrameRate to
        /// the mode's highest rate if needed. Returns 0.
        /// </summary>
        public int SelectFrameRateMode(int mode)
        {
            Size size = Size.Empty;
            float fps = 0;
            return SelectFrameRateMode(mode, ref size, ref fps);
        }

        /// <summary>
        /// As SelectFrameRateMode(mode), giving the mode's frame size and highest frame rate.
        /// </summary>
        public int SelectFrameRateMode(int mode, ref Size size, ref float fps)
        {
            ImageFormatG format = ImageFormatG.CameraFormats[Math.Max(0, Math.Min(mode, ImageFormatG.CameraFormats.Length - 1))];
            frameSize = size = format.Size;
            fps = format.MaxFrameRate;
            FrameRate = Math.Min(frameRate, fps);
            return 0;
        }

        public bool SupportFrameRate => true;
        public bool IsIdsDevice => false;
        public bool IsMagewellDevice => false;

        public string CompressorName { get; set; }
        public bool MjpegCompatible { get; set; }
        public string B264Params { get; set; }
        public int BinningFactorValue { get; set; }
        public bool UsePixelClockMax { get; set; }
        public bool ImageFormat_Used { get; set; }
        public int ImageFormatID { get; set; }
        public bool AOI_Used { get; set; }
        public Size AOI_Size { get; set; }

        /// <summary>
        /// JPEG quality of the recorded frames, 1..100 (other values: 85).
        /// </summary>
        public int Quality { get; set; }

        public void SetCallback(CallbackModes mode)
        {
            callbackMode = mode;
        }

        /// <summary>
        /// Returns at once: the stand-in cameras need no synchronisation.
        /// </summary>
        public static void WaitForGrabbersSynchronised()
        {
        }

        public void CreateSyncFilter()
        {
        }

        public int AddAuthorName(string author)
        {
            authorName = author;
            return 0;
        }

        public int GetMixingPref(ref uint mode)
        {
            mode = mixingPref;
            return 0;
        }

        public int SetMixingPref(uint mode)
        {
            mixingPref = mode;
            return 0;
        }

        public int SetFileName(string path)
        {
            fileName = path;
            return 0;
        }

        /// <summary>
        /// Builds the preview graph: frames are drawn into the container while the graph runs. Returns
        /// 0, or an error code when no camera is selected.
        /// </summary>
        public int Render()
        {
            if (DeviceName == null)
            {
                return Utilities.ErrorNoSource;
            }
            if (previewTimer == null)
            {
                previewTimer = new System.Windows.Forms.Timer();
                previewTimer.Interval = 15;
                previewTimer.Tick += OnPreviewTimerTick;
            }
            rendered = true;
            previewTimer.Start();
            return 0;
        }

        /// <summary>
        /// Builds a graph recording into fileName without drawing into the container. Returns 0, or an
        /// error code when no camera is selected.
        /// </summary>
        public int BuildCaptureOnlyGraph(string fileName, string author)
        {
            if (DeviceName == null)
            {
                return Utilities.ErrorNoSource;
            }
            this.fileName = fileName;
            authorName = author;
            StopPreview();
            return 0;
        }

        /// <summary>
        /// Stops the graph and any recording and removes the preview; the devices stay selected.
        /// Returns 0.
        /// </summary>
        public int TearDownGraph()
        {
            running = false;
            StopRecording();
            StopPreview();
            return 0;
        }

        /// <summary>
        /// MC_Preview runs (or resumes) the graph, MC_Pause pauses it, MC_StartSyncRecording opens the
        /// AVI file and runs the graph, MC_StopRecording finishes and closes the file. Returns 0.
        /// </summary>
        public override int DoAction(int code, int param)
        {
            if (code == dsConst.MC_Pause)
            {
                paused = true;
            }
            else if (code == dsConst.MC_StopRecording)
            {
                StopRecording();
            }
            else if (code == dsConst.MC_Preview || code == dsConst.MC_StartSyncRecording)
            {
                if (code == dsConst.MC_StartSyncRecording)
                {
                    StartRecording();
                }
                runClock.Start();
                paused = false;
                running = true;
            }
            return 0;
        }

        /// <summary>
        /// Writes a short text description of the graph to path. Returns 0.
        /// </summary>
        public int SaveGraphFile(string path)
        {
            File.WriteAllText(path, "Stand-in capture graph " + number + (forceCapture ? "" : " (capture asked)") + Environment.NewLine
                + PropertiesText() + "Renderer: " + rendererType + (rendered ? ", preview" : ", capture only")
                + ", callbacks: " + callbackMode + Environment.NewLine + "File: " + fileName + ", author: " + authorName + Environment.NewLine);
            return 0;
        }

        public override void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            generator.Join();
            if (previewTimer != null)
            {
                previewTimer.Dispose();
            }
            StopRecording();
            lock (frameLock)
            {
                if (lastFrame != null)
                {
                    lastFrame.Dispose();
                    lastFrame = null;
                }
            }
        }

        private void StopPreview()
        {
            rendered = false;
            if (previewTimer != null)
            {
                previewTimer.Stop();
            }
        }

        private void StartRecording()
        {
            lock (frameLock)
            {
                StopRecording();
                if (fileName != null)
                {
                    writer = new AviWriter(fileName, GetVideoSize(), frameRate, audioDeviceName != null,
                        (Quality >= 1 && Quality <= 100) ? Quality : DefaultQuality);
                    recordClock = Stopwatch.StartNew();
                }
            }
        }

        private void StopRecording()
        {
            lock (frameLock)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }

        public override Bitmap GetCurrentImage()
        {
            lock (frameLock)
            {
                return (lastFrame == null) ? null : new Bitmap(lastFrame);
            }
        }

        /// <summary>
        /// Asks for the latest frame. The stand-in always keeps it, so GetLastImage delivers it at once.
        /// </summary>
        public void RequestLastImage(Bitmap target)
        {
        }

        /// <summary>
        /// Copies the latest frame into target (scaled to its size); safe from any thread. Returns false
        /// when there is no frame yet.
        /// </summary>
        public bool GetLastImage(Bitmap target)
        {
            lock (frameLock)
            {
                if (lastFrame == null)
                {
                    return false;
                }
                using (Graphics g = Graphics.FromImage(target))
                {
                    g.DrawImage(lastFrame, 0, 0, target.Width, target.Height);
                }
                return true;
            }
        }

        public override void RepaintVideo()
        {
            lock (frameLock)
            {
                if (rendered && lastFrame != null)
                {
                    DrawToContainer(lastFrame, new Rectangle(Point.Empty, lastFrame.Size));
                    drawnFrameNumber = frameNumber;
                }
            }
        }

        private void OnPreviewTimerTick(object sender, EventArgs e)
        {
            if (running && !paused && frameNumber != drawnFrameNumber)
            {
                RepaintVideo();
            }
        }

        private void GeneratorLoop()
        {
            Stopwatch clock = Stopwatch.StartNew();
            double due = 0;
            while (!disposed)
            {
                double now = clock.Elapsed.TotalMilliseconds;
                if (!running || paused)
                {
                    due = now;
                    Thread.Sleep(10);
                }
                else if (now < due)
                {
                    Thread.Sleep(Math.Max(1, (int)(due - now)));
                }
                else
                {
                    due = Math.Max(due + 1000.0 / frameRate, now);
                    GenerateFrame();
                }
            }
        }

        /// <summary>
        /// Draws the next frame (mirrored by the flips) and makes it the latest one; while recording,
        /// writes it as many times as frames are due since the recording began (real timing).
        /// </summary>
        private void GenerateFrame()
        {
            lock (frameLock)
            {
                Size size = GetVideoSize();
                Bitmap frame = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
                frameNumber++;
                using (Graphics g = Graphics.FromImage(frame))
                {
                    DrawPattern(g, size.Width, size.Height);
                }
                if (FlipHorizontal || FlipVertical)
                {
                    frame.RotateFlip(!FlipVertical ? RotateFlipType.RotateNoneFlipX
                        : (FlipHorizontal ? RotateFlipType.RotateNoneFlipXY : RotateFlipType.RotateNoneFlipY));
                }
                if (lastFrame != null)
                {
                    lastFrame.Dispose();
                }
                lastFrame = frame;
                if (writer != null)
                {
                    writer.WriteFrame(frame, (int)(recordClock.Elapsed.TotalMilliseconds * frameRate / 1000) + 1);
                }
            }
        }

        /// <summary>
        /// Stripes and a ball moving with the frame number, in the camera's colour and scaled by the
        /// zoom factor, lightened or darkened by the brightness; then the name, frame number and time.
        /// </summary>
        private void DrawPattern(Graphics g, int w, int h)
        {
            Color color = palette[Math.Abs(number) % palette.Length];
            g.Clear(Color.FromArgb(color.R / 3, color.G / 3, color.B / 3));
            g.TranslateTransform(w / 2f, h / 2f);
            g.ScaleTransform((float)ZoomFactor, (float)ZoomFactor);
            g.TranslateTransform(-w / 2f, -h / 2f);
            int stripe = Math.Max(4, w / 16);
            using (SolidBrush brush = new SolidBrush(color))
            {
                for (int x = (frameNumber * 4) % (2 * stripe) - 2 * stripe; x < w; x += 2 * stripe)
                {
                    g.FillRectangle(brush, x, 0, stripe, h);
                }
            }
            int d = Math.Max(4, h / 4);
            g.FillEllipse(Brushes.Gold, (frameNumber * 6) % (w + d) - d, (h - d) / 2, d, d);
            g.ResetTransform();
            using (SolidBrush tint = new SolidBrush(Color.FromArgb(Math.Min(255, Math.Abs(Brightness) * 2), Brightness > 0 ? Color.White : Color.Black)))
            using (SolidBrush shade = new SolidBrush(Color.FromArgb(128, Color.Black)))
            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(8, h / 20f), GraphicsUnit.Pixel))
            {
                g.FillRectangle(tint, 0, 0, w, h);
                string text = DeviceName + Environment.NewLine + "Frame " + frameNumber + Environment.NewLine
                    + runClock.Elapsed.TotalSeconds.ToString("0.00") + " s";
                lock (textLock)
                {
                    SizeF textSize = g.MeasureString(text, font);
                    g.FillRectangle(shade, 4, 4, textSize.Width + 8, textSize.Height + 8);
                    g.DrawString(text, font, Brushes.White, 8, 8);
                }
            }
        }

        public DirectShowCameraSettings CameraSettings
        {
            get
            {
                DirectShowCameraSettings snapshot = values.Copy();
                snapshot.deviceName = DeviceName;
                return snapshot;
            }
        }

        public void SetSettings(DirectShowCameraSettings settings)
        {
            if (settings != null)
            {
                values = settings.Copy();
                ZoomFactor = values.zoomFactor;
            }
        }

        public bool SupportExposure => true;
        public bool SupportAutoExposure => true;
        public bool SupportGainAuto => true;
        public bool SupportGainBoost => true;
        public bool SupportWhiteBalanceAuto => true;
        public bool SupportFlipHorizontal => true;
        public bool SupportFlipVertical => true;
        public bool SupportAutoFocus => true;
        public bool SupportManualFocus => true;
        public bool SupportZoom => true;
        public bool SupportBrightness => true;
        public bool SupportContrast => true;
        public bool SupportSharpness => true;
        public bool SupportBacklightCompensation => true;
        public bool SupportWideDynamicRange => true;
        public bool SupportNoiseReduction => true;
        public bool SupportAntiFlicker => true;

        /// <summary>
        /// Mirror the generated frames left to right / top to bottom.
        /// </summary>
        public bool FlipHorizontal { get => values.flipHorizontal; set => values.flipHorizontal = value; }
        public bool FlipVertical { get => values.flipVertical; set => values.flipVertical = value; }

        /// <summary>
        /// Exposure time in ms, 1..500 (default 20).
        /// </summary>
        public float Exposure { get => values.exposure; set => values.exposure = value; }
        public ExposureAutoModes ExposureAuto { get => values.exposureAuto; set => values.exposureAuto = value; }
        public GainAutoModes GainAutoMode { get => values.gainAutoMode; set => values.gainAutoMode = value; }
        public bool GainBoostEnabled { get => values.gainBoostEnabled; set => values.gainBoostEnabled = value; }
        public WhiteBalanceModes WhiteBalanceMode { get => values.whiteBalanceMode; set => values.whiteBalanceMode = value; }
        public bool AutoFocus { get => values.autoFocus; set => values.autoFocus = value; }
        public int Focus { get => values.focus; set => values.focus = value; }

        /// <summary>
        /// Zoom factor 1..4 of the generated picture, about its centre.
        /// </summary>
        public double ZoomFactor { get => values.zoomFactor; set => values.zoomFactor = Math.Max(ZoomMin, Math.Min(ZoomMax, value)); }

        /// <summary>
        /// The zoom factor as a number of steps (0.1) above 1.
        /// </summary>
        public int Zoom { get => (int)Math.Round((ZoomFactor - ZoomMin) / ZoomStep); set => ZoomFactor = ZoomMin + value * ZoomStep; }

        /// <summary>
        /// -64..64: lightens (positive) or darkens (negative) the generated picture.
        /// </summary>
        public int Brightness { get => values.brightness; set => values.brightness = value; }
        public int DefaultBrightness => 0;
        public double Contrast { get => values.contrast; set => values.contrast = value; }
        public double DefaultContrast => 1;
        public int Sharpness { get => values.sharpness; set => values.sharpness = value; }
        public int DefaultSharpness => 5;
        public bool BacklightCompensationEnabled { get => values.backlightCompensationEnabled; set => values.backlightCompensationEnabled = value; }
        public bool WideDynamicRangeEnabled { get => values.wideDynamicRangeEnabled; set => values.wideDynamicRangeEnabled = value; }
        public bool NoiseReductionEnabled { get => values.noiseReductionEnabled; set => values.noiseReductionEnabled = value; }
        public bool AntiFlickerEnabled { get => values.antiFlickerEnabled; set => values.antiFlickerEnabled = value; }

        public void GetExposureRange(out float min, out float max, out float def) => (min, max, def) = (1f, 500f, 20f);

        public void GetFocusRange(out int min, out int max, out int step) => (min, max, step) = (0, 250, 5);

        /// <summary>
        /// The stand-in has no list of zoom factors: returns -1 (count 0), so GetZoomRange applies.
        /// </summary>
        public int GetZoomFactorCount(out int count)
        {
            count = 0;
            return -1;
        }

        public int GetZoomRange(out double min, out double max, out double step)
        {
            min = ZoomMin;
            max = ZoomMax;
            step = ZoomStep;
            return 0;
        }

        public void GetBrightnessRange(out int min, out int max, out int step) => (min, max, step) = (-64, 64, 1);

        public void GetContrastRange(out double min, out double max, out double step) => (min, max, step) = (0.5, 2.0, 0.1);

        public void GetSharpnessRange(out int min, out int max, out int step) => (min, max, step) = (0, 10, 1);

        public void EditProperties()
        {
            MessageBox.Show(PropertiesText(), DeviceName);
        }

        public void EditPinCaptureProperties()
        {
            Size size = GetVideoSize();
            MessageBox.Show(size.Width + " x " + size.Height + ", " + frameRate + " fps, MJPEG quality "
                + ((Quality >= 1 && Quality <= 100) ? Quality : DefaultQuality), DeviceName);
        }

        private string PropertiesText()
        {
            return "Device: " + DeviceName + Environment.NewLine
                + "Exposure: " + Exposure + " ms (auto " + ExposureAuto + "), gain: " + GainAutoMode + (GainBoostEnabled ? " + boost" : "")
                + ", white balance: " + WhiteBalanceMode + Environment.NewLine
                + "Focus: " + Focus + (AutoFocus ? " (auto)" : "") + ", zoom: " + ZoomFactor + ", flip: " + (FlipHorizontal ? "H" : "") + (FlipVertical ? "V" : "")
                + Environment.NewLine + "Brightness: " + Brightness + ", contrast: " + Contrast + ", sharpness: " + Sharpness + Environment.NewLine
                + "Backlight compensation: " + BacklightCompensationEnabled + ", wide dynamic range: " + WideDynamicRangeEnabled
                + ", noise reduction: " + NoiseReductionEnabled + ", anti-flicker: " + AntiFlickerEnabled + Environment.NewLine;
        }
    }
}
