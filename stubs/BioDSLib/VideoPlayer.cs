// Stand-in for BioDSLib, the DirectShow capture/playback library: plays the MJPEG AVI files of the
// stand-in capture graph, one or several (mixer) sources, with an overlay drawn over the frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BioDSLib
{
    /// <summary>
    /// A player of MJPEG AVI files. Each source added is a stream (index = order of adding) with its own
    /// output rectangle in the output window, flips and volume. The frame shown is composed at the size
    /// of stream 0's frames, the overlay is laid over it, and the source rectangle of SetVideoPosition
    /// is drawn into the container. Playback (MC_Run) runs on a Forms timer at Rate. Everything runs on
    /// the UI thread. No sound is played.
    /// </summary>
    public class VideoPlayer : DSGraph
    {
        private const int SilentVolume = -10000;

        private readonly List<Source> sources = new List<Source>();
        private readonly System.Windows.Forms.Timer playTimer = new System.Windows.Forms.Timer();
        private readonly Stopwatch playClock = new Stopwatch();
        private double playStart;
        private double position;
        private Bitmap composed;
        private Rectangle sourceRect = Rectangle.Empty;
        private uint mainMode = MIXER_MODE.KeepVideo;
        private Color backgroundColor = Color.Black;
        private Bitmap overlay;
        private float overlayOpacity = 1;
        private Bitmap pendingOverlay;
        private Graphics pendingGraphics;
        private IntPtr pendingDC = IntPtr.Zero;

        /// <summary>
        /// ownerHandle, renderer, nbStreams and playerId are not needed by the stand-in.
        /// </summary>
        public VideoPlayer(Control container, IntPtr ownerHandle, RendererTypes renderer, int nbStreams, int playerId)
            : base(container)
        {
            Rate = 1;
            playTimer.Tick += OnPlayTimerTick;
        }

        /// <summary>
        /// Adds the AVI file path as the next stream. The stand-in does not deinterlace, so
        /// deinterlaceMode comes back 0. Returns 0, or an error code when the file is missing or is not
        /// an MJPEG AVI.
        /// </summary>
        public int AddSrcFileName2(string path, ref int deinterlaceMode, bool upperFieldFirst)
        {
            AviReader file;
            int hr = AviReader.Open(path, out file);
            if (hr == 0)
            {
                sources.Add(new Source(file));
                deinterlaceMode = 0;
            }
            return hr;
        }

        public int CountOfSources => sources.Count;

        /// <summary>
        /// The stand-in draws every stream itself, decodes JPEG itself and has no mixing preferences:
        /// these three change nothing and return 0.
        /// </summary>
        public int SetNumberOfStreams(int count) => 0;
        public int AddBicxDecoderFilter() => 0;
        public int SetMixingPref(uint mode) => 0;

        public int SetBackgroundColor(Color color)
        {
            backgroundColor = color;
            return 0;
        }

        public override Size GetVideoSize() => (sources.Count > 0) ? sources[0].File.FrameSize : Size.Empty;

        /// <summary>
        /// Longest duration of the sources in ms (frames x period). Returns 0, or an error code without
        /// a source.
        /// </summary>
        public int GetDuration(ref double milliseconds)
        {
            if (sources.Count == 0)
            {
                return Utilities.ErrorNoSource;
            }
            milliseconds = Duration;
            return 0;
        }

        /// <summary>
        /// Frame period of stream 0 in ms. Returns 0, or an error code without a source.
        /// </summary>
        public int GetFramePeriod(ref double milliseconds)
        {
            if (sources.Count == 0)
            {
                return Utilities.ErrorNoSource;
            }
            milliseconds = sources[0].File.FramePeriod;
            return 0;
        }

        private double Duration
        {
            get
            {
                double duration = 0;
                foreach (Source source in sources)
                {
                    duration = Math.Max(duration, source.File.FrameCount * source.File.FramePeriod);
                }
                return duration;
            }
        }

        private Source SourceAt(int stream) => (stream >= 0 && stream < sources.Count) ? sources[stream] : null;

        private void Change(int stream, Action<Source> change)
        {
            Source source = SourceAt(stream);
            if (source != null)
            {
                change(source);
                Show();
            }
        }

        /// <summary>
        /// Shows (and draws) the frames at milliseconds, clamped to 0..duration. Returns 0.
        /// </summary>
        public int SetPosition(double milliseconds)
        {
            position = Math.Max(0, Math.Min(milliseconds, Duration));
            Show();
            return 0;
        }

        public double GetCurrentPosition()
        {
            if (sources.Count == 0)
            {
                return 0;
            }
            return sources[0].FrameIndexAt(position) * sources[0].File.FramePeriod;
        }

        /// <summary>
        /// Playback speed, 1 = normal.
        /// </summary>
        public double Rate { get; set; }

        /// <summary>
        /// MC_Run plays from the current position to the end; MC_Pause and MC_Stop stop there;
        /// MC_RunAndPause stops and shows the frames at the current position (the first ones after
        /// loading). Returns 0.
        /// </summary>
        public override int DoAction(int code, int param)
        {
            switch (code)
            {
                case dsConst.MC_Run:
                    if (sources.Count > 0 && Rate > 0)
                    {
                        playStart = position;
                        playClock.Restart();
                        playTimer.Interval = Math.Max(10, (int)(sources[0].File.FramePeriod / Rate));
                        playTimer.Start();
                    }
                    break;
                case dsConst.MC_Pause:
                case dsConst.MC_Stop:
                    playTimer.Stop();
                    break;
                case dsConst.MC_RunAndPause:
                    playTimer.Stop();
                    Show();
                    break;
            }
            return 0;
        }

        private void OnPlayTimerTick(object sender, EventArgs e)
        {
            double next = playStart + playClock.Elapsed.TotalMilliseconds * Rate;
            if (next >= Duration)
            {
                playTimer.Stop();
            }
            SetPosition(next);
        }

        /// <summary>
        /// Places the streams: KeepVideo or a single source: each over the whole window; Divide with
        /// Horizontal: stacked; Divide otherwise: side by side; PIP: stream 0 over the whole window and
        /// the others as small insets along the bottom right; Mix: all over the whole window, blended.
        /// Returns 0.
        /// </summary>
        public int PlaceAutomatically(uint mainMode, uint subMode)
        {
            this.mainMode = mainMode;
            int count = sources.Count;
            for (int i = 0; i < count; i++)
            {
                NormRect rect = sources[i].Rect;
                rect.left = rect.top = 0;
                rect.right = rect.bottom = 1;
                if (count == 1 || mainMode == MIXER_MODE.KeepVideo || mainMode == MIXER_MODE.Mix)
                {
                    continue;
                }
                if (mainMode == MIXER_MODE.Divide && subMode == MIXER_MODE.Horizontal)
                {
                    rect.top = (float)i / count;
                    rect.bottom = (float)(i + 1) / count;
                }
                else if (mainMode == MIXER_MODE.Divide)
                {
                    rect.left = (float)i / count;
                    rect.right = (float)(i + 1) / count;
                }
                else if (mainMode == MIXER_MODE.PIP && i > 0)
                {
                    rect.right = 0.98f - (i - 1) * 0.32f;
                    rect.left = rect.right - 0.3f;
                    rect.bottom = 0.98f;
                    rect.top = 0.68f;
                }
            }
            Show();
            return 0;
        }

        public int GetOuputRect(int stream, NormRect rect)
        {
            NormRect output = SourceAt(stream)?.Rect ?? rect;
            rect.left = output.left;
            rect.top = output.top;
            rect.right = output.right;
            rect.bottom = output.bottom;
            return 0;
        }

        /// <summary>
        /// Moves the output rectangle of stream by dx, dy (fractions of the window) and redraws.
        /// Returns 0.
        /// </summary>
        public int MoveOuputRect(int stream, float dx, float dy)
        {
            Change(stream, source =>
            {
                source.Rect.left += dx;
                source.Rect.right += dx;
                source.Rect.top += dy;
                source.Rect.bottom += dy;
            });
            return 0;
        }

        /// <summary>
        /// The topmost stream whose output rectangle holds the point (fractions of the window), -1 for
        /// none.
        /// </summary>
        public int GetStreamPointedBy(float x, float y)
        {
            for (int i = sources.Count - 1; i >= 0; i--)
            {
                NormRect rect = sources[i].Rect;
                if (x >= rect.left && x < rect.right && y >= rect.top && y < rect.bottom)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool SupportFlipHorizontal => true;
        public bool SupportFlipVertical => true;

        public void FlipHorizontally(int stream) => Change(stream, source => source.FlipHorizontal = !source.FlipHorizontal);
        public void FlipVertically(int stream) => Change(stream, source => source.FlipVertical = !source.FlipVertical);
        public bool IsFlipHorizontally(int stream) => SourceAt(stream)?.FlipHorizontal == true;
        public bool IsFlipVertically(int stream) => SourceAt(stream)?.FlipVertical == true;

        /// <summary>
        /// src: the part of the composed frame to show, in its pixels; dst: where in the container, in
        /// client pixels. Takes effect at the next drawing. Returns 0.
        /// </summary>
        public int SetVideoPosition(ref Rectangle src, ref Rectangle dst)
        {
            sourceRect = src;
            destination = dst;
            return 0;
        }

        /// <summary>
        /// A copy of the composed frame shown (without the overlay), or null without a source.
        /// </summary>
        public override Bitmap GetCurrentImage()
        {
            if (composed == null)
            {
                Compose();
            }
            return (composed == null) ? null : new Bitmap(composed);
        }

        public override void RepaintVideo()
        {
            if (composed == null)
            {
                Compose();
            }
            if (composed == null)
            {
                return;
            }
            Rectangle source = sourceRect.IsEmpty ? new Rectangle(Point.Empty, composed.Size) : sourceRect;
            if (overlay == null)
            {
                DrawToContainer(composed, source);
                return;
            }
            using (Bitmap shown = new Bitmap(composed))
            {
                using (Graphics g = Graphics.FromImage(shown))
                using (ImageAttributes opacity = Opacity(overlayOpacity))
                {
                    g.DrawImage(overlay, new Rectangle(Point.Empty, shown.Size), 0, 0, overlay.Width, overlay.Height, GraphicsUnit.Pixel, opacity);
                }
                DrawToContainer(shown, source);
            }
        }

        private void Show()
        {
            Compose();
            RepaintVideo();
        }

        /// <summary>
        /// Composes the frames at the current position: each stream in its output rectangle (mirrored
        /// by its flips), in order, over the background; in Mix mode stream i is laid with opacity
        /// 1/(i+1), which blends all streams equally.
        /// </summary>
        private void Compose()
        {
            if (composed != null)
            {
                composed.Dispose();
                composed = null;
            }
            if (sources.Count == 0)
            {
                return;
            }
            Size size = GetVideoSize();
            composed = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(composed))
            {
                g.Clear(backgroundColor);
                for (int i = 0; i < sources.Count; i++)
                {
                    Source source = sources[i];
                    Bitmap frame = source.FrameAt(position);
                    if (frame == null)
                    {
                        continue;
                    }
                    float x0 = source.Rect.left * size.Width;
                    float x1 = source.Rect.right * size.Width;
                    float y0 = source.Rect.top * size.Height;
                    float y1 = source.Rect.bottom * size.Height;
                    if (source.FlipHorizontal)
                    {
                        float x = x0;
                        x0 = x1;
                        x1 = x;
                    }
                    if (source.FlipVertical)
                    {
                        float y = y0;
                        y0 = y1;
                        y1 = y;
                    }
                    PointF[] corners = { new PointF(x0, y0), new PointF(x1, y0), new PointF(x0, y1) };
                    using (ImageAttributes opacity = Opacity((mainMode == MIXER_MODE.Mix) ? 1f / (i + 1) : 1f))
                    {
                        g.DrawImage(frame, corners, new RectangleF(0, 0, frame.Width, frame.Height), GraphicsUnit.Pixel, opacity);
                    }
                }
            }
        }

        private static ImageAttributes Opacity(float alpha)
        {
            ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(new ColorMatrix { Matrix33 = alpha });
            return attributes;
        }

        /// <summary>
        /// Starts a new overlay: a transparent bitmap of width x height, and returns the device context of
        /// a Graphics over it, to be drawn on (Graphics.FromHdc) and then handed to PrepareToBlend.
        /// </summary>
        public IntPtr GetOverlayDC(IntPtr hwnd, int width, int height)
        {
            DropPendingOverlay();
            pendingOverlay = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
            pendingGraphics = Graphics.FromImage(pendingOverlay);
            pendingGraphics.Clear(Color.Transparent);
            pendingDC = pendingGraphics.GetHdc();
            return pendingDC;
        }

        /// <summary>
        /// enable with the context of GetOverlayDC: releases it, and from then on that overlay is laid
        /// over every frame drawn, stretched to the frame, with transparency percent (0 = opaque).
        /// enable false removes the overlay. Returns 0.
        /// </summary>
        public int PrepareToBlend(IntPtr dc, bool enable, int transparency, int width, int height)
        {
            if (!enable)
            {
                SetOverlay(null);
                return 0;
            }
            overlayOpacity = Math.Max(0, Math.Min(100, 100 - transparency)) / 100f;
            if (dc != IntPtr.Zero && dc == pendingDC)
            {
                Bitmap ready = pendingOverlay;
                pendingOverlay = null;
                DropPendingOverlay();
                SetOverlay(ready);
            }
            return 0;
        }

        public void DrawLine(Color color, Point pt1, Point pt2)
        {
            using (Graphics g = OverlayGraphics())
            using (Pen pen = new Pen(color))
            {
                g.DrawLine(pen, pt1, pt2);
            }
        }

        /// <summary>
        /// Angles in radians, counter-clockwise (the negated GDI+ angles).
        /// </summary>
        public void DrawArc(Color color, int x, int y, int width, int height, float startAngle, float sweepAngle)
        {
            using (Graphics g = OverlayGraphics())
            using (Pen pen = new Pen(color))
            {
                g.DrawArc(pen, x, y, width, height, Degrees(startAngle), Degrees(sweepAngle));
            }
        }

        /// <summary>
        /// Angles in radians, counter-clockwise (the negated GDI+ angles).
        /// </summary>
        public void FillPie(Color color, int x, int y, int width, int height, float startAngle, float sweepAngle)
        {
            using (Graphics g = OverlayGraphics())
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.FillPie(brush, x, y, width, height, Degrees(startAngle), Degrees(sweepAngle));
            }
        }

        public void DrawString(string text, IntPtr hfont, Color color, float x, float y)
        {
            using (Graphics g = OverlayGraphics())
            using (Font font = NativeFont.FromHandle(hfont))
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.DrawString(text, font, brush, x, y);
            }
        }

        public SizeF MeasureString(string text, Font font)
        {
            using (Graphics g = OverlayGraphics())
            {
                return g.MeasureString(text, font);
            }
        }

        private Graphics OverlayGraphics()
        {
            if (pendingOverlay == null && overlay == null)
            {
                Size size = GetVideoSize();
                SetOverlay(new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb));
            }
            Graphics g = Graphics.FromImage(pendingOverlay ?? overlay);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            return g;
        }

        private static float Degrees(float radians) => (float)(-radians * 180 / Math.PI);

        private void SetOverlay(Bitmap bitmap)
        {
            if (overlay != null)
            {
                overlay.Dispose();
            }
            overlay = bitmap;
        }

        private void DropPendingOverlay()
        {
            if (pendingGraphics != null)
            {
                pendingGraphics.ReleaseHdc(pendingDC);
                pendingGraphics.Dispose();
                pendingGraphics = null;
            }
            if (pendingOverlay != null)
            {
                pendingOverlay.Dispose();
                pendingOverlay = null;
            }
            pendingDC = IntPtr.Zero;
        }

        public bool IsAudioPresent(int stream) => SourceAt(stream)?.File.HasAudio == true;

        public bool Mute { get; set; }

        /// <summary>
        /// Volume of stream 0 in hundredths of dB (0 = full, -10000 = silent).
        /// </summary>
        public int Volume
        {
            set { SetVolume(0, value); }
        }

        /// <summary>
        /// Volume heard from stream: -10000 while muted, else its volume.
        /// </summary>
        public int GetVolume(int stream) => Mute ? SilentVolume : GetUnmutedVolume(stream);

        /// <summary>
        /// Volume of stream whether muted or not (0 for a stream that does not exist).
        /// </summary>
        public int GetUnmutedVolume(int stream) => SourceAt(stream)?.Volume ?? 0;

        public void SetVolume(int stream, int volume)
        {
            Source source = SourceAt(stream);
            if (source != null)
            {
                source.Volume = Math.Max(SilentVolume, Math.Min(0, volume));
            }
        }

        public override void Dispose()
        {
            playTimer.Stop();
            playTimer.Dispose();
            DropPendingOverlay();
            SetOverlay(null);
            if (composed != null)
            {
                composed.Dispose();
                composed = null;
            }
            foreach (Source source in sources)
            {
                source.Dispose();
            }
            sources.Clear();
        }

        /// <summary>
        /// One stream: its file, output rectangle, flips, volume and the frame last decoded.
        /// </summary>
        private sealed class Source : IDisposable
        {
            private int shownIndex = -1;
            private Bitmap shown;

            public Source(AviReader file)
            {
                File = file;
                Rect = new NormRect { right = 1, bottom = 1 };
            }

            public AviReader File { get; private set; }
            public NormRect Rect { get; private set; }
            public bool FlipHorizontal { get; set; }
            public bool FlipVertical { get; set; }
            public int Volume { get; set; }

            public int FrameIndexAt(double milliseconds) => Math.Max(0, Math.Min((int)(milliseconds / File.FramePeriod + 1e-6), File.FrameCount - 1));

            public Bitmap FrameAt(double milliseconds)
            {
                int index = FrameIndexAt(milliseconds);
                if (index != shownIndex)
                {
                    DropFrame();
                    shown = File.ReadFrame(index);
                    shownIndex = index;
                }
                return shown;
            }

            public void Dispose()
            {
                DropFrame();
                File.Dispose();
            }

            private void DropFrame()
            {
                if (shown != null)
                {
                    shown.Dispose();
                    shown = null;
                }
            }
        }
    }
}
