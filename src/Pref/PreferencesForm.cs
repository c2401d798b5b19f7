using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace Ralralin.Pref
{
    /// <summary>
    /// The preferences window's static part, which the start runs before the main window exists.
    /// </summary>
    public class PreferencesForm : Form
    {
        /// <summary>
        /// Keeps the machine's culture but writes numbers with a point, so the files read the same everywhere.
        /// </summary>
        public static void FixMachineCulture()
        {
            CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// Tells the windows that the preferences changed: all categories when allCategories is set.
        /// </summary>
        public static void ApplyPreferences(bool allCategories)
        {
            Preferences.NotifyChange(new PreferencesChangedEventArgs(allCategories, allCategories, allCategories, allCategories));
        }
    }
}
