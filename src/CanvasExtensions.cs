/*
 * Extension that returns the camera a canvas renders through, or null for overlay canvases and a
 * null canvas.
 */
using UnityEngine;

public static class CanvasExtensions
{
    public static Camera GetWorldCamera(this Canvas self)
    {
        if (self == null)
        {
            return null;
        }

        return self.renderMode != RenderMode.ScreenSpaceOverlay ? self.worldCamera : null;
    }
}
