/*
 * Expands and collapses a list entry by resizing its rect transforms and showing or hiding extra
 * content, then asks any ScrollBox on this object or a parent to re-sort. The requested state is
 * kept in m_CurrentTargetState and the reached state in m_CurrentState, which stays inTransition
 * while SetStateRoutine runs. Awake closes the item instantly.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public partial class ExpandableListItem : MonoBehaviour
{
	private void Awake()
	{
		SetState(ExpandableListItem.MenuState.closed, true);
	}

    public bool IsOpen()
    {
        // An item counts as open as soon as opening is requested, before the animation finishes.
        return m_CurrentTargetState == MenuState.open || m_CurrentState == MenuState.open;
    }
    
    public virtual void ToggleState()
	{
		// While a transition is running, neither branch applies and only the sort happens.
		if( m_CurrentState == MenuState.closed )
		{
			m_CurrentTargetState = ExpandableListItem.MenuState.open;
            StopCoroutine("SetStateRoutine");
			StartCoroutine(SetStateRoutine(ExpandableListItem.MenuState.open, false));
		}
		else if( m_CurrentState == MenuState.open )
		{
			m_CurrentTargetState = ExpandableListItem.MenuState.closed;
            StopCoroutine("SetStateRoutine");
			StartCoroutine(SetStateRoutine(ExpandableListItem.MenuState.closed, false));
		}

		SortBox ();
	}

    public void SetState(MenuState m, bool instant)
    {
        m_CurrentTargetState = m;
        StopCoroutine("SetStateRoutine");
        // An inactive object cannot run coroutines, so only the target state is recorded and
        // m_CurrentState keeps its old value.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(SetStateRoutine(m, instant));

        SortBox();
    }

	private void SortBox()
	{
		if (GetComponentInParent<ScrollBox> () != null)
		{
			GetComponentInParent<ScrollBox> ().Sort (false);
		}
	}

    private IEnumerator SetStateRoutine(ExpandableListItem.MenuState m, bool instant)
    {
        // A request that arrives mid-transition ends here without changing sizes, so the earlier
        // transition finishes as it started.
        if (m_CurrentState == ExpandableListItem.MenuState.inTransition)
        {
            yield break;
        }

        m_CurrentState = ExpandableListItem.MenuState.inTransition;

        // When instant is set there is no yield below, so the whole routine, including the final
        // state change, runs inside StartCoroutine before SortBox is called.
        float secWait = instant ? 0.0f : 0.08f;

        switch (m)
        {
            case ExpandableListItem.MenuState.open:

                // m_RectBase jumps to the open size at once, while m_RectTrans is tweened over
                // 0.08 seconds.
                if (m_RectBase != null)
                    m_RectBase.sizeDelta = m_OpenPos;

                if (!instant)
                {
                    if (m_RectTrans != null)
                    {
                        m_RectTrans.DOSizeDelta(m_OpenPos, secWait).OnComplete(() =>
                        {
                            if (m_HiddenExpandContent)
                            {
                                m_HiddenExpandContent.SetActive(true);
                            }
                        });
                    }
                }
                else
                {
                    if (m_RectTrans != null)
                        m_RectTrans.sizeDelta = m_OpenPos;
                }

                // The extra content is shown immediately, not only when the tween completes.
                if (m_HiddenExpandContent)
                {
                    m_HiddenExpandContent.SetActive(true);
                }

                break;

            case ExpandableListItem.MenuState.closed:

                if (m_RectBase != null)
                    m_RectBase.sizeDelta = m_ClosedPos;

                if (!instant)
                {
                    if (m_RectTrans != null)
                    {
                        m_RectTrans.DOSizeDelta(m_ClosedPos, secWait).OnComplete(() =>
                        {
                            if (m_HiddenExpandContent)
                            {
                                m_HiddenExpandContent.SetActive(false);
                            }
                        });
                    }
                }
                else
                {
                    if (m_RectTrans != null)
                        m_RectTrans.sizeDelta = m_ClosedPos;
                }

                if (m_HiddenExpandContent)
                {
                    m_HiddenExpandContent.SetActive(false);
                }

                break;

            default:
                break;

        }

        if (secWait > 0.0f)
            yield return new WaitForSeconds(secWait);

        m_CurrentState = m;

        yield break;
    }
}
