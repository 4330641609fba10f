// Stand-in for UnityEngine.UI.Mask: keeps whether its graphic is shown; nothing is clipped.

namespace UnityEngine.UI
{
    public class Mask : EventSystems.UIBehaviour
    {
        private bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic
        {
            get { return m_ShowMaskGraphic; }
            set { m_ShowMaskGraphic = value; }
        }
    }
}
