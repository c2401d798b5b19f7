using System.Collections;
using System.Collections.Generic;

namespace Ralralin.Time_Events
{
    /// <summary>
    /// The time events of a test. Changes are told through listChange with the codes of kReasons.
    /// </summary>
    public class TimeEventArray : IEnumerable<TimeEvent>
    {
        private List<TimeEvent> timeEvents = new List<TimeEvent>();

        public listChangeHandler listChange;

        public int Count
        {
            get { return timeEvents.Count; }
        }

        public TimeEvent this[int index]
        {
            get { return timeEvents[index]; }
        }

        public void Add(TimeEvent timeEvent)
        {
            timeEvents.Add(timeEvent);
            BroadcastChange(kReasons.newItem, timeEvent);
        }

        public void Remove(TimeEvent timeEvent)
        {
            BroadcastChange(kReasons.itemWillBeRemoved, timeEvent);
            timeEvents.Remove(timeEvent);
            BroadcastChange(kReasons.itemRemoved, timeEvent);
        }

        public void Clear()
        {
            BroadcastChange(kReasons.allItemsWillBeRemoved, null);
            timeEvents.Clear();
            BroadcastChange(kReasons.allItemsRemoved, null);
        }

        /// <summary>
        /// Keeps the events in time order; events at the same time keep their order.
        /// </summary>
        public void ReorderTimeEvent()
        {
            List<TimeEvent> ordered = new List<TimeEvent>(timeEvents);
            timeEvents.Clear();
            foreach (TimeEvent timeEvent in ordered)
            {
                int i = timeEvents.Count;
                while (i > 0 && timeEvents[i - 1].Time > timeEvent.Time)
                    i--;
                timeEvents.Insert(i, timeEvent);
            }
            BroadcastChange(kReasons.itemsReordered, null);
        }

        public TimeEvent FindByShortName(string shortName)
        {
            return timeEvents.Find(te => te.ShortName == shortName);
        }

        public TimeEvent FindByName(string name)
        {
            return timeEvents.Find(te => te.Name == name);
        }

        /// <summary>
        /// How many events miss the image of at least one video.
        /// </summary>
        public int CountTEWithImagesToUpdate()
        {
            return timeEvents.FindAll(MissesImage).Count;
        }

        /// <summary>
        /// The index of the next event after previous that misses an image, or -1 when there is none; -1 starts from
        /// the first event.
        /// </summary>
        public int NextTEWithImagesToUpdate(int previous)
        {
            for (int i = previous + 1; i < timeEvents.Count; i++)
                if (MissesImage(timeEvents[i]))
                    return i;
            return -1;
        }

        private static bool MissesImage(TimeEvent timeEvent)
        {
            for (int i = 0; i < timeEvent.ImagesCount; i++)
                if (!timeEvent.ImageUpdated(i))
                    return true;
            return false;
        }

        public void BroadcastChange(int reason, object item)
        {
            if (listChange != null)
                listChange(reason, item);
        }

        public IEnumerator<TimeEvent> GetEnumerator()
        {
            return timeEvents.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
