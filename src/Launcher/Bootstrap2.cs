/*
 * Starts the application: it creates the per-user and shared data folders, loads saved settings,
 * runs the single-instance controller until the application exits, and then writes the settings
 * back. Settings live in one XML file in the user folder. Its root element holds one element per
 * category, each tagged with a Category attribute and handed to the loader of the class that owns
 * it. When that XML root cannot be found, an older binary file in the same folder is read instead.
 * Saving rewrites every category and keeps the previous file aside until the write completes.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using Ralralin;
using BioDSLib;
using Ralralin.Document_Forms;
using Ralralin.Pref;
using Ralralin.Document_Forms.ViewForms;
using Microsoft.VisualBasic;

namespace Launcher
{
	static class Bootstrap2
	{
		/// <summary>
		/// Point d'entrée principal de l'application.
		/// </summary>
[STAThread]
		static void Main(string[] args)
		{
			Application.SetCompatibleTextRenderingDefault(false);

			// Must run first: it sets Preferences.UserFolderPath, from which GetSettingsFilePath
			// and the binary fallback build their paths.
			CreateUserFolders();
			PreferencesForm.FixMachineCulture();
			// Saved category settings are read before the controller creates any form.
			LoadSettings();
			Preferences.GetPreferences();
			PreferencesForm.ApplyPreferences(true);

			SingleInstanceController controller = new SingleInstanceController();
			// Run blocks until the application exits, so SaveSettings records the state left at
			// the end of the session.
			controller.Run(Environment.GetCommandLineArgs());
			SaveSettings();
		}

		// L'utilisateur système du logiciel et doc
static void CreateUserFolders()
		{
			string aUserFolderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
				System.IO.Path.DirectorySeparatorChar + Utilities.GetCompanyName() +
				System.IO.Path.DirectorySeparatorChar + Utilities.GetProductName();

			Preferences.UserFolderPath = aUserFolderPath;

			if (!Directory.Exists(aUserFolderPath))
				Directory.CreateDirectory(aUserFolderPath);

			// _AllUsersData: Données communes pour tous les utilisateurs
			aUserFolderPath = GetCommonDataFolder();
			if (!Directory.Exists(aUserFolderPath))
				Directory.CreateDirectory(aUserFolderPath);
		}

		// Retourne le dossier des données communes pour tous les Utilisateurs
public static string GetCommonDataFolder()
		{
			return System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
				System.IO.Path.DirectorySeparatorChar + Utilities.GetCompanyName() +
				System.IO.Path.DirectorySeparatorChar + Utilities.GetProductName();
		}

		/// <summary>
		/// Set by SingleInstanceController.OnCreateMainForm, and null until the main form exists.
		/// </summary>
		public static ICameraMixForm MainCameraMixForm = null;

		private static string SettingsFileName = "ComDocPref.xml";

		private static string SettingsRootNodeName = "Settings";

public static string GetSettingsFilePath()
		{
			return Preferences.UserFolderPath + System.IO.Path.DirectorySeparatorChar + SettingsFileName;
		}

static void LoadSettings()
		{
			string aFileName = GetSettingsFilePath();
			XmlReader aReader = null;
			bool aRootNodeFound = false;
			try
			{
				XmlReaderSettings aSettings = new XmlReaderSettings();
				aSettings.IgnoreComments = true;
				aSettings.IgnoreWhitespace = true;
				aReader = XmlReader.Create(aFileName, aSettings);
				// Steps over the XML declaration and anything else ahead of the first element,
				// which is then checked as the root.
				do {aReader.Read();} while (aReader.NodeType != XmlNodeType.Element);
				aRootNodeFound = aReader.Name.Equals(SettingsRootNodeName);
				// A wrong root name skips this loop and leads to the binary fallback below. Each
				// category element found is passed, positioned on its start tag, to its owner's
				// loader.
				while (aRootNodeFound && aReader.Read())
				{
					if (aReader.HasAttributes)
					{
						string aCat = aReader.GetAttribute("Category");
						if (aCat != null)
						{
							// Dispatch depends only on the Category value, so element order in the
							// file is free, and categories no loader claims are stepped over by
							// XmlUtilities.
							if (aCat.Equals(XmlSettingsCategoryName))
								LoadGeneralitiesSettings(aReader);
							else if (aCat.Equals(CameraMixForm.XmlSettingsCategoryName))
								CameraMixForm.LoadSettings(aReader);
							else if (aCat.Equals(CaptOptionsForm.XmlSettingsCategoryName))
								CaptOptionsForm.LoadSettings(aReader);
							else if (aCat.Equals(Ralralin.InOut.ImportMoviesForm.XmlSettingsCategoryName))
								Ralralin.InOut.ImportMoviesForm.LoadSettings(aReader);
							else if (aCat.Equals(Ralralin.Services.ServerForm.XmlSettingsCategoryName))
								Ralralin.Services.ServerForm.LoadSettings(aReader);
							else if (aCat.Equals(Ralralin.Time_Events.TimeEventsWindow.XmlSettingsCategoryName))
								Ralralin.Time_Events.TimeEventsWindow.LoadSettings(aReader);
							else if (aCat.Equals(ProjectorCalibForm.CategoryName))
								ProjectorCalibForm.LoadSettings(aReader);
							else if (aCat.Equals(Ralralin.Application_Forms.SupportForm.XmlSettingsCategoryName))
								Ralralin.Application_Forms.SupportForm.LoadSettings(aReader);
							else
								XmlUtilities.ReadUnknownElementCategory(aReader);
						}
					}
				}
			}
			catch
			{
			}
			finally {if(aReader != null) aReader.Close();}
			// Only a missing or unreadable file, or a different root element, leads here. An error
			// after the root was found keeps the categories already loaded and does not fall back.
			if (!aRootNodeFound)
				ReadBinarySettings();
		}


static void SaveSettings()
		{
			string aFileName = GetSettingsFilePath();
			string aTmpFileName = null;
			System.Xml.XmlWriter aWriter = null;
			try
			{
				if (System.IO.File.Exists(aFileName))
				{
					// The existing file is kept aside as .tmp so a failed write can be rolled back
					// in the finally block, which rolls back only once it is there; a .tmp left by
					// an interrupted save gives way to it.
					System.IO.File.Delete(aFileName + ".tmp");
					System.IO.File.Move(aFileName, aFileName + ".tmp");
					aTmpFileName = aFileName + ".tmp";
				}
				System.Xml.XmlWriterSettings aSettings = new System.Xml.XmlWriterSettings();
				aSettings.Indent = true;
				aWriter = System.Xml.XmlWriter.Create(aFileName, aSettings);
				aWriter.WriteComment("Réglages des applications " + Application.CompanyName + " - " + Application.ProductName);
				// Each category writer below adds its own Category-tagged element inside this
				// root.
				aWriter.WriteStartElement(SettingsRootNodeName);
				SaveGeneralitiesSettings(aWriter);
				CameraMixForm.SaveSettings(aWriter);
				CaptOptionsForm.SaveSettings(aWriter);
				Ralralin.InOut.ImportMoviesForm.SaveSettings(aWriter);
				Ralralin.Services.ServerForm.SaveSettings(aWriter);
				Ralralin.Time_Events.TimeEventsWindow.SaveSettings(aWriter);
				ProjectorCalibForm.SaveSettings(aWriter);
				Ralralin.Application_Forms.SupportForm.SaveSettings(aWriter);
				aWriter.WriteEndElement();
				aWriter.Flush();
				aWriter.Close(); aWriter = null;
				// On success the backup is no longer needed, and clearing aTmpFileName tells the
				// finally block not to roll back.
				if (aTmpFileName != null)
				{
					System.IO.File.Delete(aTmpFileName);
					aTmpFileName = null;
				}
			}
			finally
			{
				if (aWriter != null) aWriter.Close();
				// Still set only when something threw after the backup was made. The partial new
				// file is removed and the backup restored, and since there is no catch the
				// exception then propagates.
				if (aTmpFileName != null)
				{
					if (System.IO.File.Exists(aFileName))
						System.IO.File.Delete(aFileName);

					System.IO.File.Move(aTmpFileName, aFileName);
				}
			}
		}

		/// <summary>
		/// Category attribute value that ties the element written by SaveGeneralitiesSettings to
		/// LoadGeneralitiesSettings.
		/// </summary>
		static string XmlSettingsCategoryName
		{
			get{return "ComDoc_Generalities";}
		}

static void LoadGeneralitiesSettings(System.Xml.XmlReader reader)
		{
			// A malformed value ends this category quietly, and values already read stay applied.
			try
			{
				// The category element's name marks where to stop: the loop ends at its matching
				// end tag.
				string aName = reader.Name;
				reader.Read();
				while ((reader.NodeType != System.Xml.XmlNodeType.EndElement) || (!reader.Name.Equals(aName)))
				{
					if (reader.NodeType == System.Xml.XmlNodeType.Element)
					{
						if (reader.Name.Equals("DateTime"))
						{
							reader.MoveToContent();
							// The saved timestamp is read only to move past it; its value is not
							// used.
							reader.ReadElementContentAsDateTime();
						}
						else if (reader.Name.Equals("SoundOn"))
						{
							reader.MoveToContent();
							Utilities.SoundOn = reader.ReadElementContentAsBoolean();
						}
						else XmlUtilities.SkipElement(reader);
					}
					else reader.Read();
				}
			}
			catch
			{
			}
		}

static void SaveGeneralitiesSettings(System.Xml.XmlWriter writer)
		{
			// The header opens the category element that the final WriteEndElement closes.
			XmlUtilities.WriteCategorySettingsHeader(writer, XmlSettingsCategoryName);
			// Written with the current time on each save; loading reads and discards it.
			XmlUtilities.WriteElement(writer, "DateTime", System.DateTime.Now);
			XmlUtilities.WriteElement(writer, "SoundOn", Utilities.SoundOn);

			writer.WriteEndElement();
		}

		private static string FileName = "Generalities_1.bio";

/// <summary>
/// Reads legacy binary settings, only when LoadSettings found no XML root. A missing file leaves
/// the defaults, and read errors are swallowed after closing the reader.
/// </summary>
static void ReadBinarySettings()
		{
			string aFileName = Preferences.UserFolderPath +
				System.IO.Path.DirectorySeparatorChar + FileName;

			System.IO.BinaryReader aReader = null;
			try
			{
				if (System.IO.File.Exists(aFileName))
				{
					aReader = new System.IO.BinaryReader(System.IO.File.OpenRead(aFileName));
					ReadBinaryCategory(aReader);
					aReader.Close(); aReader = null;
				}
			}
			catch
			{
				if(aReader != null) aReader.Close();
			}
		}

/// <summary>
/// The layout is fixed: a category name (ignored), an Int32 size, CameraMixForm's fields, then the
/// sound flag. Reading in any other order would misread every field that follows.
/// </summary>
static void ReadBinaryCategory(System.IO.BinaryReader reader)
		{
			// Nom de la catégorie
			reader.ReadString();
			int aSize = reader.ReadInt32();
			CameraMixForm.LoadSettings(reader, aSize);
			ReadBinaryGeneralities(reader, aSize);
		}

/// <summary>
/// The size argument is not used; one boolean follows CameraMixForm's data.
/// </summary>
static void ReadBinaryGeneralities(System.IO.BinaryReader reader, int size)
		{
			Utilities.SoundOn = reader.ReadBoolean();
		}
	}
}
