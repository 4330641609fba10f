// Stand-in for UnityEngine.UI.ScrollRect: keeps its content, viewport (children made when first asked for), directions, velocity and
// normalized position; setting a new position raises onValueChanged. Content is not moved: no layout is computed.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : EventSystems.UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        private bool m_Horizontal = true;
        private bool m_Vertical = true;
        private MovementType m_MovementType = MovementType.Elastic;
        private Vector2 m_NormalizedPosition = new Vector2(0, 1); // at the content's start: its left (x 0) and its top (y 1)
        private Vector2 m_Velocity;
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        // A scroll view as a scene holds it: a viewport child holding the content child, made when first asked for.
        public RectTransform content
        {
            get { return m_Content != null ? m_Content : (m_Content = Part("Content", viewport)); }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport != null ? m_Viewport : (m_Viewport = Part("Viewport", transform)); }
            set { m_Viewport = value; }
        }

        static RectTransform Part(string name, Transform parent)
        {
            var part = new GameObject(name, typeof(RectTransform));
            part.transform.SetParent(parent, false);
            return (RectTransform)part.transform;
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                if (m_NormalizedPosition == value)
                {
                    return;
                }
                m_NormalizedPosition = value;
                m_OnValueChanged.Invoke(m_NormalizedPosition);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }
    }
}
