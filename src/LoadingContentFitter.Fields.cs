using UnityEngine;

// The fields of LoadingContentFitter: its own rect and the width-to-height ratio it keeps.
public partial class LoadingContentFitter
{
    [SerializeField]
    private float m_AspectRatio = 1f;

    private RectTransform m_Rect;
}
