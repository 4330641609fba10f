/*
 * Copies position, size and scale from a target RectTransform onto this one on enable and every
 * LateUpdate, in edit mode too. Each property is matched only when its flag is set. Size matching
 * adds m_AddedSize: target width 120 with an added x of 10 gives 130. ForceUpdate applies the
 * match at once, without waiting for LateUpdate.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public partial class UIMatchRectTransform : MonoBehaviour
{
	public static void ForceUpdate(GameObject gameObject)
	{
		if (gameObject == null)
			return;
		
		UIMatchRectTransform matchRectTransform = gameObject.GetComponent<UIMatchRectTransform>();
		if (matchRectTransform != null)
			matchRectTransform.ApplyMatchingValues();
	}

	public void SetTarget(RectTransform target)
	{
		m_Target = target;
	}

	public void MatchPositionEvent()
	{
		if (m_Target == null)
			return;
		
		if (m_RectTransform == null) 
		{
			m_RectTransform = transform as RectTransform;
		}

		m_RectTransform.position = m_Target.position;
	}

	public void MatchSizeEvent()
	{
		if (m_Target == null)
			return;
			
		if (m_RectTransform == null) 
		{
			m_RectTransform = transform as RectTransform;
		}
		
		// Width and height have separate flags, so one axis can keep its own size.
		if(m_MatchSizeWidth)
		{
			m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_Target.rect.width + m_AddedSize.x);
		}
		if(m_MatchSizeHeight)
		{
			m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_Target.rect.height + m_AddedSize.y);
		}
	}

	public void MatchScaleEvent()
	{
		if (m_Target == null)
			return;

		if (m_RectTransform == null)
		{
			m_RectTransform = transform as RectTransform;
		}

		m_RectTransform.localScale = m_Target.localScale;
	}

	private void ApplyMatchingValues()
	{
		if (m_MatchPosition)
			MatchPositionEvent();

		if (m_MatchSize)
			MatchSizeEvent();

		if (m_MatchScale)
			MatchScaleEvent();
	}

	private void OnEnable()
	{
		ApplyMatchingValues();	
	}

	/// <summary>
	/// LateUpdate runs after every Update, so target moves made this frame are picked up.
	/// </summary>
	private void LateUpdate()
	{
		ApplyMatchingValues();
	}
}
