// Stand-in for UnityEngine.UI.AspectRatioFitter: keeps its mode and ratio; no layout is computed.

namespace UnityEngine.UI
{
    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        private AspectMode m_AspectMode = AspectMode.None;
        private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set { m_AspectMode = value; }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }
    }
}
