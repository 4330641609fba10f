using UnityEngine;

// The rect whose size this one follows (the parent's when m_TargetParent is set), the share of the
// target's size it takes, and the target size last seen.
public partial class RectTransformFitter
{
    [SerializeField]
    private RectTransform m_Target;
    [SerializeField]
    private bool m_TargetParent;

    private RectTransform m_RectTransform;
    private Vector2 m_SizeFraction;
    private Vector2 m_LastTargetSize;
}
