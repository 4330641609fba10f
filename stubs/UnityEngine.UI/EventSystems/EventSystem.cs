// Stand-in for UnityEngine.EventSystems.EventSystem: the first one enabled is current and keeps the
// selected object. No input is read, and a raycast hits nothing, as nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private GameObject m_CurrentSelected;

        public int pixelDragThreshold = 10;

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            m_CurrentSelected = selected;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        protected virtual void OnEnable()
        {
            s_Systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Systems.Remove(this);
        }
    }
}
