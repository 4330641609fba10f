/*
 * RectTransform helpers for measuring a UI element's position within its parent and mapping it to
 * screen space through its root canvas's camera.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static float GetDistanceFromBottom(this RectTransform rectTransform)
    {
        if (rectTransform == null)
        {
            return 0f;
        }

        RectTransform parent = rectTransform.parent as RectTransform;
        if (parent == null)
        {
            return 0f;
        }

        // Anchor fraction of the parent height plus the bottom offset. For example, a parent
        // height of 200, anchorMin.y of 0.25 and offsetMin.y of 10 give 200*0.25+10 = 60.
        return (parent.rect.height * rectTransform.anchorMin.y) + rectTransform.offsetMin.y;
    }

    public static Vector2 GetScreenPosition(this RectTransform rectTransform)
    {
        if (rectTransform == null)
        {
            return Vector2.zero;
        }

        Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            return Vector2.zero;
        }

        // Uses the root canvas, since its render mode decides the camera. An overlay canvas yields
        // a null camera, which WorldToScreenPoint treats as overlay space.
        canvas = canvas.rootCanvas;
        Camera camera = canvas.GetWorldCamera();
        return RectTransformUtility.WorldToScreenPoint(camera, rectTransform.position);
    }

    public static Canvas GetRootCanvas(this RectTransform rectTransform)
    {
        Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            return null;
        }

        return canvas.rootCanvas;
    }
}
