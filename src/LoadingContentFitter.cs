/*
 * Stretches this rect to cover its parent at aspect ratio m_AspectRatio, overflowing equally on
 * both sides, each time it is enabled.
 */
using UnityEngine;

public partial class LoadingContentFitter : MonoBehaviour
{
    private void Awake()
    {
        this.m_Rect = this.transform as RectTransform;

    }

    void OnEnable()
    {
        if (this.m_Rect.parent == null)
        {
            return;
        }

        var prt = this.m_Rect.parent as RectTransform;
        var rect = prt.rect;

        float _screenAR = rect.width / rect.height;
		// For example, a 1600×900 parent with ratio 1.5: since 1.5 < 1.78, x = 1600 and y ≈
		// 1066.7, which gives offsets of (0, 83.3) beyond each edge.
		float x = (m_AspectRatio < _screenAR) ? rect.width : (rect.height * m_AspectRatio);
		float y = (m_AspectRatio < _screenAR) ? (rect.width / m_AspectRatio) : rect.height;

        x -= rect.width;
        y -= rect.height;
        x *= 0.5f;
        y *= 0.5f;
        var v2 = new Vector2(x, y);
        this.m_Rect.anchorMin = Vector2.zero;
        this.m_Rect.anchorMax = Vector2.one;
        this.m_Rect.offsetMin = -v2;
        this.m_Rect.offsetMax = v2;
    }
}
