using UnityEngine;

namespace Core.UI
{
    /// <summary>
    /// Stacks the active child rects top to bottom, m_Padding apart, and sizes its own rect to hold
    /// them.
    /// </summary>
    public class UILayout : MonoBehaviour
    {
        public float m_Padding;

        public void ApplyLayout()
        {
            var rectTransform = (RectTransform) transform;
            float y = 0f;
            bool first = true;
            for (int i = 0; i < rectTransform.childCount; ++i)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                {
                    continue;
                }
                if (!first)
                {
                    y += m_Padding;
                }
                first = false;
                float height = child.rect.height;
                child.anchorMin = new Vector2(child.anchorMin.x, 1f);
                child.anchorMax = new Vector2(child.anchorMax.x, 1f);
                child.anchoredPosition = new Vector2(child.anchoredPosition.x, -y - height * (1f - child.pivot.y));
                y += height;
            }
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);
        }

        // Lays out every UILayout under the object, inner ones first so outer ones see final sizes.
        public static void ForceLayoutUpdate(GameObject root)
        {
            if (root == null)
            {
                return;
            }
            UILayout[] layouts = root.GetComponentsInChildren<UILayout>();
            for (int i = layouts.Length - 1; i >= 0; --i)
            {
                layouts[i].ApplyLayout();
            }
        }
    }
}
