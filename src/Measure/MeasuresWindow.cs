/*
 * Shows one row per measure of a document and rebuilds the whole list whenever the document's
 * measure list reports an added, removed or cleared item. RegisterDoc must be called first, since
 * ChangeDoc and OnFormClosed unsubscribe from the stored document. Closing also clears the main
 * window's reference to this window.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// Lists the measures of the test: name, time in milliseconds and value. It follows the list and the test, and
    /// tells the main window when it closes.
    /// </summary>
    public class MeasuresWindow : Form
    {
        private ListView listView = new ListView();
        private CDocument document;
        /// <summary>
        /// One delegate instance, added in RegisterDoc and removed in ChangeDoc and OnFormClosed.
        /// </summary>
        private listChangeHandler listChangeHandler;

        public MeasuresWindow()
        {
            Text = Utilities.GetString("MeasuresWindow_Title");
            ClientSize = new Size(360, 240);
            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.Columns.Add(Utilities.GetString("Column_Name"), 120);
            listView.Columns.Add(Utilities.GetString("Column_Time"), 100);
            listView.Columns.Add(Utilities.GetString("Column_Value"), 120);
            Controls.Add(listView);
            listChangeHandler = new listChangeHandler(OnMeasuresChanged);
        }

        public void RegisterDoc(CDocument doc)
        {
            document = doc;
            document.itsMeasures.listChange += listChangeHandler;
            FillList();
        }

        public void ChangeDoc(CDocument doc)
        {
            // The old document is unsubscribed before the new one is registered, so changes to the
            // old list no longer refill the view.
            document.itsMeasures.listChange -= listChangeHandler;
            RegisterDoc(doc);
        }

        private void OnMeasuresChanged(int reason, object item)
        {
            // Other reasons, such as a rename, leave the rows unchanged until the next add,
            // removal or clear.
            if (reason == kReasons.newItem || reason == kReasons.itemRemoved || reason == kReasons.allItemsRemoved)
                FillList();
        }

        private void FillList()
        {
            listView.Items.Clear();
            foreach (StaticMeasure measure in document.itsMeasures)
                listView.Items.Add(new ListViewItem(new string[] { measure.Name, measure.Time.ToString("0"), measure.ValueText }));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            document.itsMeasures.listChange -= listChangeHandler;
            if (Launcher.Bootstrap2.MainCameraMixForm != null)
                Launcher.Bootstrap2.MainCameraMixForm.SetMeasuresWindow(null);
            base.OnFormClosed(e);
        }
    }
}
