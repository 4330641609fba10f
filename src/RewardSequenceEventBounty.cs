/*
 * Animates a tier progress bar from an initial to a final bounty count over SEQUENCE_DURATION
 * seconds. Initialize stores the counts, the current goal's target and the previous goal's target
 * as the bar's starting point, then draws the initial state. PlaySequence zooms the panel open and
 * sets the playing flag. Update advances the timer only while CheckForZoop reports false for the
 * panel, and any left mouse release zooms the panel closed.
 */
using DB;
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class RewardSequenceEventBounty : MonoBehaviour
{
	private static readonly float SEQUENCE_DURATION = 1f;

	[SerializeField] private Text m_HeaderText;
	[SerializeField] private Text m_RewardTierText;
	[SerializeField] private SpriteSwapper m_BountyIcon;
	[SerializeField] private Text m_ProgressText;
	[SerializeField] private Image m_ProgressBar;
	[SerializeField] private GameObject m_MainPanel;

	private bool m_Initialized;
	private bool m_PlayingSequence;
	private float m_Timer;
	private float m_GoalBounty;
	private float m_InitialBounty;
	private float m_FinalBounty;
	
	/// <summary>
	/// Stays 0 when no goal has the previous index, as for the first tier, so the bar then measures
	/// from zero.
	/// </summary>
	private float m_PreviousGoalBounty;

	public bool IsInitialized()
	{
		return m_Initialized;
	}

	public bool IsPlaying()
	{
		return m_PlayingSequence;
	}

	public void Initialize(BountyEvent bountyEvent, GSBountyEventGoal currentBountyEventGoal, int initialBounty, int finalBounty)
	{
		m_Initialized = true;
		LocUtil.LocalizeAndAssignText(m_HeaderText, bountyEvent.title);
		LocUtil.AssignText(m_RewardTierText, string.Format(ScriptLocalization.TXT_SCRIPTS_Event_TierReward.ToUpper(), currentBountyEventGoal.goalIndex));
		m_BountyIcon.SetSprite(bountyEvent.worldRewardIcon);
		m_GoalBounty = currentBountyEventGoal.killsRequired;
		m_InitialBounty = initialBounty;
		m_FinalBounty = finalBounty;
		var allGoals = GSBountyEventGoal.ByBountyEventID(bountyEvent.id);
		if (allGoals != null)
		{
			for (int i = 0; i < allGoals.Count; i++)
			{
				if (allGoals[i].goalIndex == currentBountyEventGoal.goalIndex - 1)
				{
					m_PreviousGoalBounty = allGoals[i].killsRequired;
					break;
				}
			}
		}
		// A delta of 0 draws the initial bounty.
		UpdateProgress(0f);
	}

	public void PlaySequence()
	{
		m_PlayingSequence = true;
		ZoopAnimation.StartZoop(m_MainPanel, true);
	}

	private void UpdateProgress(float delta)
	{
		float rewardX = Mathf.Lerp(m_InitialBounty, m_FinalBounty, delta);

		// The count is mapped into the span between the previous and current goal targets. With
		// previous 100, goal 200, initial 120, final 180 and delta 0.5, rewardX is 150, the
		// fraction is 0.5 and the fill is 0.525; the 0.05 floor keeps a sliver visible.
		delta = Mathf.Clamp01((rewardX - m_PreviousGoalBounty) / (m_GoalBounty - m_PreviousGoalBounty));
		m_ProgressBar.fillAmount = Mathf.Lerp(0.05f, 1f, delta);

		LocUtil.AssignText(m_ProgressText, GameUtil.FormatNumber(rewardX) + " / " + GameUtil.FormatNumber(m_GoalBounty));
	}

	private void Update()
	{
		if (Input.GetMouseButtonUp(0))
		{
			ZoopAnimation.StartZoop(m_MainPanel, false);
		}

		if (m_PlayingSequence && !ZoopAnimation.CheckForZoop(m_MainPanel))
		{
			m_Timer += Time.deltaTime;
			// The flag clears once the duration passes, but this frame still draws with the delta
			// clamped to 1, so the bar ends on the final value.
			if (m_Timer > SEQUENCE_DURATION)
			{
				m_PlayingSequence = false;
			}
			UpdateProgress(Mathf.Clamp01(m_Timer / SEQUENCE_DURATION));
		}
	}
}
