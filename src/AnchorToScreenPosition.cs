/*
 * Each frame, sets the RectTransform's world position to a fraction of the screen size, converted
 * through the parent canvas's camera. For example, 0.5 on a 1920-pixel-wide screen gives x 960. It
 * runs in edit mode too.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public partial class AnchorToScreenPosition : MonoBehaviour
{
    private void Awake()
    {
        m_RectTransform = transform as RectTransform;
        m_ParentCanvas = GetComponentInParent<Canvas>();
    }

    private void Update()
    {
        Single screenX = Screen.width * m_HorizontalPosition;
        Single screenY = Screen.height * m_VerticalPosition;
        Vector2 screenPosition = new Vector2(screenX, screenY);
        Vector3 worldPosition;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(m_RectTransform, screenPosition, m_ParentCanvas.GetWorldCamera(), out worldPosition);
        m_RectTransform.position = worldPosition;
    }
}
