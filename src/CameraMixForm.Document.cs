using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Ralralin.Pref;
using Ralralin.Utility_classes;

namespace Ralralin
{
    /// <summary>
    /// The test files: open, save, the header fields, the photo file and the folders of the tests.
    /// </summary>
    public partial class CameraMixForm
    {
        private void OnOpenClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = Utilities.GetString("TestFiles") + "|*" + CDocument.FileExtension;
                dialog.InitialDirectory = DefaultFolderPath;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    DoOpenDocument(dialog.FileName, false);
            }
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            Save(false);
        }

        private void OnSaveAsClick(object sender, EventArgs e)
        {
            string fileName = AskTestFileName();
            if (fileName != null)
                DoSaveAs(fileName);
        }

        private string AskTestFileName()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = Utilities.GetString("TestFiles") + "|*" + CDocument.FileExtension;
                dialog.InitialDirectory = DefaultFolderPath;
                return (dialog.ShowDialog(this) == DialogResult.OK) ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Opens a test and shows it in play mode. Without alerts an unsaved change is given up and a failure is not
        /// told; an empty name only brings the window to the front.
        /// </summary>
        public bool DoOpenDocument(string testFileName, bool skipAlerts)
        {
            Activate();
            if (string.IsNullOrEmpty(testFileName) || RecordingInProgress || (!skipAlerts && !ConfirmSaveChanges()))
                return false;
            CDocument doc;
            try
            {
                doc = CDocument.Load(testFileName);
            }
            catch (Exception e)
            {
                if (!skipAlerts)
                    Utilities.ShowMessage(this, e.Message, Utilities.GetString("OpenTestFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            ClosePlayers();
            mCurMixingMode = MixingModes.None;
            undoManager.ClearUndoRedo();
            document = doc;
            RequestCursorReset();
            ignoreValueChanged = true;
            RefreshDocumentView();
            // Showing the test's photo marks it as changed: the test just opened is not.
            document.SetChanged(false);
            ignoreValueChanged = false;
            EnableControls(true);
            return true;
        }

        /// <summary>
        /// Saves the test in its file; a test without file, or a new recording, asks one, or without alerts takes
        /// the next name of the capture options.
        /// </summary>
        public bool Save(bool skipAlerts)
        {
            string fileName = (document.NewDocRecorded ? null : document.FileName) ?? (skipAlerts ? CaptOptionsForm.NextCmxFileName : AskTestFileName());
            return fileName != null && DoSaveAs(fileName);
        }

        /// <summary>
        /// Writes the test under that name, its videos moved beside it and its photo kept beside it as name.jpg.
        /// </summary>
        public bool DoSaveAs(string fileName)
        {
            try
            {
                UpdateDocumentFromFields();
                bool playersOpen = videoPlayers.Count > 0;
                document.BroadcastDocChanged(kDocChgReasons.VideoFilesTempWillMove, this);
                ClosePlayers();
                document.MoveVideosBeside(fileName);
                if (document.PhotoPresent)
                {
                    string photoFile = Path.ChangeExtension(Path.GetFullPath(fileName), ".jpg");
                    using (Bitmap photo = new Bitmap(photoBox.Image))
                        photo.Save(photoFile, ImageFormat.Jpeg);
                    document.PhotoFile = photoFile;
                }
                document.Save(fileName);
                document.BroadcastDocChanged(kDocChgReasons.VideoFilesSaved, this);
                if (playersOpen)
                    ReInitMovies();
                ShowDocumentFields();
                EnableSaveButton(document.VideoFilesPresent);
                return true;
            }
            catch (Exception e)
            {
                Utilities.ShowMessage(this, e.Message, Utilities.GetString("SaveTestFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// A header field changed: the test changes unless the window fills the fields itself.
        /// </summary>
        private void OnFieldChanged(object sender, EventArgs e)
        {
            if (ignoreValueChanged)
                return;
            UpdateDocumentFromFields();
            SetChanged(true);
            EnableSaveButton(document.VideoFilesPresent);
        }

        /// <summary>
        /// Shows a photo file, or the default photo for none or a missing file.
        /// </summary>
        private void ShowPhotoFile(string photoFileName)
        {
            Image previous = photoBox.Image;
            Image photo = (photoFileName != null && File.Exists(photoFileName)) ? GifWriter.ImageFromFile(photoFileName) : null;
            photoBox.Image = photo ?? Preferences.Generalities.GetDefaultPhoto();
            if (previous != null)
                previous.Dispose();
        }

        /// <summary>
        /// The folder of the tests, shown on the folder drop target.
        /// </summary>
        public string DefaultFolderPath
        {
            get { return defaultFolderPath; }
            set
            {
                defaultFolderPath = value;
                folderDropTarget.Text = value;
            }
        }

        /// <summary>
        /// A folder dropped on the drop target becomes the folder of the tests.
        /// </summary>
        private void UseDroppedFolder(string folder)
        {
            DefaultFolderPath = folder;
        }

        public string[] GetAllTestPaths()
        {
            return GetTestPaths(DefaultFolderPath);
        }

        /// <summary>
        /// The tests of a folder and of all its subfolders.
        /// </summary>
        public string[] GetTestPaths(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*" + CDocument.FileExtension, SearchOption.AllDirectories) : new string[0];
        }

        public string[] GetRootFoldersPaths()
        {
            return GetFoldersPathsIn(DefaultFolderPath);
        }

        public string[] GetFoldersPathsIn(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0];
        }

        public string[] GetTestsPathsIn(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*" + CDocument.FileExtension) : new string[0];
        }
    }
}
