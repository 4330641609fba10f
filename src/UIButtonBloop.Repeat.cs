/*
 * Gives a UI element a press-and-release "bloop". A pointer press or a BloopEvent call shrinks the
 * target transform toward a fraction of its rest scale. The element stays there while the pointer
 * is down or RemainHeld is set, then grows back. Update runs a two-phase state machine (m_BloopIn,
 * then m_BloopOut) on its own unscaled timer, so the bloop keeps playing while game time is
 * paused. m_LocalScale holds the rest scale captured when a bloop starts, and EndCurrentBloop and
 * OnDisable snap back to it. Callbacks passed to BloopEvent run once, when the bloop-out phase
 * finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using Core;
using System;
using System.Collections.Generic;

[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public partial class UIButtonBloop : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	/// <summary>
	/// Seconds for each phase, so a press-and-release without a hold lasts about twice this.
	/// </summary>
	static float BLOOP_DURATION = 0.1f;
	static float BLOOP_SCALE = 0.95f;
	/// <summary>
	/// Near-1 factor giving a barely visible response when the inherited Selectable is inactive or
	/// not interactable.
	/// </summary>
	static float NOT_INTERACTABLE_BLOOP_SCALE = 0.995f;
	private bool m_Hold = false;
	private bool m_BloopIn = false;
	private bool m_BloopOut = false;
	private bool m_RemainDepressed = false;
	private bool m_Depressed = false;
	private bool m_RemainHeld = false;
	private float m_Timer;
	/// <summary>
	/// Rest scale, captured at the start of a fresh bloop but not while RemainDepressed is set, so
	/// the depressed size is never taken as the rest size.
	/// </summary>
	private Vector3 m_LocalScale;
	private float m_BloopScale = BLOOP_SCALE;
	/// <summary>
	/// Queued completion callbacks; Update runs and removes only those present when a bloop-out
	/// ends.
	/// </summary>
	private List<Action> m_OnComplete = new List<Action>();

	public bool IsBlooping { get { return m_BloopIn || m_BloopOut; } }
	public bool RemainDepressed 
	{ 
		get { return m_RemainDepressed; }
		// Releasing a depressed button with no bloop running plays one bloop. Its bloop-out ends
		// at the undepressed scale, because m_RemainDepressed is already false when Update next
		// runs.
		set { 															
				if (m_Depressed && !value && !IsBlooping)
					BloopEvent();											// ensure final blooping state
				m_RemainDepressed = value; 
			}		
	}
	public bool RemainHeld { get { return m_RemainHeld; } set { m_RemainHeld = value; } }

	public static void StopBlooping(GameObject gameObject)
	{
		UIButtonBloop bloop = gameObject.GetComponent<UIButtonBloop>();
		if (bloop == null)
			return;

		bloop.EndCurrentBloop();
	}

	public void ToggleDepressed()
	{
		m_RemainDepressed = !m_RemainDepressed;
	}

	public void ReleaseHold()
	{
		RemainHeld = false;
		m_Hold = false;
	}

    public void BloopEvent(float scale)
    {
        // Ignored while the pointer holds the button or a bloop-in is running, so repeated presses
        // don't restart it.
        if (m_Hold || m_BloopIn) 
            return;
		
		if (m_TransformToBloop == null)
			m_TransformToBloop = this.transform;

		BloopAnimation.StopBlooping(m_TransformToBloop.gameObject);
		ZoopAnimation.StopZooping(m_TransformToBloop.gameObject);		// cancel any running scale tweens

        if (m_BloopOut)
        {	// we're already blooping out from a prior blooping in
			m_BloopOut = false;
			// A new press during bloop-out resumes bloop-in from the current size. For example,
			// 0.03 s into a 0.1 s bloop-out gives a timer of 0.07 s, and the lerp picks up 70% of
			// the way toward the bottom.
			m_Timer = Mathf.Max(0f, BLOOP_DURATION - m_Timer);			// reverse what's left of the bloop
        }
        else
        {
			// The rest scale is recaptured only when not depressed; otherwise the earlier capture
			// is kept.
			if (!m_RemainDepressed)
				m_LocalScale = m_TransformToBloop.localScale;
			m_Timer = 0f;
		}
		m_BloopIn = true;
		m_BloopScale = scale;
    }
	public void BloopEvent(Action onComplete)
	{
		m_OnComplete.Add(onComplete);
		BloopEvent();
	}

	public void BloopEvent()
	{
		// With no source Selectable the full bloop is used.
		if (m_InheritInteractableFrom == null || (m_InheritInteractableFrom.isActiveAndEnabled && m_InheritInteractableFrom.interactable))
			BloopEvent(BLOOP_SCALE);
		else
			BloopEvent(NOT_INTERACTABLE_BLOOP_SCALE);
	}

    public void OnPointerDown(PointerEventData eventData)
	{
		// Presses during the post-instantiate grace period are ignored; Update counts it down.
		if (ignoreOnInstantiateTime > 0)
			return;
		
		BloopEvent();
		// Set after BloopEvent, because BloopEvent returns early while m_Hold is true.
		m_Hold = true;
    }

	public void OnPointerExit(PointerEventData eventData)
	{
		m_Hold = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_Hold = false;
	}

	void OnDisable()
	{
		m_Hold = false;
		EndCurrentBloop();
	}

    void Update()
    {
		if (ignoreOnInstantiateTime > 0)
		{
			ignoreOnInstantiateTime -= Time.deltaTime;
		}
		
        // The resting target is the captured scale, multiplied component-wise by m_DepressedScale
        // while the button stays depressed.
        Vector3 depressedTransform = m_LocalScale;
		if (m_RemainDepressed)
			depressedTransform = m_LocalScale.Vector3Mul(m_DepressedScale);

        // Adjust scale of transform based on me being in the process of blooping
        if (m_BloopIn)
        {
			m_Timer += Time.unscaledDeltaTime;
            // Lerp clamps t, so overshooting BLOOP_DURATION on the last frame lands exactly on the
            // bottom scale.
            m_TransformToBloop.localScale = Vector3.Lerp(depressedTransform, m_LocalScale * m_BloopScale, m_Timer / BLOOP_DURATION);
            if (m_Timer > BLOOP_DURATION)
            {
                m_BloopIn = false;
                m_BloopOut = true;
                m_Timer = 0;
            }
        }
        else if (m_Hold || m_RemainHeld) 
        {
			m_TransformToBloop.localScale = depressedTransform * m_BloopScale;
        }
        else if (m_BloopOut)
        {
			m_Timer += Time.unscaledDeltaTime;
			m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale * m_BloopScale, depressedTransform, m_Timer / BLOOP_DURATION);
			if (m_Timer > BLOOP_DURATION)
            {
				// m_Depressed records whether the button settled depressed; the RemainDepressed
				// setter reads it.
				m_Depressed = m_RemainDepressed;
                m_BloopOut = false;
                m_Timer = 0;

				// Only callbacks queued before this point run and are removed. One added by a
				// callback waits for the next bloop, and iterating a copy keeps the loop valid
				// while the list grows.
				int completedCount = m_OnComplete.Count;
				foreach (Action onComplete in m_OnComplete.GetRange(0, completedCount))
				{
					if (onComplete != null)
						onComplete();
				}
				m_OnComplete.RemoveRange(0, completedCount);
            }
        }
    }

	/// <summary>
	/// Snaps back to the rest scale and drops the hold; queued callbacks stay in the list.
	/// </summary>
	private void EndCurrentBloop()
	{
		if (!IsBlooping)
			return;

		m_BloopIn = false;
		m_BloopOut = false;
		m_Hold = false;
		m_TransformToBloop.localScale = m_LocalScale;
	}
}
