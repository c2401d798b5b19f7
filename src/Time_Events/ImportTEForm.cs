/*
 * Builds a fixed-size dialog that loads a pressure step file and lists the start and end of every
 * step as checked time events, so the user can choose which ones to import. Choosing a list entry
 * or dragging the slider raises CursorMove with a time, and a listener moves the videos; the form
 * never changes a video itself. Propose fills proposedEvents and the list's items together, so an
 * item's index is also its event's index. The selection handler and ImportedTimeEvents both rely
 * on that match. The caller can read ImportedTimeEvents once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ralralin.Document_Forms.Pressures;

namespace Ralralin.Time_Events
{
    /// <summary>
    /// Offers the start and end of each step of a pressure step file as time events named after
    /// TimeEventsStepTypes and the step's number on its side, e.g. leftStart1. The slider and the list move the
    /// videos' time while the window is open.
    /// </summary>
    public class ImportTEForm : Form
    {
        /// <summary>
        /// Passed on unchanged to every TimeEvent that Propose creates.
        /// </summary>
        private int nbVideo;
        /// <summary>
        /// Time covered by one slider step, in the same unit as duration and currentTime; the
        /// slider itself counts whole frames.
        /// </summary>
        private double framePeriod;
        private CheckedListBox eventsList = new CheckedListBox();
        private TrackBar timeTrackBar = new TrackBar();
        /// <summary>
        /// Kept in the same order as eventsList.Items, one event per item, so a list index is also
        /// an index into this list.
        /// </summary>
        private List<TimeEvent> proposedEvents = new List<TimeEvent>();

        public event EventHandler<TimeCursorEventArg> CursorMove;

        public ImportTEForm(double duration, double framePeriod, double currentTime, int nbVideo)
        {
            this.nbVideo = nbVideo;
            this.framePeriod = framePeriod;
            Text = Utilities.GetString("ImportTEForm_Title");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(360, 330);
            Button openButton = new Button();
            openButton.Text = Utilities.GetString("ImportTEForm_Open");
            openButton.SetBounds(10, 10, 160, 28);
            openButton.Click += OnOpenClick;
            eventsList.SetBounds(10, 46, 340, 180);
            eventsList.SelectedIndexChanged += delegate
            {
                // A cleared selection gives SelectedIndex -1 and moves nothing.
                if (eventsList.SelectedIndex >= 0)
                    MoveCursor(proposedEvents[eventsList.SelectedIndex].Time);
            };
            timeTrackBar.SetBounds(10, 234, 340, 40);
            // Whole frames in the duration, at least 1 so the slider still has a range for a zero
            // or very short duration: a duration of 10 with a framePeriod of 0.04 gives 250.
            timeTrackBar.Maximum = Math.Max(1, (int)(duration / framePeriod));
            timeTrackBar.TickStyle = TickStyle.None;
            // Clamps the current frame into 0..Maximum, because TrackBar throws when Value is set
            // outside its range.
            timeTrackBar.Value = Math.Min(timeTrackBar.Maximum, Math.Max(0, (int)(currentTime / framePeriod)));
            // Turns the frame back into a time: frame 25 with a framePeriod of 0.04 gives 1.0.
            timeTrackBar.Scroll += delegate { MoveCursor(timeTrackBar.Value * framePeriod); };
            Button okButton = new Button();
            okButton.Text = Utilities.GetString("OK");
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(190, 290, 75, 28);
            Button cancelButton = new Button();
            cancelButton.Text = Utilities.GetString("Cancel");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(275, 290, 75, 28);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { openButton, eventsList, timeTrackBar, okButton, cancelButton });
        }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The proposed events that are checked.
        /// </summary>
        public List<TimeEvent> ImportedTimeEvents
        {
            get
            {
                // Built again on every read, so checks changed later give a different list; the
                // list is empty when nothing is checked or no file was read.
                List<TimeEvent> imported = new List<TimeEvent>();
                foreach (int index in eventsList.CheckedIndices)
                    imported.Add(proposedEvents[index]);
                return imported;
            }
        }

        private void MoveCursor(double time)
        {
            // Raised only when something has subscribed.
            if (CursorMove != null)
                CursorMove(this, new TimeCursorEventArg(time));
        }

        private void OnOpenClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = InitialDirectory;
                // If the file dialog is cancelled, the previous proposals stay as they were.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    ReadSteps(dialog.FileName);
            }
        }

        /// <summary>
        /// Proposes the start and the end of each step of the file, all checked.
        /// </summary>
        public void ReadSteps(string fileName)
        {
            // Both lists are cleared first, so a second file replaces the first; if loading then
            // throws, both stay empty.
            proposedEvents.Clear();
            eventsList.Items.Clear();
            int leftSteps = 0, rightSteps = 0;
            foreach (FootscanStep step in Footscan.Load(fileName).Steps)
            {
                // Any step kind other than Left is numbered and named as a right step.
                bool left = Footscan.KindOf(step) == StepKind.Left;
                // Left and right steps are counted separately from 1: the order left, right, left
                // gives leftStart1, rightStart1 and leftStart2, plus the matching ends.
                int number = left ? ++leftSteps : ++rightSteps;
                Propose((left ? TimeEventsStepTypes.leftStart : TimeEventsStepTypes.rightStart).ToString() + number, step.StartTime);
                Propose((left ? TimeEventsStepTypes.leftEnd : TimeEventsStepTypes.rightEnd).ToString() + number, step.EndTime);
            }
            // Mono draws the last item added to a shown list as unchecked until it is painted again.
            eventsList.Invalidate();
        }

        private void Propose(string name, double time)
        {
            // The first argument is the event's position in proposedEvents, so events are numbered
            // 0, 1, 2 in the order they are proposed; the time is narrowed to float.
            TimeEvent timeEvent = new TimeEvent(proposedEvents.Count, (float)time, nbVideo);
            timeEvent.ShortName = timeEvent.Name = name;
            proposedEvents.Add(timeEvent);
            // Items are added already checked, so every proposal is imported unless the user
            // unchecks it.
            eventsList.Items.Add(name + "  " + Utilities.GetTimeString(time, Pref.Preferences.Play.TimeFormat), true);
        }
    }
}
