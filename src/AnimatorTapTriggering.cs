/*
 * Plays a random one-off animation on a child battle character when the player taps its collider,
 * and keeps automatic idle breaks off while enabled. Update counts a press as a tap only if it is
 * released within 5% of the screen width of where it started and before the click duration runs
 * out. The release point is raycast against the child collider, and TriggerBreak then fires a
 * trigger only if the character is in one of two idle states.
 */
using UnityEngine;
using Core.UI;

public partial class AnimatorTapTriggering : MonoBehaviour
{
	private static readonly int[] TRIGGERS = new int[]
	{
		Animator.StringToHash("idleBreak"),
        BattleChar.ANIMATOR_TRIGGER_GETHIT,
		BattleChar.ANIMATOR_TRIGGER_GETBUFF,
		BattleChar.ANIMATOR_TRIGGER_ACTION
	};
	private static readonly float MAX_TAP_MOVEMENT = 0.05f;
	
	private void TriggerBreak()
	{
		BattleChar character = GetComponentInChildren<BattleChar>();
		bool isIdle = character != null && (character.GetAnimatorCurrentStateHash() == Animator.StringToHash("idle") || character.GetAnimatorCurrentStateHash() == Animator.StringToHash("Idle_Loop"));
		if (character == null || !isIdle) { return; }

		// Roll
		float ran = Random.Range(0f, 1f);
		for (int i = 0; i < TRIGGERS.Length; i++)
		{
            // Trigger here?
			float triggerProb = (i + 1f) / TRIGGERS.Length;
			if (ran < triggerProb)
			{
				// Fire trigger!
				if (TRIGGERS[i] == BattleChar.ANIMATOR_TRIGGER_ACTION)
				{
					// Special case for action - need an action num first.
					if (character.safeActionNum < 0) { continue; }
					character.SetAnimatorActionNum(character.safeActionNum);
				}
				character.SetAnimatorTriggerByHash(TRIGGERS[i]);
				return;
			}
		}
	}
	
	private void OnEnable()
	{
		if (m_Camera == null) { m_Camera = Camera.main; }
		// The flag is static and shared, so OnDisable must turn idle breaks back on.
		IdleBreak.s_IdleBreaksOff = true;
	}

	private void OnDisable()
	{
		IdleBreak.s_IdleBreaksOff = false;
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0) && !InterceptInputBehaviour.IgnoreInput(Input.mousePosition))
		{
			m_InTap = true;
			m_TapTimer = 0f;
			m_InitialTouchPosition = Input.mousePosition;
		}
		if (Input.GetMouseButtonUp(0) && m_InTap && Vector2.Distance(m_InitialTouchPosition, Input.mousePosition) < (MAX_TAP_MOVEMENT * Screen.width))
		{
			m_InTap = false;
			Collider collider = GetComponentInChildren<Collider>();
			RaycastHit hit;
			if (collider != null && m_Camera != null && collider.Raycast(m_Camera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity))
			{
				TriggerBreak();
			}
		}
		if (m_InTap)
		{
			m_TapTimer += Time.deltaTime;
			// A press held longer than the click duration stops counting as a tap.
			m_InTap = m_TapTimer < ButtonBehaviour.MAX_CLICK_DURATION;
		}
	}
}
