// Stand-in for UnityEngine.UI.Selectable: keeps its interactable state and target graphic (by default the
// Graphic on its own object, as the editor sets it), and finds the nearest enabled selectable above or
// below it (automatic navigation by position). Select makes it the current event system's selection.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Selectable : EventSystems.UIBehaviour
    {
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            get
            {
                // A null target is looked up again on each read, so setting it to null does not
                // clear it; Unity looks it up once, in Awake.
                if (m_TargetGraphic == null)
                {
                    m_TargetGraphic = GetComponent<Graphic>();
                }
                return m_TargetGraphic;
            }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // Every parent group counts here; Unity stops climbing at a CanvasGroup with
            // ignoreParentGroups.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystems.EventSystem.current == null)
            {
                return;
            }
            EventSystems.EventSystem.current.SetSelectedGameObject(gameObject, null);
        }

        public Selectable FindSelectableOnUp()
        {
            return FindSelectable(Vector3.up);
        }

        public Selectable FindSelectableOnDown()
        {
            return FindSelectable(Vector3.down);
        }

        private Selectable FindSelectable(Vector3 dir)
        {
            Vector3 from = transform.position;
            float bestScore = 0f;
            Selectable best = null;
            foreach (Selectable other in s_Selectables)
            {
                if (other == this || other == null || !other.IsInteractable())
                {
                    continue;
                }
                // Measures pivot to pivot, not from this rect's edge to the other rect's centre as
                // Unity does.
                Vector3 offset = other.transform.position - from;
                float dot = Vector3.Dot(dir, offset);
                if (dot <= 0f)
                {
                    continue;
                }
                float score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }

        protected virtual void OnEnable()
        {
            s_Selectables.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Selectables.Remove(this);
        }
    }
}
