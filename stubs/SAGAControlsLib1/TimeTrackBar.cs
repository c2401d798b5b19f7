// Stand-in for SAGAControlsLib1, the maker's control library: the time slider of the playback
// panel. Values are in samples; it draws a track with the cursor range, two draggable limit
// markers, a draggable cursor and five small action buttons, and runs the play timer.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SAGAControlsLib1
{
    /// <summary>
    /// Actions of the small buttons on the left of the time slider.
    /// </summary>
    public enum TrackBarActions
    {
        GoToLeftLimit,
        StepBackward,
        PlayPause,
        StepForward,
        GoToRightLimit
    }

    /// <summary>
    /// Carries the new value, in samples, of the cursor or of a limit marker.
    /// </summary>
    public class TrackBarValueEventArgs : EventArgs
    {
        public TrackBarValueEventArgs(long value)
        {
            Value = value;
        }

        public long Value { get; private set; }
    }

    /// <summary>
    /// Carries the action of the button the user clicked.
    /// </summary>
    public class TrackBarActionEventArgs : EventArgs
    {
        public TrackBarActionEventArgs(TrackBarActions action)
        {
            Action = action;
        }

        public TrackBarActions Action { get; private set; }
    }

    /// <summary>
    /// Time slider: a cursor within a range of samples, a left and a right limit, and a play timer
    /// that steps the cursor between the limits.
    /// </summary>
    public class TimeTrackBar : Control
    {
        private const int ButtonSize = 18;
        private const int ButtonCount = 5;
        private const int MarkerHalfWidth = 6;
        private const int CursorHalfWidth = 4;
        private const int TrackThickness = 6;

        private enum DragTarget
        {
            None,
            Cursor,
            LeftLimit,
            RightLimit
        }

        private readonly System.Timers.Timer playTimer;
        private long minimum;
        private long maximum;
        private long cursorValue;
        private long leftLimitValue;
        private long rightLimitValue;
        private bool playing;
        private bool timerRunning;
        private int playInterval = 40;
        private DragTarget dragTarget = DragTarget.None;
        private int pressedButton = -1;

        public TimeTrackBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            CursorValueStep = 1L;
            playTimer = new System.Timers.Timer(40.0);
            // Each tick arms the next one once it has been handled, so ticks never pile up on a busy UI thread.
            playTimer.AutoReset = false;
            playTimer.Elapsed += OnPlayTimerElapsed;
        }

        /// <summary>
        /// Raised when the user clicks or drags the cursor, on MoveCursorSteps and on each
        /// auto-play step.
        /// </summary>
        public event EventHandler<TrackBarValueEventArgs> NewCursorValue;

        /// <summary>
        /// Raised while the user drags the left limit marker.
        /// </summary>
        public event EventHandler<TrackBarValueEventArgs> NewLeftDelimitorValue;

        /// <summary>
        /// Raised while the user drags the right limit marker.
        /// </summary>
        public event EventHandler<TrackBarValueEventArgs> NewRightDelimitorValue;

        /// <summary>
        /// Raised when the user clicks one of the action buttons.
        /// </summary>
        public event EventHandler<TrackBarActionEventArgs> ReactOnAction;

        /// <summary>
        /// Raised on each tick of the play timer, after the auto-play step.
        /// </summary>
        public event EventHandler TimerTick;

        /// <summary>
        /// Cursor position in samples; set clamps it to the cursor range and raises no event.
        /// </summary>
        public long CursorValue
        {
            get { return cursorValue; }
            set
            {
                cursorValue = Clamp(value, minimum, maximum);
                Invalidate();
            }
        }

        /// <summary>
        /// Left limit in samples; set raises no event.
        /// </summary>
        public long LeftLimitValue
        {
            get { return leftLimitValue; }
            set
            {
                leftLimitValue = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Right limit in samples; set raises no event.
        /// </summary>
        public long RightLimitValue
        {
            get { return rightLimitValue; }
            set
            {
                rightLimitValue = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Samples the cursor moves for one step.
        /// </summary>
        public long CursorValueStep { get; set; }

        /// <summary>
        /// When true, each timer tick advances the cursor one step.
        /// </summary>
        public bool AutoPlayEnabled { get; set; }

        /// <summary>
        /// Object the timer ticks are marshalled to (the form, so they arrive on the UI thread).
        /// </summary>
        public ISynchronizeInvoke SynchronizingObject
        {
            get { return playTimer.SynchronizingObject; }
            set { playTimer.SynchronizingObject = value; }
        }

        protected override Size DefaultSize
        {
            get { return new Size(400, 34); }
        }

        /// <summary>
        /// Set the range the cursor can take, in samples; the cursor is kept inside it.
        /// </summary>
        public void SetCursorRange(long min, long max)
        {
            minimum = min;
            maximum = max;
            CursorValue = cursorValue;
        }

        /// <summary>
        /// Set the time between two ticks of the play timer.
        /// </summary>
        /// <param name="milliseconds"> Tick period in milliseconds. </param>
        public void SetPlayInterval(int milliseconds)
        {
            playInterval = Math.Max(1, milliseconds);
            playTimer.Interval = playInterval;
        }

        /// <summary>
        /// Show the play (or pause) state and start or stop the play timer.
        /// </summary>
        public void Play(bool play, bool startTimer)
        {
            playing = play;
            timerRunning = startTimer;
            playTimer.Enabled = startTimer;
            Invalidate();
        }

        /// <summary>
        /// Move the cursor by steps * CursorValueStep, kept between the limits, and raise
        /// NewCursorValue.
        /// </summary>
        public void MoveCursorSteps(int steps)
        {
            CursorValue = Clamp(cursorValue + steps * CursorValueStep, leftLimitValue, rightLimitValue);
            OnNewCursorValue();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                playTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnPlayTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A tick queued to the UI thread before Play(false, false) is dropped.
            if (!timerRunning)
            {
                return;
            }
            DateTime start = DateTime.Now;
            if (AutoPlayEnabled)
            {
                long next = cursorValue + CursorValueStep;
                CursorValue = (next > rightLimitValue) ? leftLimitValue : next;
                OnNewCursorValue();
            }
            TimerTick?.Invoke(this, EventArgs.Empty);
            if (timerRunning)
            {
                // The time the tick took is taken off the next wait, so the ticks keep their period when they can.
                playTimer.Interval = Math.Max(1, playInterval - (DateTime.Now - start).TotalMilliseconds);
                playTimer.Start();
            }
        }

        private void OnNewCursorValue()
        {
            NewCursorValue?.Invoke(this, new TrackBarValueEventArgs(cursorValue));
        }

        private static long Clamp(long value, long low, long high)
        {
            return Math.Max(low, Math.Min(high, value));
        }

        #region Layout

        private int TrackLeft
        {
            get { return ButtonCount * (ButtonSize + 2) + 4 + MarkerHalfWidth; }
        }

        private int TrackRight
        {
            get { return Math.Max(TrackLeft + 1, Width - MarkerHalfWidth - 4); }
        }

        private int TrackCenterY
        {
            get { return Height * 2 / 5; }
        }

        private int MarkerTop
        {
            get { return TrackCenterY + TrackThickness / 2 + 2; }
        }

        private Rectangle GetButtonRect(int index)
        {
            return new Rectangle(2 + index * (ButtonSize + 2), (Height - ButtonSize) / 2, ButtonSize, ButtonSize);
        }

        private int ValueToX(long value)
        {
            long span = Math.Max(1L, maximum - minimum);
            double ratio = (double)(Clamp(value, minimum, maximum) - minimum) / span;
            return TrackLeft + (int)Math.Round(ratio * (TrackRight - TrackLeft));
        }

        private long XToValue(int x)
        {
            double ratio = (double)(x - TrackLeft) / (TrackRight - TrackLeft);
            return Clamp(minimum + (long)Math.Round(ratio * (maximum - minimum)), minimum, maximum);
        }

        #endregion

        #region Mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            Capture = true;
            for (int i = 0; i < ButtonCount; i++)
            {
                if (GetButtonRect(i).Contains(e.Location))
                {
                    pressedButton = i;
                    Invalidate();
                    return;
                }
            }
            if (e.X < TrackLeft - MarkerHalfWidth)
            {
                return;
            }
            if (e.Y >= MarkerTop)
            {
                // Below the track: the nearer limit marker, if the click is on it.
                int leftDistance = Math.Abs(e.X - ValueToX(leftLimitValue));
                int rightDistance = Math.Abs(e.X - ValueToX(rightLimitValue));
                if (Math.Min(leftDistance, rightDistance) <= MarkerHalfWidth)
                {
                    dragTarget = (leftDistance < rightDistance ||
                                  (leftDistance == rightDistance && e.X < ValueToX(leftLimitValue)))
                        ? DragTarget.LeftLimit : DragTarget.RightLimit;
                    return;
                }
            }
            dragTarget = DragTarget.Cursor;
            DragTo(e.X);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragTarget != DragTarget.None)
            {
                DragTo(e.X);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Capture = false;
            dragTarget = DragTarget.None;
            if (pressedButton >= 0)
            {
                int button = pressedButton;
                pressedButton = -1;
                Invalidate();
                if (GetButtonRect(button).Contains(e.Location))
                {
                    ReactOnAction?.Invoke(this, new TrackBarActionEventArgs((TrackBarActions)button));
                }
            }
        }

        /// <summary>
        /// Move the dragged cursor or marker to the value under x and raise its event when it
        /// changes.
        /// </summary>
        private void DragTo(int x)
        {
            long value = XToValue(x);
            switch (dragTarget)
            {
                case DragTarget.Cursor:
                    if (value != cursorValue)
                    {
                        CursorValue = value;
                        OnNewCursorValue();
                    }
                    break;
                case DragTarget.LeftLimit:
                    value = Math.Min(value, rightLimitValue);
                    if (value != leftLimitValue)
                    {
                        LeftLimitValue = value;
                        NewLeftDelimitorValue?.Invoke(this, new TrackBarValueEventArgs(value));
                    }
                    break;
                case DragTarget.RightLimit:
                    value = Math.Max(value, leftLimitValue);
                    if (value != rightLimitValue)
                    {
                        RightLimitValue = value;
                        NewRightDelimitorValue?.Invoke(this, new TrackBarValueEventArgs(value));
                    }
                    break;
            }
        }

        #endregion

        #region Drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Color ink = Enabled ? SystemColors.ControlText : SystemColors.GrayText;

            for (int i = 0; i < ButtonCount; i++)
            {
                DrawButton(g, i, ink);
            }

            // The track, with the part between the limits filled.
            int top = TrackCenterY - TrackThickness / 2;
            Rectangle track = new Rectangle(TrackLeft, top, TrackRight - TrackLeft, TrackThickness);
            g.FillRectangle(SystemBrushes.Window, track);
            int leftX = ValueToX(leftLimitValue);
            int rightX = ValueToX(rightLimitValue);
            using (Brush range = new SolidBrush(Enabled ? Color.SteelBlue : SystemColors.ControlDark))
            {
                g.FillRectangle(range, leftX, top, Math.Max(1, rightX - leftX), TrackThickness);
            }
            g.DrawRectangle(SystemPens.ControlDark, track);

            // The limit markers: triangles under the track pointing at their sample.
            using (Brush marker = new SolidBrush(ink))
            {
                int markerBottom = Math.Min(Height - 2, MarkerTop + 2 * MarkerHalfWidth);
                g.FillPolygon(marker, new[] { new Point(leftX, MarkerTop), new Point(leftX, markerBottom),
                    new Point(leftX - MarkerHalfWidth, markerBottom) });
                g.FillPolygon(marker, new[] { new Point(rightX, MarkerTop), new Point(rightX, markerBottom),
                    new Point(rightX + MarkerHalfWidth, markerBottom) });
            }

            // The cursor: a thumb across the track.
            int cursorX = ValueToX(cursorValue);
            Rectangle thumb = new Rectangle(cursorX - CursorHalfWidth, 2, 2 * CursorHalfWidth,
                TrackCenterY + TrackThickness / 2);
            using (Brush thumbBrush = new SolidBrush(Enabled ? Color.OrangeRed : SystemColors.ControlDark))
            {
                g.FillRectangle(thumbBrush, thumb);
            }
            using (Pen thumbPen = new Pen(ink))
            {
                g.DrawRectangle(thumbPen, thumb);
            }
        }

        /// <summary>
        /// Draw one action button: a framed square with its glyph.
        /// </summary>
        private void DrawButton(Graphics g, int index, Color ink)
        {
            Rectangle r = GetButtonRect(index);
            ControlPaint.DrawButton(g, r, index == pressedButton ? ButtonState.Pushed : ButtonState.Normal);
            int cx = r.X + r.Width / 2;
            int cy = r.Y + r.Height / 2;
            using (Brush brush = new SolidBrush(ink))
            {
                switch ((TrackBarActions)index)
                {
                    case TrackBarActions.GoToLeftLimit:
                        g.FillRectangle(brush, cx - 5, cy - 4, 2, 9);
                        FillTriangle(g, brush, cx - 3, cy, 7, false);
                        break;
                    case TrackBarActions.StepBackward:
                        FillTriangle(g, brush, cx - 4, cy, 6, false);
                        g.FillRectangle(brush, cx + 2, cy - 4, 2, 9);
                        break;
                    case TrackBarActions.PlayPause:
                        if (playing)
                        {
                            g.FillRectangle(brush, cx - 4, cy - 4, 3, 9);
                            g.FillRectangle(brush, cx + 1, cy - 4, 3, 9);
                        }
                        else
                        {
                            FillTriangle(g, brush, cx - 3, cy, 7, true);
                        }
                        break;
                    case TrackBarActions.StepForward:
                        g.FillRectangle(brush, cx - 4, cy - 4, 2, 9);
                        FillTriangle(g, brush, cx - 2, cy, 6, true);
                        break;
                    case TrackBarActions.GoToRightLimit:
                        FillTriangle(g, brush, cx - 4, cy, 7, true);
                        g.FillRectangle(brush, cx + 3, cy - 4, 2, 9);
                        break;
                }
            }
        }

        /// <summary>
        /// Fill a triangle of the given width, from x, pointing right or left, centred on y.
        /// </summary>
        private static void FillTriangle(Graphics g, Brush brush, int x, int y, int width, bool pointsRight)
        {
            int half = width * 2 / 3;
            Point[] points = pointsRight
                ? new[] { new Point(x, y - half), new Point(x, y + half), new Point(x + width, y) }
                : new[] { new Point(x + width, y - half), new Point(x + width, y + half), new Point(x, y) };
            g.FillPolygon(brush, points);
        }

        #endregion
    }
}
