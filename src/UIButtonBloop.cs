/*
 * Animates a UI element's scale as a short press. A pointer down or a BloopEvent call shrinks the
 * target toward a fraction of its rest scale over 0.1 seconds of unscaled time. The scale stays
 * there while the pointer is held or RemainHeld is set, then eases back. Update moves the state
 * from bloop-in through hold to bloop-out, and queued callbacks run when bloop-out ends. With
 * RemainDepressed set, the rest scale combines the stored scale with m_DepressedScale, so the
 * button can stay pushed in between presses.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public class UIButtonBloop : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	static readonly float BLOOP_DURATION = 0.1f;
	static readonly float BLOOP_SCALE = 0.95f;
	/// <summary>
	/// Used when the linked Selectable is inactive or not interactable, giving a far smaller dip
	/// than the normal 0.95.
	/// </summary>
	static readonly float NOT_INTERACTABLE_BLOOP_SCALE = 0.995f;

	public Transform m_TransformToBloop;
	public Vector3 m_DepressedScale = Vector3.one;

	public Selectable m_InheritInteractableFrom;
	public float ignoreOnInstantiateTime;//Needed since the constant depress bloops and unbloopes screw with our animations

	/// <summary>
	/// Callbacks from BloopEvent(Action), run and removed once bloop-out finishes.
	/// </summary>
	List<Action> m_OnComplete = new List<Action>(10);

	bool m_Hold = false;
	bool m_BloopIn = false;
	bool m_BloopOut = false;
	float m_Timer = 0f;
	float m_BloopScale = 1f;
	bool m_RemainDepressed = false;
	/// <summary>
	/// Copied from m_RemainDepressed only when a bloop-out completes, so it reflects the rest scale
	/// actually shown.
	/// </summary>
	bool m_Depressed = false;
	bool m_RemainHeld = false;
	/// <summary>
	/// Rest scale captured at the start of a fresh bloop; every lerp in Update is built from it.
	/// </summary>
	Vector3 m_LocalScale = Vector3.one;

	public bool IsBlooping
	{
		get { return m_BloopIn || m_BloopOut; }
	}

	public bool RemainDepressed
	{
		get { return m_RemainDepressed; }
		set
		{
			// BloopEvent runs before the flag changes, so it still sees depressed mode and keeps
			// the stored rest scale. Bloop-out then eases to the undepressed scale.
			if(m_Depressed && !value && !IsBlooping)
			{
				BloopEvent();
			}
			m_RemainDepressed = value;
		}
	}

	public bool RemainHeld
	{
		get { return m_RemainHeld; }
		set { m_RemainHeld = value; }
	}

	public static void StopBlooping(GameObject gameObject)
	{
		UIButtonBloop bloop = gameObject.GetComponent<UIButtonBloop>();

		if(bloop == null)
		{
			return;
		}

		bloop.EndCurrentBloop();
	}

	/// <summary>
	/// Toggle the depressed status of the button
	/// </summary>
	public void ToggleDepressed()
	{
		// Skips the setter's bloop, so the new rest scale only shows during the next bloop or
		// hold.
		m_RemainDepressed = !m_RemainDepressed;
	}

	public void ReleaseHold()
	{
		RemainHeld = false;
		m_Hold = false;
	}

	public void BloopEvent(float scale)
	{
		// Presses are ignored while held or already shrinking; a press during bloop-out reverses
		// it instead of restarting.
		if(m_Hold || m_BloopIn)
		{
			return;
		}

		if(m_TransformToBloop == null)
		{
			m_TransformToBloop = transform;
		}

		// Stops other scale animations on the same object so they don't fight over localScale.
		BloopAnimation.StopBlooping(m_TransformToBloop.gameObject);

		ZoopAnimation.StopZooping(m_TransformToBloop.gameObject);

		if(m_BloopOut)
		{
			m_BloopOut = false;
			// Reverses from the current point: after 0.04 s of bloop-out, bloop-in resumes at 0.06
			// s, which is the same 40% back from the pressed scale.
			m_Timer = Mathf.Max(0f, BLOOP_DURATION - m_Timer);
		}
		else
		{
			if(!m_RemainDepressed)
			{
				// In depressed mode the transform is already scaled down, so the earlier rest
				// scale is kept.
				m_LocalScale = m_TransformToBloop.localScale;
			}

			m_Timer = 0f;
		}

		m_BloopIn = true;
		m_BloopScale = scale;
	}

	/// <param name="onComplete">Called when push animation returns to default scale.
	///<para>Note: This will be called on the frame that push ends.</para></param>
	public void BloopEvent(Action onComplete)
	{
		m_OnComplete.Add(onComplete);

		BloopEvent();
	}

	public void BloopEvent()
	{
		// A disabled or non-interactable linked Selectable still bloops, but only to 0.995.
		if((m_InheritInteractableFrom != null) && (!m_InheritInteractableFrom.isActiveAndEnabled || !m_InheritInteractableFrom.interactable))
		{
			BloopEvent(NOT_INTERACTABLE_BLOOP_SCALE);
		}
		else
		{
			BloopEvent(BLOOP_SCALE);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		//Ignore the first conseccutive taps
		if(ignoreOnInstantiateTime > 0)
		{
			return;
		}

		// m_Hold is set after BloopEvent because BloopEvent returns early while held.
		BloopEvent();
		m_Hold = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Leaving the element releases the hold even with the pointer still down, so bloop-out can
		// begin.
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
		//Decrement ignoring multiple taps
		if(ignoreOnInstantiateTime > 0)
		{
			ignoreOnInstantiateTime -= Time.deltaTime;
		}

		// Rest target: the captured scale, or that scale combined with m_DepressedScale in
		// depressed mode.
		Vector3 desiredScale = m_LocalScale;

		if(m_RemainDepressed)
		{
			desiredScale = Core.Util.Vector3Mul(m_LocalScale, m_DepressedScale);
		}

		if(m_BloopIn)
		{
			m_Timer += Time.unscaledDeltaTime;
			// Uses unscaled time so presses animate with Time.timeScale at 0; Lerp clamps t above
			// 1.
			m_TransformToBloop.localScale = Vector3.Lerp(desiredScale, m_LocalScale * m_BloopScale, m_Timer / BLOOP_DURATION);

			if(m_Timer > BLOOP_DURATION)
			{
				m_BloopIn = false;
				m_BloopOut = true;
				m_Timer = 0f;
			}
		}
		else if(m_Hold || m_RemainHeld)
		{
			m_TransformToBloop.localScale = desiredScale * m_BloopScale;
		}
		else if(m_BloopOut)
		{
			m_Timer += Time.unscaledDeltaTime;
			m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale * m_BloopScale, desiredScale, m_Timer / BLOOP_DURATION);

			if(m_Timer > BLOOP_DURATION)
			{
				m_Depressed = m_RemainDepressed;

				m_BloopOut = false;
				m_Timer = 0f;

				// Taking the count first means callbacks queued while this loop runs wait for the
				// next bloop; iterating a copy lets them add to the list.
				int completedCount = m_OnComplete.Count;
				foreach(var onComplete in m_OnComplete.GetRange(0, completedCount))
				{
					if(onComplete != null)
					{
						onComplete();
					}
				}
				m_OnComplete.RemoveRange(0, completedCount);
			}
		}
	}

	void EndCurrentBloop()
	{
		// Only acts mid-bloop, when m_TransformToBloop has been assigned and m_LocalScale is
		// current.
		if(!IsBlooping)
		{
			return;
		}

		m_BloopIn = false;
		m_BloopOut = false;
		m_Hold = false;
		m_TransformToBloop.localScale = m_LocalScale;
	}
}
