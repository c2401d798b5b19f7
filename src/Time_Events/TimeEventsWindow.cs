/*
 * Shows the test's time events in a grid that is rebuilt from scratch from the document's
 * TimeEventArray. The rebuild happens whenever the array reports an addition, removal, clear,
 * reorder or rename, and whenever Refresh is called. RegisterDoc must run before anything fills
 * the grid, because filling reads the document, and ChangeDoc moves the subscription to another
 * document. When the user picks a row, that event's time goes to the main camera window. Closing
 * the window unsubscribes it and clears the main window's reference to it, and the show-images
 * choice is shared by all instances and kept in the XML settings.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Ralralin.Time_Events
{
    /// <summary>
    /// Lists the time events of the test in time order, with their name, time and, when images are shown, the image
    /// of each video. Selecting an event moves the videos to its time. It follows the list and the test, and tells
    /// the main window when it closes.
    /// </summary>
    public class TimeEventsWindow : Form
    {
        /// <summary>
        /// This is static, so every window and the saved settings share one choice; LoadSettings
        /// and SaveSettings read and write it.
        /// </summary>
        private static bool showImages = true;
        /// <summary>
        /// Goes in an image cell when the event has no image yet for that video, or has fewer slots
        /// than there are videos.
        /// </summary>
        private static Image noImage = new Bitmap(1, 1);

        private DataGridView grid = new DataGridView();
        private CheckBox showImagesCheckBox = new CheckBox();
        private CDocument document;
        private listChangeHandler listChangeHandler;
        /// <summary>
        /// True while FillList rebuilds the grid, so the selection changes the rebuild causes do
        /// not move the videos.
        /// </summary>
        private bool filling;

        public TimeEventsWindow()
        {
            Text = Utilities.GetString("TimeEventsWindow_Title");
            ClientSize = new Size(480, 300);
            showImagesCheckBox.Text = Utilities.GetString("TimeEventsWindow_ShowImages");
            showImagesCheckBox.Dock = DockStyle.Top;
            showImagesCheckBox.Checked = showImages;
            showImagesCheckBox.CheckedChanged += delegate { showImages = showImagesCheckBox.Checked; FillList(); };
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.SelectionChanged += OnSelectionChanged;
            Controls.Add(grid);
            Controls.Add(showImagesCheckBox);
            // The same handler is added in RegisterDoc and removed in ChangeDoc and OnFormClosed.
            listChangeHandler = new listChangeHandler(OnTimeEventsChanged);
        }

        public bool ImagesShowed()
        {
            return showImages;
        }

        /// <summary>
        /// Must be called before the grid is filled, because FillList reads document.NbVideo and
        /// the document's event array.
        /// </summary>
        public void RegisterDoc(CDocument doc)
        {
            document = doc;
            document.itsTimeEventArray.listChange += listChangeHandler;
            FillList();
        }

        public void ChangeDoc(CDocument doc)
        {
            // The old document is left first; otherwise its changes would keep refilling this grid
            // with the new document's events.
            document.itsTimeEventArray.listChange -= listChangeHandler;
            RegisterDoc(doc);
        }

        /// <summary>
        /// Reads the events again, since their images change without telling the list.
        /// </summary>
        public override void Refresh()
        {
            FillList();
            base.Refresh();
        }

        private void OnTimeEventsChanged(int reason, object item)
        {
            // The will-be-removed notices are ignored, so a removal refills the grid once, after
            // the list has changed.
            if (reason == kReasons.newItem || reason == kReasons.itemRemoved || reason == kReasons.allItemsRemoved ||
                reason == kReasons.itemsReordered || reason == kReasons.itemRenamed)
                FillList();
        }

        private void FillList()
        {
            filling = true;
            grid.Rows.Clear();
            grid.Columns.Clear();
            grid.Columns.Add("Name", Utilities.GetString("Column_Name"));
            grid.Columns.Add("Time", Utilities.GetString("Column_Time"));
            // With images hidden, nbImages is 0, so only the Name and Time columns are built and
            // rows are 22 pixels high.
            int nbImages = showImages ? document.NbVideo : 0;
            for (int i = 0; i < nbImages; i++)
            {
                DataGridViewImageColumn column = new DataGridViewImageColumn();
                column.HeaderText = Utilities.GetString("Video") + " " + (i + 1);
                column.ImageLayout = DataGridViewImageCellLayout.Zoom;
                grid.Columns.Add(column);
            }
            grid.RowTemplate.Height = showImages ? 60 : 22;
            foreach (TimeEvent timeEvent in document.itsTimeEventArray)
            {
                // For example, with 2 videos a row is name, time, image 0, image 1; an event with
                // only one slot gets noImage in the last cell.
                object[] row = new object[2 + nbImages];
                row[0] = timeEvent.Name;
                row[1] = Utilities.GetTimeString(timeEvent.Time, Pref.Preferences.Play.TimeFormat);
                for (int i = 0; i < nbImages; i++)
                    row[2 + i] = ((i < timeEvent.ImagesCount) ? timeEvent.GetImage(i) : null) ?? noImage;
                grid.Rows.Add(row);
            }
            // Drops any selection the added rows brought; filling is still true here, so no time
            // is sent.
            grid.ClearSelection();
            filling = false;
        }

        /// <summary>
        /// Only the user's choice moves the videos, by a click or by the keys once the grid holds the focus: Mono
        /// selects the first row by itself when the window shows, and a click that activates the window changes the
        /// selection before the grid takes the focus.
        /// </summary>
        private void OnSelectionChanged(object sender, System.EventArgs e)
        {
            if (filling || (!grid.Focused && Control.MouseButtons == MouseButtons.None) || grid.SelectedRows.Count == 0 ||
                Launcher.Bootstrap2.MainCameraMixForm == null)
                return;
            Launcher.Bootstrap2.MainCameraMixForm.SetCurrentTime(document.itsTimeEventArray[grid.SelectedRows[0].Index].Time);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The handler is removed so the array no longer calls into this closed window; then
            // the main window is told it has no events window.
            document.itsTimeEventArray.listChange -= listChangeHandler;
            if (Launcher.Bootstrap2.MainCameraMixForm != null)
                Launcher.Bootstrap2.MainCameraMixForm.SetTimeEventsWindow(null);
            base.OnFormClosed(e);
        }

        public static string XmlSettingsCategoryName
        {
            get { return "TimeEventsWindow"; }
        }

        public static void LoadSettings(XmlReader reader)
        {
            try
            {
                // Reads up to the end tag of the element the reader started on: ShowImages is
                // read, other elements are skipped whole, and other nodes are stepped over. Any
                // error is swallowed, and showImages keeps whatever was read before it.
                string category = reader.Name;
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(category))
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("ShowImages"))
                        showImages = reader.ReadElementContentAsBoolean();
                    else if (reader.NodeType == XmlNodeType.Element)
                        XmlUtilities.SkipElement(reader);
                    else
                        reader.Read();
                }
            }
            catch
            {
            }
        }

        public static void SaveSettings(XmlWriter writer)
        {
            // Gives Category Category="TimeEventsWindow" holding ShowImages with "true" or
            // "false"; the header leaves the element open, and WriteEndElement closes it.
            XmlUtilities.WriteCategorySettingsHeader(writer, XmlSettingsCategoryName);
            XmlUtilities.WriteElement(writer, "ShowImages", showImages);
            writer.WriteEndElement();
        }
    }
}
