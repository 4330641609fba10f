// Stand-in for UnityEngine.CanvasGroup: keeps its alpha, interactable and blocksRaycasts. A group that is
// not interactable makes the Selectables under it not interactable.

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;
        private bool m_Interactable = true;
        private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }
}
