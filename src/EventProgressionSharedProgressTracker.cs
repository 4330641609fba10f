/*
 * Drives the shared guild-progress panel. Setup reads the join-cooldown property and the player's
 * guild join time, shows either the guild or the no-guild objects, then fills the goal counter and
 * slider. While rewards can't be collected, Update rechecks collectability whenever the time
 * elapsed since joining changes. It then redraws the slider, which shows a countdown on a grey
 * fill until the cooldown passes and an earned/needed count in the event's shared colour after
 * that. The buttons open the info tooltip, the next shared reward tooltip through the parent menu,
 * or the guild screen when the player's level allows it. Update relies on fields that Setup fills.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class EventProgressionSharedProgressTracker : MonoBehaviour
{
	private void Awake()
	{
		m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
		m_NextRewardButton.onClick.AddListener(OnNextRewardButtonClicked);
		m_JoinGuildButton.onClick.AddListener(OnJoinGuildButtonClicked);
	}

	private void Update()
	{
		// Check some things if the previous check for collectability was false.
		if (!m_CanCollectRewards)
		{
			Int64 currentTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
			// With no matching guild member the join time is Int64.MaxValue, so this difference is
			// hugely negative and collectability stays false.
			Int64 timeSinceJoinedGuild = currentTimestamp - m_JoinedGuildTimestamp;

			if (m_LastTimeSinceJoin != timeSinceJoinedGuild)
			{
				// Track the last time since joining, so we don't have to run this every frame.
				m_LastTimeSinceJoin = timeSinceJoinedGuild;
				// Once this becomes true Update stops checking, and the redraw below switches the
				// slider to the count display.
				m_CanCollectRewards = GetCanCollectRewards();
				UpdateSliderTextAndColor();
			}
		}
	}

	public void Setup(ProgressionEvent progressionEvent)
	{
		m_Event = progressionEvent;

		// Setup some static display values.
		m_MinTimeSinceGuildJoin = GSProperties.ByIdAsInt("minimum guild seconds for shared progression event goal collect");
		// This must be read before GetCanCollectRewards, which subtracts it from the current time.
		m_JoinedGuildTimestamp = GetGuildJoinedTimestamp();
		m_CanCollectRewards = GetCanCollectRewards();

		m_SharedRewardTitleText.text = LocUtil.Localize(m_Event.sharedRewardTitle);
		m_ResourceNameText.text = LocUtil.Localize(m_Event.resourceName);

		// Cached before UpdateDisplay, because the slider redraw recolours this fill image.
		m_SliderFillImage = m_TargetSlider.fillRect.GetComponent<Image>();

		SetupGuildObjects();
		UpdateDisplay();
	}

	public RectTransform GetTooltipButtonTransform()
	{
		return m_NextRewardButton.GetComponent<RectTransform>();
	}

	public void UpdateDisplay()
	{
		SetupGoalProgressText();
		SetupSlider();
	}

	private Int64 GetGuildJoinedTimestamp()
	{
		// Any missing link in guild, guild info or member list, or no member with the current
		// user's ID, falls through to Int64.MaxValue.
		if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null
			&& BlitzHelper.currentUser.guild.guildInfo.guildMembers != null)
		{
			var guildMember = BlitzHelper.currentUser.guild.guildInfo.guildMembers.Find((member) =>
			{
				if (member.userID == BlitzHelper.currentUser.ID)
				{
					return true;
				}

				return false;
			});

			if (guildMember != null)
			{
				return guildMember.joinedTimestamp;
			}
		}

		// Set to max if valid guild information couldn't be found.
		return Int64.MaxValue;
	}

	private bool GetCanCollectRewards()
	{
		// A guildId of 0 means the player has no guild.
		bool inGuild = (BlitzHelper.currentUser.guildId != 0);

		if (inGuild)
		{
			Int64 currentTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
			Int64 timeSinceJoinedGuild = currentTimestamp - m_JoinedGuildTimestamp;

			// Example: joined at 1000, threshold 3600, now 4000 gives 3000 elapsed, so false; from
			// 4600 on it is true.
			if (timeSinceJoinedGuild >= m_MinTimeSinceGuildJoin)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		return false;
	}

	private void SetupGoalProgressText()
	{
		int totalGoalCount = m_Event.GetNumberOfSharedGoals();
		int uncollectedGoalCount = m_Event.GetNumberOfUncollectedSharedGoals();
		int completedGoalCount = m_Event.GetNumberOfCompletedSharedGoals();
		// Shows the number of the goal being worked on or waiting to be collected, capped at the
		// total. Example: 5 goals, 3 completed, 1 of them uncollected gives 3 - 1 + 1 = 3, shown
		// as "3/5"; all 5 completed and collected gives 6, capped to "5/5".
		int goalCompletionCount = Mathf.Min(completedGoalCount - uncollectedGoalCount + 1, totalGoalCount);

		m_GoalProgressText.text = string.Format("{0}/{1}", goalCompletionCount, totalGoalCount);
	}

	private void SetupSlider()
	{
		bool inGuild = (BlitzHelper.currentUser.guildId != 0);

		// Outside a guild both counts are 0, which leaves the slider empty.
		long nextGoalCount = inGuild ? m_Event.GetNextSharedGoalRequiredCount() : 0;
		long displayedResourceCount = inGuild ? (long)Mathf.Min(m_Event.sharedProgress, nextGoalCount) : 0;

		// The Min above keeps this at 1 or below. Example: 250 earned toward a 400 goal gives
		// 0.625, and a goal count of 0 gives 0 instead of a division by zero.
		m_TargetSlider.value = nextGoalCount > 0.0f ? (float)displayedResourceCount / nextGoalCount : 0.0f;

		UpdateSliderTextAndColor();
	}

	private void UpdateSliderTextAndColor()
	{
		bool inGuild = (BlitzHelper.currentUser.guildId != 0);

		// Only a guild member past the cooldown sees earned/needed; everyone else, including
		// players without a guild, sees the cooldown text on a grey fill.
		if (inGuild && m_CanCollectRewards)
		{
			long nextGoalCount = inGuild ? m_Event.GetNextSharedGoalRequiredCount() : 0;
			long displayedResourceCount = inGuild ? (long)Mathf.Min(m_Event.sharedProgress, nextGoalCount) : 0;

			m_ResourceEarnedText.text = string.Format("{0}/{1}", displayedResourceCount, nextGoalCount);
			m_SliderFillImage.color = m_Event.SharedProgressBarColor;
		}
		else
		{
			Int64 currentTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
			Int64 timeSinceJoinedGuild = currentTimestamp - m_JoinedGuildTimestamp;
			// Time left in the cooldown is the threshold minus the elapsed time. Example:
			// threshold 3600 and elapsed 3000 leave 600.
			long timeSinceTargetLong = m_MinTimeSinceGuildJoin - timeSinceJoinedGuild;
			int timeSinceTargetInt = (int)timeSinceTargetLong;

			string timeString = TimeStringConverter.SecToString(timeSinceTargetInt, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
			string cooldownText = LocUtil.Localize("Data_GSProgressionEventGoal_tooltip_DiceXP2018_GuildJoinCooldown", timeString);
			m_ResourceEarnedText.text = cooldownText;

			if (m_SliderFillImage != null)
			{
				m_SliderFillImage.color = Color.grey;
			}
		}
	}

	private void SetupGuildObjects()
	{
		bool inGuild = (BlitzHelper.currentUser.guildId != 0);

		// Null entries in either object list are skipped.
		foreach (GameObject inGuildObject in m_InGuildObjects)
		{
			if (inGuildObject != null)
			{
				inGuildObject.SetActive(inGuild);
			}
		}

		foreach (GameObject notInGuildObject in m_NotInGuildObjects)
		{
			if (notInGuildObject != null)
			{
				notInGuildObject.SetActive(!inGuild);
			}
		}
	}

	private void OnInfoButtonClicked()
	{
		Tooltip.Get().OpenTooltip(m_Event.sharedRewardTooltipID);
	}

	private void OnNextRewardButtonClicked()
	{
		GSProgressionEventGoal nextSharedGoal = m_Event.GetTargetSharedGoal();

		// With no target shared goal the button does nothing.
		if (nextSharedGoal != null)
		{
			RectTransform buttonTransform = m_NextRewardButton.transform as RectTransform;
			// The parent menu_EventProgression shows the tooltip for that goal ID, anchored to
			// this button.
			GetComponentInParent<menu_EventProgression>().ShowRewardTooltip(nextSharedGoal.id, buttonTransform);
		}
	}

	private void OnJoinGuildButtonClicked()
	{
		int guildLevelRequirement = GSLevelUnlock.ByFeature("guild");

		// Below the guild unlock level, a tooltip stating the required level opens instead of the
		// guild screen.
		if (BlitzHelper.currentUser.GetLevel() >= guildLevelRequirement)
		{
			// The progression menu is closed before the guild screen opens.
			GetComponentInParent<menu_EventProgression>().CloseMenu();
			VillageManager.Instance.ButtonGuilds();
		}
		else
		{
			GSTooltip tooltip = new GSTooltip();
			tooltip.localizedHeaderText = I2.Loc.ScriptLocalization.Data_GSTooltip_headerText_UnlockGuild;
			tooltip.localizedInfoText = string.Format(I2.Loc.ScriptLocalization.Data_GSTooltip_infoText_UnlockGuild, guildLevelRequirement);
			Tooltip.Get().OpenTooltip(tooltip);
		}
	}
}
