// Stand-in for UnityEngine.UI.LayoutGroup, HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup and
// VerticalLayoutGroup: they keep their padding, alignment and spacing; no layout is computed. Also
// UnityEngine.TextAnchor, the alignment they take.

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4
    }
}

namespace UnityEngine.UI
{
    public class LayoutGroup : EventSystems.UIBehaviour
    {
        private RectOffset m_Padding = new RectOffset();
        private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        private float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
