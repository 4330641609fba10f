// Stand-in for UnityEngine.UI.Shadow: keeps its effect colour; nothing is drawn.

namespace UnityEngine.UI
{
    public class Shadow : EventSystems.UIBehaviour
    {
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }
}
