using System.Windows.Forms;
using System.Xml;

namespace Ralralin.InOut
{
    /// <summary>
    /// The window that imports movies into a test. Its category of the settings file has no value of its own yet.
    /// </summary>
    public class ImportMoviesForm : Form
    {
        public static string XmlSettingsCategoryName
        {
            get { return "ImportMoviesForm"; }
        }

        public static void LoadSettings(XmlReader reader)
        {
            XmlUtilities.ReadUnknownElementCategory(reader);
        }

        public static void SaveSettings(XmlWriter writer)
        {
            XmlUtilities.WriteCategorySettingsHeader(writer, XmlSettingsCategoryName);
            writer.WriteEndElement();
        }
    }
}
