/*
 * Drives test documents through CameraMixForm. A recorded test with a comment, two time events and
 * an angle measure is saved as a .cmx with its videos copied beside it, then reopened with the
 * same content; a second save-as copies the videos again. Folder queries are checked after a
 * folder drop sets the default folder. Opening a missing, non-XML or wrongly rooted file is
 * refused and leaves the open test intact. The change flag is followed through edits, save-as,
 * save and open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ralralin;
using Ralralin.Measure;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// Test documents: save and open through the window, the test folders, refused files, the change flag.
    /// </summary>
    public class DocumentTests
    {
        [Fact]
        public void RecordedTestSavedThenOpenedComesBackEqual()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                Assert.Equal(2, fixture.Form.NbVideo);
                fixture.Form.Comment = "knee";
                fixture.Form.SetCurrentTime(320);
                // The event added at 320 is renamed "heel". The one added afterwards at 80 keeps
                // its default name, which comes back as "TE2".
                fixture.Form.AddTimeEvent().Name = "heel";
                fixture.Form.SetCurrentTime(80);
                fixture.Form.AddTimeEvent();
                // A drag from (0,0) to (30,40) rises 40 over 30, and atan(40/30) is 53.13 degrees,
                // the value expected after reopening.
                StaticMeasure angle = new StaticMeasureAngleH(null, Size.Empty, Point.Empty) { Name = "hip", Time = 80, NuVideo = 1 };
                angle.OnMouseDown(new Point(0, 0));
                angle.OnMouseMove(new Point(30, 40));
                angle.OnMouseUp(new Point(30, 40));
                fixture.Form.Measures.Add(angle);
                // The test is saved in a subfolder, and its videos are written beside it as
                // walk_1.avi and walk_2.avi.
                string fileName = Path.Combine(fixture.Folder, "tests", "walk.cmx");
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                Assert.True(fixture.Form.DoSaveAs(fileName));
                Assert.True(File.Exists(Path.Combine(fixture.Folder, "tests", "walk_1.avi")));
                Assert.True(fixture.Form.DoOpenDocument(fileName, true));
                Assert.Equal("knee", fixture.Form.Comment);
                Assert.Equal(2, fixture.Form.NbVideo);
                Assert.True(fixture.Form.CurrentDocument.Duration > 0);
                // The events come back ordered by time: "TE2 80" before "heel 320".
                Assert.Equal(new[] { "TE2 80", "heel 320" }, fixture.Form.CurrentDocument.itsTimeEventArray.Select(te => te.Name + " " + te.Time));
                StaticMeasure measure = fixture.Form.Measures.Single();
                // The values are compared as boxed objects, so the expected time must be the float
                // 80f and the video index the int 1. A double 80 would not equal a float Time.
                Assert.Equal(new object[] { "hip", 80f, 1, 53.13 }, new object[] { measure.Name, measure.Time, measure.NuVideo, Math.Round(measure.Value, 2) });

                // Save as of a saved test copies the videos: the first test keeps its own.
                Assert.True(fixture.Form.DoSaveAs(Path.Combine(fixture.Folder, "tests", "copy.cmx")));
                Assert.True(File.Exists(Path.Combine(fixture.Folder, "tests", "walk_2.avi")));
                Assert.True(File.Exists(Path.Combine(fixture.Folder, "tests", "copy_2.avi")));
            }
        }

        [Fact]
        public void FolderQueriesListTheTestsUnderTheDroppedFolder()
        {
            // The drop changes DefaultFolderPath, so its earlier value is kept here and put back
            // in finally, whether the asserts pass or not.
            string previousFolder = null;
            using (FormFixture fixture = new FormFixture())
            {
                try
                {
                    previousFolder = fixture.Form.DefaultFolderPath;
                    string root = Path.Combine(fixture.Folder, "root");
                    string x = Path.Combine(root, "x");
                    string y = Path.Combine(x, "y");
                    Directory.CreateDirectory(y);
                    Directory.CreateDirectory(Path.Combine(root, "z"));
                    // There is one test at each level plus a .txt file that every query must leave
                    // out. The folder z stays empty.
                    foreach (string file in new[] { Path.Combine(root, "a.cmx"), Path.Combine(x, "b.cmx"), Path.Combine(y, "c.cmx"), Path.Combine(x, "note.txt") })
                        File.WriteAllText(file, "");

                    DataObject data = new DataObject(DataFormats.FileDrop, new[] { root });
                    // The drop handler receives a FileDrop holding the root folder and takes that
                    // folder as the default.
                    FormFixture.Call(fixture.Form, "HandleFolderDrop", null, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
                    Assert.Equal(root, fixture.Form.DefaultFolderPath);

                    // Strips the root and its separator and sorts, so the form's order does not
                    // matter. For example, root/x/b.cmx becomes x/b.cmx.
                    Func<string[], string[]> names = paths => paths.Select(p => p.Substring(root.Length + 1)).OrderBy(p => p).ToArray();
                    // GetAllTestPaths goes down every level of the default folder, and
                    // GetTestPaths does the same under x.
                    Assert.Equal(new[] { "a.cmx", Path.Combine("x", "b.cmx"), Path.Combine("x", "y", "c.cmx") }, names(fixture.Form.GetAllTestPaths()));
                    Assert.Equal(new[] { Path.Combine("x", "b.cmx"), Path.Combine("x", "y", "c.cmx") }, names(fixture.Form.GetTestPaths(x)));
                    // The folder queries list only direct subfolders, the empty z included.
                    // GetTestsPathsIn lists only the tests directly in its folder.
                    Assert.Equal(new[] { "x", "z" }, names(fixture.Form.GetRootFoldersPaths()));
                    Assert.Equal(new[] { Path.Combine("x", "y") }, names(fixture.Form.GetFoldersPathsIn(x)));
                    Assert.Equal(new[] { "a.cmx" }, names(fixture.Form.GetTestsPathsIn(root)));
                }
                finally
                {
                    fixture.Form.DefaultFolderPath = previousFolder;
                }
            }
        }

        [Fact]
        public void MissingOrUnreadableFileIsRefusedAndTheTestKept()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                fixture.Form.Comment = "kept";
                string notXml = Path.Combine(fixture.Folder, "broken.cmx");
                // The three files cover a missing path, a file that is no XML, and XML with
                // another root element.
                File.WriteAllText(notXml, "not a test");
                string otherXml = Path.Combine(fixture.Folder, "other.cmx");
                File.WriteAllText(otherXml, "<Settings />");

                Assert.False(fixture.Form.DoOpenDocument(Path.Combine(fixture.Folder, "missing.cmx"), true));
                Assert.False(fixture.Form.DoOpenDocument(notXml, true));
                Assert.False(fixture.Form.DoOpenDocument(otherXml, true));
                // None of the refused opens replaced the comment, the videos or the playing mode
                // of the recorded test.
                Assert.Equal("kept", fixture.Form.Comment);
                Assert.Equal(2, fixture.Form.NbVideo);
                Assert.True(fixture.Form.PlayingMode);
            }
        }

        [Fact]
        public void ChangeFlagIsSetByTheFieldsAndClearedBySaveAndOpen()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                CDocument document = fixture.Form.CurrentDocument;
                using (Bitmap photo = new Bitmap(16, 12))
                    fixture.Form.Photo = photo;
                // Setting a photo marks the document changed, and save-as clears the flag.
                Assert.True(document.GetChanged());
                string fileName = Path.Combine(fixture.Folder, "walk.cmx");
                Assert.True(fixture.Form.DoSaveAs(fileName));
                Assert.False(document.GetChanged());

                fixture.Form.Comment = "changed";
                Assert.True(document.GetChanged());
                // Save(true) writes to the file name the save-as set, which FileName still holds
                // afterwards.
                Assert.True(fixture.Form.Save(true));
                Assert.False(document.GetChanged());
                Assert.Equal(fileName, document.FileName);

                Assert.True(fixture.Form.DoOpenDocument(fileName, true));
                // A freshly opened document starts unchanged.
                Assert.False(fixture.Form.CurrentDocument.GetChanged());
            }
        }
    }
}
