// Stand-in for UnityEngine.EventSystems.EventTrigger: keeps its entries; a click on it runs the
// callbacks of its PointerClick entries.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerClick = 4
    }

    /// <summary>
    /// Only clicks reach the entries here; Unity's EventTrigger also runs entries for enter, exit,
    /// down, up, drag, scroll, select and other event types.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get
            {
                if (m_Delegates == null)
                {
                    m_Delegates = new List<Entry>();
                }
                return m_Delegates;
            }
            set { m_Delegates = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == EventTriggerType.PointerClick && entry.callback != null)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }
    }
}
