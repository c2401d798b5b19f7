using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ralralin;
using Ralralin.Pref;

namespace CameraMix.Tests
{
    /// <summary>
    /// The main window as the program starts it, in a user folder of its own, with the stand-in cameras; the
    /// window's messages are pumped by Pump while a test waits.
    /// </summary>
    public sealed class FormFixture : IDisposable
    {
        public FormFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "cmx-" + Guid.NewGuid());
            Directory.CreateDirectory(Folder);
            Preferences.UserFolderPath = Folder;
            Utilities.SoundOn = false;
            Form = new CameraMixForm();
            Launcher.Bootstrap2.MainCameraMixForm = Form;
            Form.Show();
            Pump(200);
        }

        public string Folder { get; private set; }
        public CameraMixForm Form { get; private set; }

        /// <summary>
        /// Answers the window's messages for that many milliseconds.
        /// </summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            while (DateTime.Now < end);
        }

        /// <summary>
        /// Pumps until the condition holds, at most ten seconds.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
                Pump(20);
            return condition();
        }

        /// <summary>
        /// Records with the window's own record button and waits for the window to show the new test.
        /// </summary>
        public void Record()
        {
            Form.StartRecording(null);
            PumpUntil(() => Form.PlayingMode && Form.NbVideo > 0);
        }

        /// <summary>
        /// A private field of an object of the program.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs a private method of an object of the program.
        /// </summary>
        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        public void Dispose()
        {
            Form.CurrentDocument.SetChanged(false);
            Form.CurrentDocument.NewDocRecorded = false;
            Form.Close();
            Form.Dispose();
            Launcher.Bootstrap2.MainCameraMixForm = null;
            Pump(50);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
