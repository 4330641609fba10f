// Stand-in for UnityEngine.UI.LayoutElement: keeps its sizes (-1 when unset); no layout is computed.

namespace UnityEngine.UI
{
    public class LayoutElement : EventSystems.UIBehaviour
    {
        private float m_MinHeight = -1f;
        private float m_PreferredWidth = -1f;
        private float m_PreferredHeight = -1f;

        /// <summary>
        /// The setters here only store the value; Unity's also mark the layout dirty so that it is
        /// rebuilt.
        /// </summary>
        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { m_PreferredWidth = value; }
        }

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }
}
