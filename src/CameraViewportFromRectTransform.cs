/*
 * Keeps the attached camera's viewport matching the screen area of a UI RectTransform, so the
 * camera draws only inside it. The viewport is recomputed on enable, every frame, and whenever a
 * new target is set.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent( typeof( Camera ) )]
public partial class CameraViewportFromRectTransform : MonoBehaviour
{
    public void SetTargetRectTransform( RectTransform rectTransform )
    {
        m_TargetRectTransform = rectTransform;
        AdjustViewport();
    }

    public void AdjustViewport()
    {
        if ( m_Camera == null )
        {
            m_Camera = GetComponent<Camera>();
        }
        
        if ( m_TargetRectTransform == null || m_Camera == null )
        {
            return;
        }

        Rect r = Core.Util.ScreenRectForRectTransform( m_TargetRectTransform );
        // Pixel corners are divided by screen size to get Camera.rect's 0–1 coordinates; for
        // example, x 540 on a 1080-wide screen becomes 0.5.
        r.max = new Vector2( r.max.x / Screen.width, r.max.y / Screen.height );
        r.min = new Vector2( r.min.x / Screen.width, r.min.y / Screen.height );
        
        m_Camera.rect = r;
    }

    private void OnEnable()
    {
        AdjustViewport();
    }

    void Update()
    {
        AdjustViewport();
    }
}
