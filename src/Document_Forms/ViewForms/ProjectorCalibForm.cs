/*
 * Links the image points a video panel collects with the 3-D reference points typed into the grid,
 * and calibrates that video's camera once there are at least six pairs. The reference points and
 * the expected distance are static, so they are shared by every video and every window and persist
 * through LoadSettings and SaveSettings. FillGrid and the calibrate handler first call
 * ReadReferencePoints to capture what was typed, then read the clicked points from the panel whose
 * VideoId matches the selected video. A successful calibration raises ProjectorCalibrated with the
 * calibrator as the projector. The static Show methods reuse the one window attached to a panel or
 * video window and only create one when none is attached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using NR4B;

namespace Ralralin.Document_Forms.ViewForms
{
    /// <summary>
    /// Calibrates the camera of a video (DLT) from the points clicked on it and the 3-D points of the scene they show,
    /// which the user types beside them. One window serves the main window for its whole life: closing only hides it,
    /// since each panel listens to it once.
    /// </summary>
    public class ProjectorCalibForm : Form
    {
        public delegate void ProjectorCalibEventHandler(object sender, ProjectorCalibEventArgs args);

        /// <summary>
        /// Raised only after a calibration succeeds; the calibrator itself is passed as the
        /// projector.
        /// </summary>
        public event ProjectorCalibEventHandler ProjectorCalibrated;

        /// <summary>
        /// One list for all videos: switching video keeps the same X, Y and Z rows and only changes
        /// the image columns.
        /// </summary>
        private static List<PointD> referencePoints = new List<PointD>();
        private static double expectedDistance = 3000;

        private IVideoForm videoForm;
        private int nuVideo;
        private ComboBox videoComboBox = new ComboBox();
        private DataGridView pointsGrid = new DataGridView();
        private NumericUpDown distanceUpDown = new NumericUpDown();
        private Label resultLabel = new Label();

        public ProjectorCalibForm(IVideoForm videoForm)
        {
            this.videoForm = videoForm;
            Text = Utilities.GetString("ProjectorCalibForm_Title");
            ClientSize = new Size(470, 330);
            videoComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            videoComboBox.SetBounds(10, 10, 120, 24);
            // Entry i is video i, so the selected index is used directly as nuVideo.
            for (int i = 0; i < videoForm.NbVideo; i++)
                videoComboBox.Items.Add(Utilities.GetString("Video") + " " + (i + 1));
            // FillGrid saves the typed reference points before the rows are rebuilt for the new
            // video.
            videoComboBox.SelectedIndexChanged += delegate { nuVideo = videoComboBox.SelectedIndex; FillGrid(); };
            distanceUpDown.SetBounds(340, 10, 120, 24);
            distanceUpDown.Maximum = 1000000;
            distanceUpDown.Value = (decimal)expectedDistance;
            Label distanceLabel = new Label();
            distanceLabel.Text = Utilities.GetString("ProjectorCalib_ExpectedDistance");
            distanceLabel.SetBounds(140, 14, 195, 20);
            pointsGrid.SetBounds(10, 44, 450, 200);
            pointsGrid.AllowUserToAddRows = false;
            pointsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            foreach (string column in new string[] { "Image X", "Image Y", "X", "Y", "Z" })
                pointsGrid.Columns.Add(column, column);
            // The image columns come from the panel's clicks and are only shown, never read back.
            pointsGrid.Columns[0].ReadOnly = pointsGrid.Columns[1].ReadOnly = true;
            Button calibrateButton = new Button();
            calibrateButton.Text = Utilities.GetString("ProjectorCalib_Calibrate");
            calibrateButton.SetBounds(10, 252, 110, 28);
            calibrateButton.Click += OnCalibrateClick;
            Button clearButton = new Button();
            clearButton.Text = Utilities.GetString("ProjectorCalib_Clear");
            clearButton.SetBounds(130, 252, 110, 28);
            clearButton.Click += OnClearClick;
            resultLabel.SetBounds(10, 288, 450, 36);
            Controls.AddRange(new Control[] { videoComboBox, distanceLabel, distanceUpDown, pointsGrid, calibrateButton, clearButton, resultLabel });
        }

        /// <summary>
        /// Shows the window for a video whose panel was just clicked, with its points.
        /// </summary>
        public static void ShowProjectorCalibForm(int nuVideo, IVideoPanel panel)
        {
            // Creates a window for this panel alone when it has none; the window is not attached
            // to the video window or to the other panels.
            if (panel.ProjectorCalibrationForm == null)
                panel.ProjectorCalibrationForm = new ProjectorCalibForm(panel.VideoForm);
            panel.ProjectorCalibrationForm.ShowVideo(nuVideo);
        }

        /// <summary>
        /// Shows the window for all the panels of a window.
        /// </summary>
        public static void ShowProjectorCalibForm(IVideoForm videoForm, List<IVideoPanel> panels)
        {
            // Reuses the video window's calibration window if it has one, attaches it to every
            // given panel, and shows the last selected video, which starts at 0.
            ProjectorCalibForm form = videoForm.ProjectorCalibrationForm ?? new ProjectorCalibForm(videoForm);
            foreach (IVideoPanel panel in panels)
                panel.ProjectorCalibrationForm = form;
            videoForm.ProjectorCalibrationForm = form;
            form.ShowVideo(form.nuVideo);
        }

        private void ShowVideo(int video)
        {
            nuVideo = video;
            // Guards SelectedIndex, which throws when out of range; a change of selection also
            // fires the handler, so the grid can be filled twice.
            if (video < videoComboBox.Items.Count)
                videoComboBox.SelectedIndex = video;
            FillGrid();
            Show();
            BringToFront();
        }

        private IVideoPanel PanelOf(int video)
        {
            // Only VideoPanel instances carry a VideoId; null when no panel shows that video.
            foreach (IVideoPanel panel in videoForm.VideoPanels)
                if (panel is VideoPanel && ((VideoPanel)panel).VideoId == video)
                    return panel;
            return null;
        }

        /// <summary>
        /// One row a point: the clicked image point (centred, y up) beside its reference point.
        /// </summary>
        private void FillGrid()
        {
            // The typed points must be read before Rows.Clear removes them. There is one row per
            // index up to the longer list: 4 clicks and 6 reference points give 6 rows, and the
            // last 2 have empty image cells.
            ReadReferencePoints();
            IVideoPanel panel = PanelOf(nuVideo);
            List<PointD> imagePoints = (panel != null) ? panel.CalibImagePoints : new List<PointD>();
            pointsGrid.Rows.Clear();
            for (int i = 0; i < Math.Max(imagePoints.Count, referencePoints.Count); i++)
            {
                object[] row = new object[5];
                if (i < imagePoints.Count)
                {
                    row[0] = imagePoints[i].X;
                    row[1] = imagePoints[i].Y;
                }
                if (i < referencePoints.Count)
                {
                    row[2] = referencePoints[i].X;
                    row[3] = referencePoints[i].Y;
                    row[4] = referencePoints[i].Z;
                }
                pointsGrid.Rows.Add(row);
            }
        }

        /// <summary>
        /// Keeps the reference points typed in the grid, up to the first incomplete row.
        /// </summary>
        private void ReadReferencePoints()
        {
            // With no rows yet, the list is kept as it is, so the points loaded from settings
            // survive the first fill.
            if (pointsGrid.Rows.Count == 0)
                return;
            referencePoints.Clear();
            foreach (DataGridViewRow row in pointsGrid.Rows)
            {
                double x, y, z;
                // Stops at the first row with a missing or unparsable X, Y or Z: with rows 1 and 2
                // complete, row 3 lacking Z and row 4 complete, only 2 points are kept.
                if (!Read(row.Cells[2], out x) || !Read(row.Cells[3], out y) || !Read(row.Cells[4], out z))
                    break;
                referencePoints.Add(new PointD(x, y, z));
            }
        }

        private static bool Read(DataGridViewCell cell, out double value)
        {
            value = 0;
            // Parses in the current culture, so the decimal separator follows the system settings;
            // a null cell fails, with the value left at 0.
            return cell.Value != null && double.TryParse(cell.Value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        private void OnCalibrateClick(object sender, EventArgs e)
        {
            ReadReferencePoints();
            expectedDistance = (double)distanceUpDown.Value;
            IVideoPanel panel = PanelOf(nuVideo);
            // No panel counts as zero clicks and so fails the six-point check below.
            int count = (panel != null) ? panel.CalibImagePoints.Count : 0;
            // Needs at least six clicked points and a reference point for each. Extra reference
            // points are dropped by GetRange: 7 clicks and 9 references calibrate with the first
            // 7.
            if (count < 6 || referencePoints.Count < count)
            {
                resultLabel.Text = Utilities.GetString("ProjectorCalib_SixPoints");
                return;
            }
            VideoDltCalibator calibrator = new VideoDltCalibator(nuVideo);
            calibrator.Calibrate(panel, referencePoints.GetRange(0, count), expectedDistance);
            if (!calibrator.Succeeded)
            {
                resultLabel.Text = Utilities.GetString("ProjectorCalib_Failed");
                return;
            }
            VectorD center = calibrator.OpticalCenter;
            // The result shows the RMS error and the three coordinates of the optical center.
            resultLabel.Text = string.Format(Utilities.GetString("ProjectorCalib_Result"), calibrator.RmsError, center[0], center[1], center[2]);
            if (ProjectorCalibrated != null)
                ProjectorCalibrated(this, new ProjectorCalibEventArgs(nuVideo, calibrator));
        }

        private void OnClearClick(object sender, EventArgs e)
        {
            // Clears only the clicked image points; FillGrid reads the typed reference points
            // first, so they stay.
            IVideoPanel panel = PanelOf(nuVideo);
            if (panel != null)
                panel.ClearCalibImagePoints();
            FillGrid();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A user's close only hides the window, so panels keep their reference and the event
            // subscriptions stay valid; other close reasons, such as application exit, still close
            // it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        public static string CategoryName
        {
            get { return "ProjectorCalibForm"; }
        }

        /// <summary>
        /// Replaces the reference points with those read. Each RefPoint needs at least three
        /// numbers; an error stops the load quietly and keeps the points read so far.
        /// </summary>
        public static void LoadSettings(XmlReader reader)
        {
            try
            {
                string category = reader.Name;
                referencePoints.Clear();
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(category))
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("RefPoint"))
                    {
                        double[] point = XmlUtilities.ReadElementDoubleTab(reader);
                        referencePoints.Add(new PointD(point[0], point[1], point[2]));
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("ExpectedDistance"))
                        expectedDistance = reader.ReadElementContentAsDouble();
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
            XmlUtilities.WriteCategorySettingsHeader(writer, CategoryName);
            // RefPoint elements are written in list order, which is the row order LoadSettings
            // restores.
            foreach (PointD point in referencePoints)
                XmlUtilities.WriteElement(writer, "RefPoint", new double[] { point.X, point.Y, point.Z }, null);
            XmlUtilities.WriteElement(writer, "ExpectedDistance", expectedDistance);
            writer.WriteEndElement();
        }
    }
}
