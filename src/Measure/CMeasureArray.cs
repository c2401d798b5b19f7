using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ralralin.Measure
{
    /// <summary>
    /// The measures of a test. listChange is a public field, so the panels can check whether they already listen.
    /// Changes are told with the reason codes of kReasons; the panels answer some of them (see VideoPanel).
    /// </summary>
    public class CMeasureArray : IEnumerable<StaticMeasure>
    {
        private List<StaticMeasure> measures = new List<StaticMeasure>();

        public listChangeHandler listChange;

        public int Count
        {
            get { return measures.Count; }
        }

        /// <summary>
        /// Stores a measure made on a panel, its points turned into native video pixels.
        /// </summary>
        public void Add(StaticMeasure measure, Rectangle zoomRect, Rectangle nativeRect)
        {
            if (measure.Owner != null)
                measure.ConvertToVideo(zoomRect, nativeRect, measure.Owner.ClientSize);
            Add(measure);
        }

        /// <summary>
        /// Stores a measure whose points already are in video pixels, e.g. one read from a file.
        /// </summary>
        public void Add(StaticMeasure measure)
        {
            measures.Add(measure);
            BroadcastChange(measure, kReasons.newItem);
        }

        public void Remove(StaticMeasure measure)
        {
            BroadcastChange(measure, kReasons.itemWillBeRemoved);
            measures.Remove(measure);
            BroadcastChange(measure, kReasons.itemRemoved);
        }

        public void Clear()
        {
            BroadcastChange(null, kReasons.allItemsWillBeRemoved);
            measures.Clear();
            BroadcastChange(null, kReasons.allItemsRemoved);
        }

        public StaticMeasure FindByName(string name)
        {
            return measures.Find(m => m.Name == name);
        }

        /// <summary>
        /// How many measures of a video show at a time: the permanent ones and those made at that time.
        /// </summary>
        public int CountMeasures(int nuVideo, float time)
        {
            return measures.FindAll(m => m.NuVideo == nuVideo && (m.Permanent || m.Time == time)).Count;
        }

        /// <summary>
        /// Gives the measures of a video the panel that now shows it.
        /// </summary>
        public void SetMeasuresOfContainer(Control container, int nuVideo)
        {
            foreach (StaticMeasure measure in measures)
                if (measure.NuVideo == nuVideo)
                    measure.Owner = container;
        }

        public void BroadcastChange(StaticMeasure measure, int reason)
        {
            if (listChange != null)
                listChange(reason, measure);
        }

        public IEnumerator<StaticMeasure> GetEnumerator()
        {
            return measures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
