/*
 * Covers the subject photo of a test as the main window handles it. SetPhoto and Photo set and
 * read it, while clear, drop and camera handlers are reached through FormFixture.Call. Undo and
 * redo are followed on the toolbar buttons read by reflection. With no photo, PhotoPresent is
 * false while Photo still gives a 160 x 120 image. A camera photo is saved as a .jpg beside the
 * .cmx and shown again when the test opens, with no change flag and nothing to undo.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Ralralin;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// The subject photo of the test: set, cleared, dropped, taken from a camera, undone and redone, saved and opened.
    /// </summary>
    public class PhotoTests
    {
        /// <summary>
        /// The form is passed as the sender of its own handler.
        /// </summary>
        private static void Handle(CameraMixForm form, string handler, EventArgs e)
        {
            FormFixture.Call(form, handler, form, e);
        }

        private static Bitmap Square(Color color)
        {
            Bitmap photo = new Bitmap(32, 24);
            using (Graphics g = Graphics.FromImage(photo))
                g.Clear(color);
            return photo;
        }

        /// <summary>
        /// A file dropped on the photo box, as the window's drag handlers receive it.
        /// </summary>
        private static void Drop(CameraMixForm form, string file)
        {
            // Copy is the allowed effect and None the starting one. The three handlers run in the
            // order Windows Forms raises them for a drop: enter, over, then drop.
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
            Handle(form, "HandleImageDragEnter", e);
            Handle(form, "HandleImageDragOver", e);
            Handle(form, "HandleImageDrop", e);
        }

        [Fact]
        public void PhotoIsUndoneAndRedoneWithTheTestsFlag()
        {
            using (FormFixture fixture = new FormFixture())
            {
                ToolStripButton undo = FormFixture.Field<ToolStripButton>(fixture.Form, "undoButton");
                ToolStripButton redo = FormFixture.Field<ToolStripButton>(fixture.Form, "redoButton");
                fixture.Form.SetPhoto(Square(Color.Red));
                Assert.Equal(new Size(32, 24), fixture.Form.Photo.Size);
                Assert.True(fixture.Form.CurrentDocument.PhotoPresent);
                Assert.True(undo.Enabled);
                // The button text names the step it undoes.
                Assert.Equal("Undo Photo", undo.Text);

                undo.PerformClick();
                Assert.False(fixture.Form.CurrentDocument.PhotoPresent);
                // Photo is not null after undo but a 160 x 120 image, while PhotoPresent reports
                // no photo.
                Assert.Equal(new Size(160, 120), fixture.Form.Photo.Size);
                // There was only one step, so undo is disabled and redo takes it.
                Assert.False(undo.Enabled);
                Assert.Equal("Redo Photo", redo.Text);

                redo.PerformClick();
                Assert.True(fixture.Form.CurrentDocument.PhotoPresent);
                Assert.Equal(Color.Red.ToArgb(), ((Bitmap)fixture.Form.GetPhoto()).GetPixel(5, 5).ToArgb());
            }
        }

        [Fact]
        public void ClearedPhotoLeavesTheTestWithoutPhotoUntilUndone()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Form.SetPhoto(Square(Color.Red));
                // Clearing counts as an undoable step: one undo brings the 32 x 24 photo back.
                Handle(fixture.Form, "OnClearPhotoClick", EventArgs.Empty);
                Assert.False(fixture.Form.CurrentDocument.PhotoPresent);
                Assert.Equal(new Size(160, 120), fixture.Form.Photo.Size);

                FormFixture.Field<ToolStripButton>(fixture.Form, "undoButton").PerformClick();
                Assert.True(fixture.Form.CurrentDocument.PhotoPresent);
                Assert.Equal(new Size(32, 24), fixture.Form.Photo.Size);
            }
        }

        [Fact]
        public void DroppedImageBecomesThePhotoAndAFileThatIsNoImageChangesNothing()
        {
            using (FormFixture fixture = new FormFixture())
            {
                string image = Path.Combine(fixture.Folder, "subject.png");
                Square(Color.Blue).Save(image, ImageFormat.Png);
                string text = Path.Combine(fixture.Folder, "notes.png");
                File.WriteAllText(text, "no image");

                Drop(fixture.Form, image);
                Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)fixture.Form.Photo).GetPixel(5, 5).ToArgb());
                FormFixture.Field<ToolStripButton>(fixture.Form, "undoButton").PerformClick();
                Assert.False(fixture.Form.CurrentDocument.PhotoPresent);

                // The text file ends in .png but is no image. Dropping it changes nothing and adds
                // no undo step.
                Drop(fixture.Form, text);
                Assert.False(fixture.Form.CurrentDocument.PhotoPresent);
                Assert.False(FormFixture.Field<ToolStripButton>(fixture.Form, "undoButton").Enabled);
            }
        }

        [Fact]
        public void CameraPhotoIsSavedWithTheTestAndShownWhenItOpens()
        {
            using (FormFixture fixture = new FormFixture())
            {
                // The second camera's picture is 640 x 480.
                Handle(fixture.Form, "OnFromCamera2Click", EventArgs.Empty);
                Assert.Equal(new Size(640, 480), fixture.Form.Photo.Size);
                fixture.Record();
                string fileName = Path.Combine(fixture.Folder, "subject.cmx");
                Assert.True(fixture.Form.DoSaveAs(fileName));
                // The photo is saved beside the test under the test's name, with a .jpg extension.
                Assert.True(File.Exists(Path.Combine(fixture.Folder, "subject.jpg")));

                // The photo is cleared first, so the one shown after opening must come from the
                // saved file.
                fixture.Form.SetPhoto(null);
                Assert.True(fixture.Form.DoOpenDocument(fileName, true));
                Assert.True(fixture.Form.CurrentDocument.PhotoPresent);
                Assert.False(fixture.Form.CurrentDocument.GetChanged());
                Assert.Equal(new Size(640, 480), fixture.Form.Photo.Size);
                Assert.False(FormFixture.Field<ToolStripButton>(fixture.Form, "undoButton").Enabled);
            }
        }
    }
}
