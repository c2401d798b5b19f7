/*
 * Holds four capture settings in static fields, so every instance of the window and every static
 * reader sees the same values for the life of the process. The constructor builds the controls
 * from the current values, and each control's change handler writes straight back to its field, so
 * edits take effect at once with no OK step. LoadSettings and SaveSettings move the same four
 * values to and from the settings XML under one category element. NextCmxFileName builds a free
 * file name from the auto-save name, and OnFormClosed clears the main window's reference to this
 * window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Ralralin
{
    /// <summary>
    /// The capture options: a delay before the recording starts, and the automatic save of each recording as a new
    /// test of the default folder. The values are settings; the window edits them.
    /// </summary>
    public class CaptOptionsForm : Form
    {
        /// <summary>
        /// Static, so the values outlive any one window and are the ones LoadSettings fills before
        /// a window is built.
        /// </summary>
        private static bool delayCapture;
        /// <summary>
        /// Seconds; the up-down below keeps it between 0 and 600 in steps of a tenth.
        /// </summary>
        private static double captureDelay = 3;
        private static bool autoSave;
        private static string autoSaveName = "Test";

        private CameraMixForm appForm;

        public CaptOptionsForm()
        {
            Text = Utilities.GetString("CaptOptionsForm_Title");
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(300, 110);
            CheckBox delayCheckBox = new CheckBox();
            delayCheckBox.Text = Utilities.GetString("CaptOptions_Delay");
            delayCheckBox.SetBounds(10, 10, 180, 24);
            delayCheckBox.Checked = delayCapture;
            // Each handler copies the control's value into the shared field, so closing the window
            // keeps whatever was last typed or ticked.
            delayCheckBox.CheckedChanged += delegate { delayCapture = delayCheckBox.Checked; };
            NumericUpDown delayUpDown = new NumericUpDown();
            delayUpDown.SetBounds(200, 10, 90, 24);
            delayUpDown.DecimalPlaces = 1;
            delayUpDown.Maximum = 600;
            // The field is a double but the control works in decimal, hence the casts in both
            // directions.
            delayUpDown.Value = (decimal)captureDelay;
            delayUpDown.ValueChanged += delegate { captureDelay = (double)delayUpDown.Value; };
            CheckBox autoSaveCheckBox = new CheckBox();
            autoSaveCheckBox.Text = Utilities.GetString("CaptOptions_AutoSave");
            autoSaveCheckBox.SetBounds(10, 44, 180, 24);
            autoSaveCheckBox.Checked = autoSave;
            autoSaveCheckBox.CheckedChanged += delegate { autoSave = autoSaveCheckBox.Checked; };
            TextBox nameTextBox = new TextBox();
            nameTextBox.SetBounds(200, 44, 90, 24);
            nameTextBox.Text = autoSaveName;
            nameTextBox.TextChanged += delegate { autoSaveName = nameTextBox.Text; };
            Controls.AddRange(new Control[] { delayCheckBox, delayUpDown, autoSaveCheckBox, nameTextBox });
        }

        public static bool DelayCapture
        {
            get { return delayCapture; }
        }

        /// <summary>
        /// The delay before a recording starts, in seconds.
        /// </summary>
        public static double CaptureDelay
        {
            get { return captureDelay; }
        }

        public static bool AutoSave
        {
            get { return autoSave; }
        }

        /// <summary>
        /// The first free name of the default folder of the tests: Test1.cmx, Test2.cmx...
        /// </summary>
        public static string NextCmxFileName
        {
            get
            {
                // The folder is created first, so the File.Exists probe always runs against a
                // folder that exists.
                string folder = Launcher.Bootstrap2.MainCameraMixForm.DefaultFolderPath;
                Directory.CreateDirectory(folder);
                string fileName;
                // Counts up from 1 and returns the first name with no file on disk: with Test1 and
                // Test2 present it returns Test3, and with only Test2 present it returns Test1.
                // Nothing is reserved, so two reads with no save between them give the same name.
                int number = 1;
                while (File.Exists(fileName = Path.Combine(folder, autoSaveName + number + CDocument.FileExtension)))
                    number++;
                return fileName;
            }
        }

        public void RegisterAppForm(CameraMixForm form)
        {
            // Kept only so that OnFormClosed can tell the main window to drop its reference to
            // this window.
            appForm = form;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (appForm != null)
                appForm.SetCaptOptionsForm(null);
            base.OnFormClosed(e);
        }

        public static string XmlSettingsCategoryName
        {
            get { return "CaptOptionsForm"; }
        }

        /// <summary>
        /// The reader must be on the category's start element; the loop reads until the matching
        /// end element. The ReadElementContentAs calls move past their element themselves, so only
        /// other node kinds need an explicit Read. Unknown elements are skipped, and any exception
        /// is swallowed, which keeps the values read so far.
        /// </summary>
        public static void LoadSettings(XmlReader reader)
        {
            try
            {
                string category = reader.Name;
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement || !reader.Name.Equals(category))
                {
                    if (reader.NodeType != XmlNodeType.Element)
                        reader.Read();
                    else if (reader.Name.Equals("DelayCapture"))
                        delayCapture = reader.ReadElementContentAsBoolean();
                    else if (reader.Name.Equals("CaptureDelay"))
                        captureDelay = reader.ReadElementContentAsDouble();
                    else if (reader.Name.Equals("AutoSave"))
                        autoSave = reader.ReadElementContentAsBoolean();
                    else if (reader.Name.Equals("AutoSaveName"))
                        autoSaveName = reader.ReadElementContentAsString();
                    else
                        XmlUtilities.SkipElement(reader);
                }
            }
            catch
            {
            }
        }

        public static void SaveSettings(XmlWriter writer)
        {
            // The header opens the category element that WriteEndElement closes; the element names
            // must match those LoadSettings looks for.
            XmlUtilities.WriteCategorySettingsHeader(writer, XmlSettingsCategoryName);
            XmlUtilities.WriteElement(writer, "DelayCapture", delayCapture);
            XmlUtilities.WriteElement(writer, "CaptureDelay", captureDelay);
            XmlUtilities.WriteElement(writer, "AutoSave", autoSave);
            XmlUtilities.WriteElement(writer, "AutoSaveName", autoSaveName);
            writer.WriteEndElement();
        }
    }
}
