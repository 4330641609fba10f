/*
 * Shows edge indicators on a ScrollRect where more content lies beyond the viewport. Left shows
 * when scrolled away from the left, right when not yet at the right, top when below the top, and
 * bottom when above the bottom. A small epsilon hides each indicator at its limit.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class UIScrollRectEdges : MonoBehaviour
{
	void OnEnable()
	{
		// Called here so indicators are correct on the first visible frame.
		Update();
	}

	void Update()
	{
		if (m_ScrollRect == null || m_ScrollRect.viewport == null || m_ScrollRect.content == null)
			return;

		// Without m_IgnoreContentSize, an axis counts only when the content is larger than the
		// viewport along it, so short content shows no edges.
		bool scrolledHorizontally = m_IgnoreContentSize ? true : m_ScrollRect.viewport.rect.width < m_ScrollRect.content.rect.width;
		bool scrolledVertically = m_IgnoreContentSize ? true : m_ScrollRect.viewport.rect.height < m_ScrollRect.content.rect.height;

		if (m_LeftEdge != null)
				m_LeftEdge.SetActive(scrolledHorizontally && m_ScrollRect.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
			
		if (m_RightEdge != null)
				m_RightEdge.SetActive(scrolledHorizontally && m_ScrollRect.normalizedPosition.x < 1f - Util.SUPER_LOW_PRECISION_EPSILON);
		
		if (m_TopEdge != null)
				m_TopEdge.SetActive(scrolledVertically && m_ScrollRect.normalizedPosition.y < 1f - Util.SUPER_LOW_PRECISION_EPSILON);
		
		if (m_BottomEdge != null)
				m_BottomEdge.SetActive(scrolledVertically && m_ScrollRect.normalizedPosition.y > Util.SUPER_LOW_PRECISION_EPSILON);
	}

	public void SwapTopGradient(GameObject newGradient)
	{
		if (newGradient != null)
			m_TopEdge = newGradient;
	}
}
