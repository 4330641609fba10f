using UnityEngine;

// The camera whose viewport follows a rect transform on screen.
public partial class CameraViewportFromRectTransform
{
    public RectTransform m_TargetRectTransform;

    private Camera m_Camera;
}
