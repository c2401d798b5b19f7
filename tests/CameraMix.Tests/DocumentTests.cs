using System.IO;
using Xunit;

namespace CameraMix.Tests
{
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
                string fileName = Path.Combine(fixture.Folder, "tests", "walk.cmx");
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                Assert.True(fixture.Form.DoSaveAs(fileName));
                Assert.True(File.Exists(Path.Combine(fixture.Folder, "tests", "walk_1.avi")));
                Assert.True(fixture.Form.DoOpenDocument(fileName, true));
                Assert.Equal("knee", fixture.Form.Comment);
                Assert.Equal(2, fixture.Form.NbVideo);
                Assert.True(fixture.Form.CurrentDocument.Duration > 0);
            }
        }
    }
}
