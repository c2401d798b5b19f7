using System.Windows.Forms;
using System.Xml;

namespace Ralralin.Application_Forms
{
    /// <summary>
    /// The support window. Its category of the settings file has no value of its own yet.
    /// </summary>
    public class SupportForm : Form
    {
        public static string XmlSettingsCategoryName
        {
            get { return "SupportForm"; }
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
