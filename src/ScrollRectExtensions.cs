/*
 * Reports whether a ScrollRect is being dragged by reading its non-public m_Dragging field.
 */
using System.Reflection;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    private static FieldInfo s_Dragging;
    public static bool IsDragging(this ScrollRect scrollRect)
    {
        if (scrollRect == null)
        {
            return false;
        }

        // The FieldInfo is fetched on the first call and cached for later calls.
        if (s_Dragging == null)
        {
            s_Dragging = typeof(ScrollRect).GetField("m_Dragging", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        return (bool)s_Dragging.GetValue(scrollRect);
    }
}
