/*
 * Watches for left mouse presses and starts ZoopAnimation.StartZoop with false on the target when
 * the press lands inside the target rect, or outside it when m_InvertTapArea is set. Start fills
 * unset targets with this object and resolves the canvas camera once for the hit test.
 */
using UnityEngine;

public class UIDisableOnTap : MonoBehaviour
{
	[SerializeField] RectTransform m_TargetTransform;
	[SerializeField] GameObject m_TargetGameObject;
	[SerializeField] bool m_InvertTapArea;

	Camera m_Camera;

	void Start()
	{
		m_TargetTransform = m_TargetTransform ?? transform as RectTransform;
		m_TargetGameObject = m_TargetGameObject ?? gameObject;

		if(m_TargetTransform != null)
		{
			Canvas canvas = m_TargetTransform.GetRootCanvas();

			if(canvas != null)
			{
				m_Camera = canvas.GetWorldCamera();
			}
		}
	}

	void Update()
	{
		if(m_TargetTransform == null || m_TargetGameObject == null || !Input.GetMouseButtonDown(0))
		{
			return;
		}

		bool rectContainsClick = RectTransformUtility.RectangleContainsScreenPoint(m_TargetTransform, Input.mousePosition, m_Camera);

		// Comparing with equality picks the case: normal mode fires on inside clicks, inverted
		// mode on outside ones.
		if(rectContainsClick == !m_InvertTapArea)
		{
			ZoopAnimation.StartZoop(m_TargetGameObject, false, null);
		}
	}
}
