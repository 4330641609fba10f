/*
 * Builds four quad bars framing a 16:9 rectangle of width m_Width around this transform, in edit
 * mode and play mode, and draws the same rectangle as a red gizmo. Update creates any missing
 * quads and their parent, then renames, reparents, scales and positions them every frame, so
 * inspector edits show at once. GetWidth, GetHeight and CalculateBounds expose the rectangle's
 * world size to other code.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
public partial class ScreenBoundingBox : MonoBehaviour
{
    public float GetWidth()
    {
        // World width, including the transform's lossy x scale.
        return m_Width * transform.lossyScale.x;
    }

    public float GetHeight()
    {
        // Height comes from m_Width, not a separate field: width 16 at scale 1 gives a height of
        // 9.
        return m_Width * (9f / 16f) * transform.lossyScale.y;
    }

    public Bounds CalculateBounds()
	{
		// Bounds is axis-aligned and has zero depth, so any rotation of the transform is not
		// reflected.
		return new Bounds(transform.position, new Vector3(GetWidth(), GetHeight(), 0f));
	}

	private void Start()
	{
		// Builds the frame immediately on start rather than waiting for the first Update.
		Update();
	}

	private void Update()
	{
        // Each missing piece is recreated, so a bar deleted from the scene comes back on the next
        // Update.
        if (m_BoundaryParent == null)
            m_BoundaryParent = new GameObject().transform;

        if (m_UpperScreenBoundary == null)
            m_UpperScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;

        if (m_LowerScreenBoundary == null)
            m_LowerScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;

        if (m_LeftScreenBoundary == null)
            m_LeftScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;

        if (m_RightScreenBoundary == null)
            m_RightScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;

        m_BoundaryParent.gameObject.name = gameObject.name + "_BoundingBox";
        m_UpperScreenBoundary.gameObject.name = gameObject.name + "_UpperScreenBoundary";
        m_LowerScreenBoundary.gameObject.name = gameObject.name + "_LowerScreenBoundary";
        m_LeftScreenBoundary.gameObject.name = gameObject.name + "_LeftScreenBoundary";
        m_RightScreenBoundary.gameObject.name = gameObject.name + "_RightScreenBoundary";
        
        m_BoundaryParent.SetParent(transform);
        m_UpperScreenBoundary.SetParent(m_BoundaryParent);
        m_LowerScreenBoundary.SetParent(m_BoundaryParent);
        m_LeftScreenBoundary.SetParent(m_BoundaryParent);
        m_RightScreenBoundary.SetParent(m_BoundaryParent);

        m_BoundaryParent.localRotation = Quaternion.identity;
        m_UpperScreenBoundary.localRotation = Quaternion.identity;
        m_LowerScreenBoundary.localRotation = Quaternion.identity;
        m_LeftScreenBoundary.localRotation = Quaternion.identity;
        m_RightScreenBoundary.localRotation = Quaternion.identity;

        // In play mode each renderer gets the material through material; in edit mode
        // sharedMaterial is used, because assigning material outside play mode leaks instances
        // into the scene.
        if (Application.isPlaying)
        {
            m_UpperScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_LowerScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_LeftScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_RightScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
        }
        else
        {
            m_UpperScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_LowerScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_LeftScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_RightScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
        }

        
        m_Width = Mathf.Max(0f, m_Width);
        // Bars are always at least 0.25 units thick.
        m_ScreenBoundaryThickness = Mathf.Max(0.25f, m_ScreenBoundaryThickness);

        // Cancels this object's lossy scale, giving the parent a world scale of 1 so the bars'
        // local scales are world sizes. Example: lossy x scale 2 and m_Width 10 give GetWidth 20
        // and a parent scale of 0.5, and the top bar spans 20 plus two thicknesses.
        m_BoundaryParent.localScale = new Vector3(1f / transform.lossyScale.x, 1f / transform.lossyScale.y, 1f / transform.lossyScale.z);
        m_BoundaryParent.localPosition = Vector3.zero;

        // The top and bottom bars extend one thickness past each side so they cover the corners.
        m_UpperScreenBoundary.localScale = new Vector3(GetWidth() + m_ScreenBoundaryThickness * 2f, m_ScreenBoundaryThickness, 1f);
        m_LowerScreenBoundary.localScale = new Vector3(GetWidth()+ m_ScreenBoundaryThickness * 2f, m_ScreenBoundaryThickness, 1f);
        m_LeftScreenBoundary.localScale = new Vector3(m_ScreenBoundaryThickness, GetHeight() + m_ScreenBoundaryThickness * 2f, 1f);
        m_RightScreenBoundary.localScale = new Vector3(m_ScreenBoundaryThickness, GetHeight() + m_ScreenBoundaryThickness * 2f, 1f);

        // Bar centres sit half a thickness outside the edge, so the inner edge lies on the
        // rectangle. Height 9 and thickness 1 put the centre at 5, spanning 4.5 to 5.5.
        m_UpperScreenBoundary.transform.position = transform.position + transform.up * (GetHeight() / 2f + m_ScreenBoundaryThickness * 0.5f);
        m_LowerScreenBoundary.transform.position = transform.position + transform.up * (GetHeight() / -2f - m_ScreenBoundaryThickness * 0.5f);
        m_LeftScreenBoundary.transform.position = transform.position + transform.right * (GetWidth() / -2f - m_ScreenBoundaryThickness * 0.5f);
        m_RightScreenBoundary.transform.position = transform.position + transform.right * (GetWidth() / 2f + m_ScreenBoundaryThickness * 0.5f);


        // Moves each bar 0.01 units along -forward, off the rectangle's own plane.
        m_UpperScreenBoundary.transform.position += transform.forward * -0.01f;
        m_LowerScreenBoundary.transform.position += transform.forward * -0.01f;
        m_LeftScreenBoundary.transform.position += transform.forward * -0.01f;
        m_RightScreenBoundary.transform.position += transform.forward * -0.01f;
        
    }

	private void OnDrawGizmos()
	{
        Gizmos.color = Color.red;

        Vector3[] points = new Vector3[4];
        // The corners run top-right, bottom-right, bottom-left, top-left; the modulo links the
        // last corner back to the first to close the loop.
        points[0] = transform.position + transform.up * (GetHeight() / 2f) + transform.right * (GetWidth() / 2f);
        points[1] = transform.position + transform.up * (GetHeight() / -2f) + transform.right * (GetWidth() / 2f);
        points[2] = transform.position + transform.up * (GetHeight() / -2f) + transform.right * (GetWidth() / -2f);
        points[3] = transform.position + transform.up * (GetHeight() / 2f) + transform.right * (GetWidth() / -2f);
        for (int i = 0; i < points.Length; i++)
        {
            Gizmos.DrawLine(points[(i + 1) % points.Length], points[i]);
        }
    }
}
