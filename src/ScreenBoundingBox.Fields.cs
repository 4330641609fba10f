using UnityEngine;

// The box's width (its height follows at 16:9), the thickness and material of the four boundary
// quads made around it, and the quads with the object that holds them.
public partial class ScreenBoundingBox
{
    [SerializeField]
    private float m_Width;
    [SerializeField]
    private float m_ScreenBoundaryThickness;
    [SerializeField]
    private Material m_ScreenBoundaryMaterial;

    private Transform m_BoundaryParent;
    private Transform m_UpperScreenBoundary;
    private Transform m_LowerScreenBoundary;
    private Transform m_LeftScreenBoundary;
    private Transform m_RightScreenBoundary;
}
