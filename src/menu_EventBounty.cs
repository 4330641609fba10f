/*
 * Main bounty event screen. Setup runs once: it fills the texts and art, then clones a
 * progress-bar segment and a reward marker for each goal, adds the world goal's progress, lays out
 * the track and opens the tooltip for the first checkpoint waiting to be claimed. Dismissing the
 * tooltip on a ready checkpoint sends the server claim. The reply opens the reward sequence screen
 * and marks the checkpoint collected, and when that screen finishes, the next pending checkpoint
 * opens, chaining through m_CheckpointsToCollect. OnEnable and OnDisable hide and restore the
 * village HUD bars.
 */
using System;
using Core.UI;
using DB;
using Core;
using ServerObjects;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class menu_EventBounty : GameMenu
{
	[SerializeField] private Text               m_HeaderText;
	[SerializeField] private Text               m_SubheaderText;
	[SerializeField] private Text               m_InfoText;
	[SerializeField] private SpriteSwapper      m_BackgroundImage;
	[SerializeField] private SpriteSwapper      m_BountyIcon;
	[SerializeField] private TooltipButton      m_InfoTooltipButton;
	[SerializeField] private TooltipButton      m_WorldRewardTooltipButton;
	[SerializeField] private UIPositionFromFillAmount m_CollectedBountyIndicator;
	[SerializeField] private Text				m_CollectedBountyLabel;
	[SerializeField] private Text				m_CollectedBountyText;
	[SerializeField] private EventBountyTooltip m_Tooltip;
	[SerializeField] private GameObject         m_DismissTooltipButton;
	[SerializeField] private GameObject			m_PersonalProgressBarSample;
	[SerializeField] private listitem_BountyReward m_PersonalRewardSample;
	[SerializeField] private listitem_BountyReward m_WorldReward;
	[SerializeField] private Image				m_WorldProgressBar;
	[SerializeField] private Text				m_WorldProgressText;

	private bool m_Setup;
	/// <summary>
	/// Pending claims, shown one at a time from index 0; entries are inserted at the front, so
	/// later goals and then the world goal come first.
	/// </summary>
	private System.Collections.Generic.List<listitem_BountyReward> m_CheckpointsToCollect = new System.Collections.Generic.List<listitem_BountyReward>();

	public void Setup(BountyEvent bountyEvent)
	{
		// A second call logs and stops, since running again would clone every segment and marker a
		// second time.
		if (m_Setup)
		{
			Debug.LogError("menu_EventBounty.Setup: Setup has been called twice.");
			return;
		}

		m_Setup = true;

		LocUtil.LocalizeAndAssignText(m_HeaderText, bountyEvent.title);
		LocUtil.LocalizeAndAssignText(m_SubheaderText, bountyEvent.belowTitleText);
		LocUtil.LocalizeAndAssignText(m_InfoText, bountyEvent.desc);
		LocUtil.LocalizeAndAssignText(m_CollectedBountyLabel, bountyEvent.resourceName);
		m_BackgroundImage.SetSprite(bountyEvent.mainBackgroundImage);
		m_BountyIcon.SetSprite(bountyEvent.worldRewardIcon);
		m_InfoTooltipButton.SetTooltip(bountyEvent.infoTooltipID);
		m_WorldRewardTooltipButton.SetTooltip(bountyEvent.worldRewardTooltipID);
		bountyEvent.MarkSeen();
		// The samples are templates only and stay hidden; their clones are placed under the same
		// parents.
		m_PersonalProgressBarSample.SetActive(false);
		m_PersonalRewardSample.gameObject.SetActive(false);

		var goals = GSBountyEventGoal.ByBountyEventID(bountyEvent.id);
		if (goals == null)
		{
			Debug.LogError("menu_BountyEvent.Setup: No goals found for bounty event with ID " + bountyEvent.id + ".");
		}
		else
		{
			// Holds the previous goal's target, so each segment measures only the kills inside its
			// own span.
			int goalStartKills = 0;
			for (int i = 0; i < goals.Count; i++)
			{
				var progress = BlitzHelper.currentUser.GetBountyEventGoalProgress(bountyEvent.id, goals[i].id);
				bool finalReward = i == goals.Count - 1;
				bool collected = false;
				bool readyForCollection = false;
				float progressBarFill = 0f;

				if (progress != null)
				{
					collected = progress.IsGoalRewardCollected();
					readyForCollection = !collected && progress.kills >= goals[i].killsRequired;

					// With targets 100 and 250 and 180 kills, segment 0 fills to 1 (clamped from
					// 1.8) and segment 1 fills to (180-100)/150, about 0.53.
					progressBarFill = Mathf.Clamp01((progress.kills - goalStartKills) / (float)(goals[i].killsRequired - goalStartKills));
				}

				goalStartKills = goals[i].killsRequired;

				var newProgressBar = Instantiate(m_PersonalProgressBarSample);
				newProgressBar.transform.SetParent(m_PersonalProgressBarSample.transform.parent, false);
				newProgressBar.SetActive(true);

				Image   img = newProgressBar.GetComponentInChildren<Image>(true);
				img.fillAmount = progressBarFill;

				// Later segments override earlier ones, so the indicator ends on the furthest
				// segment with any fill, falling back to the first; 180 kills puts it on segment
				// 1.
				if (i == 0 || progressBarFill > Core.Util.LOW_PRECISION_EPSILON)
				{
					m_CollectedBountyIndicator.m_Target = img;
					int kills = progress != null ? progress.kills : 0;
					LocUtil.AssignText(m_CollectedBountyText, "x" + kills);
				}

				var newGoal = Instantiate(m_PersonalRewardSample);
				newGoal.transform.SetParent(m_PersonalRewardSample.transform.parent, false);
				// Keeps the markers in goal order after the sample.
				newGoal.transform.SetAsLastSibling();
				newGoal.gameObject.SetActive(true);
				newGoal.InitializeBountyGoal(bountyEvent, goals[i], finalReward, readyForCollection, collected);
				if (readyForCollection)
				{
					// Goals run in ascending order, so if goals 0 and 1 are both ready the list
					// becomes [1, 0].
					m_CheckpointsToCollect.Insert(0, newGoal);
				}
			}
		}

		if (BlitzHelper.currentUser.bountyEventProgress != null && BlitzHelper.currentUser.bountyEventProgress.ContainsKey(bountyEvent.id))
		{
			bool collected = BlitzHelper.currentUser.bountyEventProgress[bountyEvent.id].IsWorldRewardCollected();
			// The world goal is ready once world kills reach the required kills and it is not yet
			// collected.
			bool readyForCollection = !collected && BlitzHelper.currentUser.bountyEventProgress[bountyEvent.id].worldKills >= BlitzHelper.currentUser.bountyEventProgress[bountyEvent.id].requiredKills;

			m_WorldProgressBar.fillAmount = Mathf.Clamp01(BlitzHelper.currentUser.bountyEventProgress[bountyEvent.id].worldKills / (float)BlitzHelper.currentUser.bountyEventProgress[bountyEvent.id].requiredKills);
			m_WorldProgressText.text = GameUtil.FormatNumber(BlitzHelper.currentUser.bountyEventProgress[bountyEvent.id].worldKills) + " / " + GameUtil.FormatNumber(BlitzHelper.currentUser.bountyEventProgress[bountyEvent.id].requiredKills);
			m_WorldReward.InitializeWorldGoal(bountyEvent, readyForCollection, collected);
			if (readyForCollection)
			{
				m_CheckpointsToCollect.Insert(0, m_WorldReward);
			}
		}
		else
		{
			Debug.LogError("menu_EventBounty.Setup: No progress for event with ID " + bountyEvent.id + ".");
			m_WorldProgressBar.fillAmount = 0f;
			m_WorldProgressText.text = "0 / 0";
		}

		// Layout is applied once, after every clone has been added.
		m_PersonalProgressBarSample.transform.parent.GetComponent<UILayout>().ApplyLayout();

		if (m_CheckpointsToCollect.Count > 0)
		{
			ButtonGoalReward(m_CheckpointsToCollect[0]);
		}
	}

	public void ButtonFight()
	{
		CloseMenu();

		VillageManager.Instance.ButtonMap();
	}

	public void ButtonDismissTooltip()
	{
		m_DismissTooltipButton.gameObject.SetActive(false);
		m_Tooltip.Close();

		// Only a ready checkpoint triggers a claim; otherwise dismissing just closes the tooltip.
		if (m_Tooltip.checkpoint.m_ReadyForColection)
		{
			// Input stays blocked from the send until the reward screen has opened.
			LoadingManager.Instance.EnableInputBlocker();
			Action<ServerObj_Response> collectedCompleted = resp =>
			{
				VillageManager.Instance.OpenMenuAsync<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, rewardSequenceScreen =>
				{
					LoadingManager.Instance.DisableInputBlocker();
					// Removed before the reward screen finishes, so its completion callback opens
					// the next pending checkpoint instead of this one.
					if (m_CheckpointsToCollect.Contains(m_Tooltip.checkpoint))
					{
						m_CheckpointsToCollect.Remove(m_Tooltip.checkpoint);
					}
					m_Tooltip.checkpoint.SetCollected();
					rewardSequenceScreen.Setup(resp, RewardSequenceScreen.Skintype.Corbie, () =>
					{
						if (m_CheckpointsToCollect.Count > 0)
						{
							ButtonGoalReward(m_CheckpointsToCollect[0]);
						}
					});
				});
			};

			// World and tier goals are claimed with different server messages, and each also
			// reports its own analytics event.
			if (m_Tooltip.checkpoint.m_WorldReward)
			{
				var bountyEvent = m_Tooltip.checkpoint.m_BountyEvent;
				ServerManager.Instance.SendMSG_eventCollectBountyEventWorldRewards(bountyEvent.id, collectedCompleted);
				AnalyticsManager.Instance.BountyWorldGoalCollected(bountyEvent);
			}
			else
			{
				var bountyEvent = m_Tooltip.checkpoint.m_BountyEvent;
				var bountyGoal = m_Tooltip.checkpoint.m_StaticBountyEventGoal;
				ServerManager.Instance.SendMSG_eventCollectBountyEventGoalRewards(bountyEvent.id, bountyGoal.id, collectedCompleted);

				AnalyticsManager.Instance.BountyGoalCollected(bountyEvent, bountyGoal);
			}
		}
	}

	public void ButtonGoalReward(listitem_BountyReward checkpoint)
	{
		m_DismissTooltipButton.gameObject.SetActive(true);
		m_Tooltip.Setup(checkpoint);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		VillageManager.Instance.SetBottomVisible(false);
		VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, false, false, false, false);

	}

	protected override void OnDisable()
	{
		// The instance may already be gone during teardown, so the HUD is restored only while it
		// exists.
		if (null != VillageManager.Instance)
		{
			VillageManager.Instance.SetBottomVisible(true);
			VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false, false, false);
		}
		base.OnDisable();
	}
}
