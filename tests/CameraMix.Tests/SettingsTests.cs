/*
 * Checks that the program's settings round-trip through the launcher's non-public SaveSettings and
 * LoadSettings, which are reached by reflection. Each test gets a fresh temporary folder set as
 * Preferences.UserFolderPath, so the settings files it writes, or lacks, are its own. The settings
 * live in statics shared by every test in the process, so the constructor records the static
 * fields listed in owned and Dispose puts them back. Values are set before a load and compared
 * after it, and each preset differs from what the load should bring.
 */
using System;
using System.IO;
using System.Reflection;
using Ralralin;
using Ralralin.Pref;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// The program's settings: ComDocPref.xml written by Bootstrap2.SaveSettings comes back through LoadSettings, and
    /// the old binary file is read when the XML has no Settings root.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private static readonly Type bootstrap = typeof(CameraMixForm).Assembly.GetType("Launcher.Bootstrap2");
        /// <summary>
        /// Each pair is a type name under the Ralralin namespace and one of that type's non-public
        /// static fields that the tests overwrite.
        /// </summary>
        private static readonly string[][] owned = {
            new[] { "CaptOptionsForm", "autoSave" }, new[] { "CaptOptionsForm", "captureDelay" }, new[] { "CameraMixForm", "defaultFolderPath" },
            new[] { "Services.ServerForm", "UdpProtocol" }, new[] { "Services.ServerForm", "ServerIp" } };
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        private string folder = Path.Combine(Path.GetTempPath(), "cmx-settings-" + Guid.NewGuid());
        private object[] saved = new object[owned.Length];

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
            Preferences.UserFolderPath = folder;
            for (int i = 0; i < owned.Length; i++)
                saved[i] = GetStatic(Owner(i), owned[i][1]);
        }

        /// <summary>
        /// The settings are the program's statics: the other tests get them back as they were.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < owned.Length; i++)
                SetStatic(Owner(i), owned[i][1], saved[i]);
            // SoundOn is not in owned, so it is reset to false rather than restored.
            Utilities.SoundOn = false;
            Directory.Delete(folder, true);
        }

        private static Type Owner(int i)
        {
            // For example, "Services.ServerForm" resolves to Ralralin.Services.ServerForm.
            return typeof(CameraMixForm).Assembly.GetType("Ralralin." + owned[i][0]);
        }

        private static void Run(string method)
        {
            // Exceptions thrown by the invoked method arrive wrapped in a
            // TargetInvocationException.
            bootstrap.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        private static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private static object GetStatic(Type type, string field)
        {
            return type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void SavedSettingsComeBackIntoTheirOwners()
        {
            Utilities.SoundOn = false;
            SetStatic(typeof(CaptOptionsForm), "autoSave", true);
            SetStatic(typeof(CaptOptionsForm), "captureDelay", 2.5);
            SetStatic(typeof(CameraMixForm), "defaultFolderPath", "/data/tests");
            SetStatic(typeof(Ralralin.Services.ServerForm), "UdpProtocol", true);
            SetStatic(typeof(Ralralin.Services.ServerForm), "ServerIp", "localhost");
            Run("SaveSettings");

            // Every value is changed after saving, so any setting that LoadSettings failed to read
            // would fail its assert.
            Utilities.SoundOn = true;
            SetStatic(typeof(CaptOptionsForm), "autoSave", false);
            SetStatic(typeof(CaptOptionsForm), "captureDelay", 3.0);
            SetStatic(typeof(CameraMixForm), "defaultFolderPath", "");
            SetStatic(typeof(Ralralin.Services.ServerForm), "UdpProtocol", false);
            SetStatic(typeof(Ralralin.Services.ServerForm), "ServerIp", null);
            Run("LoadSettings");

            Assert.False(Utilities.SoundOn);
            Assert.True(CaptOptionsForm.AutoSave);
            Assert.Equal(2.5, CaptOptionsForm.CaptureDelay);
            Assert.Equal("/data/tests", GetStatic(typeof(CameraMixForm), "defaultFolderPath"));
            Assert.Equal(true, GetStatic(typeof(Ralralin.Services.ServerForm), "UdpProtocol"));
            Assert.Equal("localhost", GetStatic(typeof(Ralralin.Services.ServerForm), "ServerIp"));
        }

        [Fact]
        public void UnknownCategoryIsSkippedAndTheNextOneRead()
        {
            // The unknown category holds nested elements that must be passed over before
            // ComDoc_Generalities is reached.
            File.WriteAllText(Path.Combine(folder, "ComDocPref.xml"),
                "<Settings><Category Category=\"Other\"><A><B>1</B></A></Category>" +
                "<Category Category=\"ComDoc_Generalities\"><SoundOn>false</SoundOn></Category></Settings>");
            Utilities.SoundOn = true;
            Run("LoadSettings");
            Assert.False(Utilities.SoundOn);
        }

        [Fact]
        public void OldBinaryFileIsReadWhenTheXmlHasNoSettingsRoot()
        {
            File.WriteAllText(Path.Combine(folder, "ComDocPref.xml"), "<Other />");
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, "Generalities_1.bio"))))
            {
                writer.Write("Generalities");
                MemoryStream block = new MemoryStream();
                // BinaryWriter prefixes a string with its length, so this block is 11 bytes: one
                // length byte and 10 characters. The int written before the block gives that
                // length.
                new BinaryWriter(block).Write("/old/tests");
                writer.Write((int)block.Length);
                writer.Write(block.ToArray());
                writer.Write(false);
            }
            // SoundOn starts as true, so the assert shows that the load changed it.
            Utilities.SoundOn = true;
            Run("LoadSettings");
            Assert.Equal("/old/tests", GetStatic(typeof(CameraMixForm), "defaultFolderPath"));
            Assert.False(Utilities.SoundOn);
        }

        [Fact]
        public void MissingFilesLeaveTheDefaults()
        {
            SetStatic(typeof(CameraMixForm), "defaultFolderPath", "/default");
            Utilities.SoundOn = true;
            // The folder holds neither ComDocPref.xml nor the binary file, so nothing should
            // change.
            Run("LoadSettings");
            Assert.Equal("/default", GetStatic(typeof(CameraMixForm), "defaultFolderPath"));
            Assert.True(Utilities.SoundOn);
        }
    }
}
