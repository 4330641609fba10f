// Stand-in for UnityEngine.Canvas: keeps its render mode, camera, scale factor, sort order and sort
// override; the root canvas is the highest Canvas among its parents. Nothing is drawn: an overlay canvas
// covers the screen.

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_WorldCamera;
        private float m_ScaleFactor = 1f;
        private int m_SortingOrder;
        private bool m_OverrideSorting;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public Camera worldCamera
        {
            get { return m_WorldCamera; }
            set { m_WorldCamera = value; }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public bool overrideSorting
        {
            get { return m_OverrideSorting; }
            set { m_OverrideSorting = value; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                }
                return root;
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        /// <summary>
        /// This does nothing here, while Unity's ForceUpdateCanvases runs the pending layout and
        /// canvas updates at once.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
