// Stand-in for UnityEngine.UI.RawImage: keeps its texture and UV rect; nothing is drawn.
// SetNativeSize sizes the RectTransform to the part of the texture that the UV rect shows.

namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            set { m_UVRect = value; }
        }

        public override Texture mainTexture
        {
            get { return m_Texture; }
        }

        public override void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null)
            {
                return;
            }
            int width = Mathf.RoundToInt(m_Texture.width * m_UVRect.width);
            int height = Mathf.RoundToInt(m_Texture.height * m_UVRect.height);
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(width, height);
        }
    }
}
