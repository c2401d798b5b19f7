/*
 * Hosts the application through the Visual Basic application framework as a single instance. A
 * later launch opens no new window but hands its command line to the running one, which opens the
 * named document. Startup shows a splash screen and stops below DirectX 9. When no document is
 * given and no video input device is found, it asks whether to continue. The main form is built
 * from the command-line words after the executable path and published in
 * Bootstrap2.MainCameraMixForm.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows.Forms;
using BioDSLib;
using Ralralin.Pref;
using Launcher;

namespace Ralralin
{
	public class SingleInstanceController : WindowsFormsApplicationBase
	{
public
		SingleInstanceController()
		{
			IsSingleInstance = true;
			EnableVisualStyles = true;

			this.StartupNextInstance += new StartupNextInstanceEventHandler(this.This_StartupNextInstance);
		}

protected
		override void OnCreateSplashScreen()
		{
			// The splash stays at least 3000 ms even if the main form is ready sooner.
			MinimumSplashScreenDisplayTime = 3000;
			SplashScreen = new Ralralin.Registering.SplashScreen(0, 1000);
		}

protected
		override bool OnInitialize(System.Collections.ObjectModel.ReadOnlyCollection<string> commandLineArgs)
		{
			return base.OnInitialize(commandLineArgs);
		}

protected
		override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
		{
			Control.CheckForIllegalCrossThreadCalls = false;
			int aMajAPI, aMinAPI;
			char aLetterAPI;
			if (DSGraph.IsDirectXVersion9orMore(out aMajAPI, out aMinAPI, out aLetterAPI))
			{
				// A count of one means only the executable path, so the device check and the
				// question apply only when no document was named.
				if ((eventArgs.CommandLine.Count == 1) &&
					(VideoInputDevices.GetVideoDevices(true, Preferences.Capture.OnlyDV).Count == 0) &&
					Utilities.ShowMessage(SplashScreen,
					Utilities.GetString("PoursuitDemarrageApplicationSansDisposSaisieVideo"),
					Utilities.GetString("Demarrage_application"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
				{
					((Ralralin.Registering.SplashScreen)SplashScreen).CloseSplash();
					eventArgs.Cancel = true;
					return false;
				}
			}
			else
			{
				((Ralralin.Registering.SplashScreen)SplashScreen).CloseSplash();
				Utilities.ShowMessage(Utilities.GetString("version_DirectX_obsolete"),
					Utilities.GetString("Demarrage_application"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				eventArgs.Cancel = true;
				return false;
			}
			return base.OnStartup(eventArgs);
		}

protected
		override void OnCreateMainForm()
		{
			string[] anArgs = System.Environment.GetCommandLineArgs();
			string aFileName = "";
			// Words from index 1 are joined with single spaces, which rebuilds a path split at its
			// spaces: [app, My, Film.avi] gives "My Film.avi".
			for (int i = 1; i < anArgs.Length; i++)
			{
				aFileName += anArgs[i];
				if ((i + 1) < anArgs.Length)
					aFileName += " ";
			}

			// A name of three characters or fewer, including the empty one, opens an empty form.
			if (aFileName.Length > 3)
				MainForm = new CameraMixForm(aFileName);
			else
				MainForm = new CameraMixForm();

			Launcher.Bootstrap2.MainCameraMixForm = (ICameraMixForm)MainForm;
		}

		// invoked when the user tries to run a second instance
		private void This_StartupNextInstance(object sender, StartupNextInstanceEventArgs e)
		{
			if (e.CommandLine.Count == 1)
				Utilities.PlaySound(kSound.Infobulle);

			CameraMixForm anApp = MainForm as CameraMixForm;
			string aFileName = "";
			for (int i = 1; i < e.CommandLine.Count; i++)
			{
				aFileName += e.CommandLine[i];
				if ((i + 1) < e.CommandLine.Count)
					aFileName += " ";
			}
			// Runs even when no file was given, passing an empty name.
			anApp.DoOpenDocument(aFileName, false);
		}
	}
}
