/*
 * Plays the zoop-out on a target object when the first mouse button is pressed inside its
 * rectangle, or outside it when m_InvertTapArea is set.
 */
using Core;
using UnityEngine;

public partial class UIDisableOnTap : MonoBehaviour
{
	private void Start()
	{
		// Targets default to this object; the root canvas's world camera is used for the
		// screen-space hit test.
		m_TargetTransform = m_TargetTransform ?? transform as RectTransform;
		m_TargetGameObject = m_TargetGameObject ?? gameObject;

		if (m_TargetTransform != null)
		{
			Canvas rootCanvas = m_TargetTransform.GetRootCanvas();
			if (rootCanvas != null)
			{
				m_Camera = rootCanvas.GetWorldCamera();
			}
		}
	}

	private void Update()
	{
		if (m_TargetTransform == null || m_TargetGameObject == null)
			return;

		if (!Input.GetMouseButtonDown(0))
			return;

		bool tappedInRegion = RectTransformUtility.RectangleContainsScreenPoint(m_TargetTransform, Input.mousePosition, m_Camera);
		bool success = tappedInRegion == !m_InvertTapArea;

		if (success)
		{
			m_TargetGameObject.StartZoop(false);
		}
	}
}
