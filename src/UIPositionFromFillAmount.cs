/*
 * Pins this element to the leading edge of a filled Image. Every LateUpdate it reparents itself
 * under the fill image, anchors to the fill's origin side, and offsets along the fill axis by fill
 * amount times the image's size. When a segmented bar is assigned, it follows the image of the
 * bar's active segment instead.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public partial class UIPositionFromFillAmount : MonoBehaviour
{
	private void LateUpdate()
	{
		if (m_SegmentedTarget != null && m_SegmentedTarget.GetActiveSegment() != null)
			m_Target = m_SegmentedTarget.GetActiveSegment().m_FillImage;

		if (m_Target == null)
			return;

		if (m_RectTransform == null)
		{
			m_RectTransform = transform as RectTransform;
		}

		if (m_RectTransform == null)
			return;

		transform.SetParent(m_Target.transform, false);
		RectTransform targetTransform = m_Target.transform as RectTransform;
		if (targetTransform == null)
			return;

		m_RectTransform.anchorMin = (m_Target.fillMethod != Image.FillMethod.Horizontal) ?
										new Vector2(m_RectTransform.anchorMin.x, m_Target.fillOrigin) :
										new Vector2(m_Target.fillOrigin, m_RectTransform.anchorMin.y);

		m_RectTransform.anchorMax = (m_Target.fillMethod != Image.FillMethod.Horizontal) ? 
										new Vector2(m_RectTransform.anchorMax.x, m_Target.fillOrigin) :
										new Vector2(m_Target.fillOrigin, m_RectTransform.anchorMax.y);

		// Any method other than Horizontal is treated as vertical. For example, height 200 with
		// fill amount 0.25 from origin 0 gives y = 50; origin 1 anchors at the top and gives y =
		// -50.
		m_RectTransform.anchoredPosition = (m_Target.fillMethod != Image.FillMethod.Horizontal) ? 
										new Vector2(m_RectTransform.anchoredPosition.x, targetTransform.rect.height * m_Target.fillAmount * (m_Target.fillOrigin == 1 ? -1f : 1f)) :
										new Vector2(targetTransform.rect.width * m_Target.fillAmount * (m_Target.fillOrigin == 1 ? -1f : 1f), m_RectTransform.anchoredPosition.y);
	}
}
