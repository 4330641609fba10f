/*
 * Sizes its own RectTransform as a fixed fraction of a target rect, which can be taken from the
 * parent. Runs in edit mode too. Reset captures the current size ratio as the fraction, and Update
 * reapplies it whenever the target's size changes.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
[ExecuteInEditMode]
public partial class RectTransformFitter : MonoBehaviour
{
    void Awake()
    {
        m_RectTransform = transform as RectTransform;

        UpdateTarget();
        // Applies the size right away instead of waiting for the first frame.
        Update();
    }

    void Update()
    {
        if (m_Target != null)
        {
            // Application.isEditor is also true in play mode inside the editor, so there the
            // resize runs every frame.
            if (m_LastTargetSize != m_Target.rect.size || Application.isEditor)
            {
                m_LastTargetSize = m_Target.rect.size;

                float x = m_LastTargetSize.x * m_SizeFraction.x;
                float y = m_LastTargetSize.y * m_SizeFraction.y;

                m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
                m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
            }
        }
    }

    void Reset()
    {
        UpdateTarget();
        m_SizeFraction = GetTargetSizeDifference();
        Update();
    }

    void UpdateTarget()
    {
        if (m_TargetParent)
            m_Target = transform.parent as RectTransform;
    }

    /// <summary>
    /// Example: target 200x100 and own size 50x100 give (0.25, 1). Without both rects the fraction
    /// defaults to one, which matches the target's size.
    /// </summary>
    Vector2 GetTargetSizeDifference()
    {
        if (m_Target != null && m_RectTransform != null)
        {
            Vector2 sizeA = m_Target.rect.size;
            Vector2 sizeB = m_RectTransform.rect.size;

            return new Vector2(sizeB.x / sizeA.x, sizeB.y / sizeA.y);
        }

        return Vector2.one;
    }
}
