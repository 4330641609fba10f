/*
 * Rebuilds a row of tracker badges under m_TrackingBadgeParent, up to a limit set by screen shape.
 * It first removes the existing badges. It then adds badges for valid scheduled items in priority
 * order, and for low-level users adds daily quest badges. Last, it may add a brawl badge that can
 * arrive later through a callback. Setup reruns on enable once SetReadyToTrack has been called, on
 * quest updates, and when scheduled events start or end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class TrackingBadgeListController : MonoBehaviour
{
	/// <summary>
	/// Subscriptions are paired with the removals in OnDisable. Setup is skipped here until
	/// SetReadyToTrack has run once.
	/// </summary>
	private void OnEnable()
	{
		QuestManager.onQuestsUpdated += QuestsUpdated;

		ScheduleManager.Instance.OnEventsStarted += OnEventsStarted;
		ScheduleManager.Instance.OnEventsEnded += OnEventsEnded;

		if (m_ReadyForTracking)
		{
			Setup();
		}
	}

	private void OnDisable()
	{
		QuestManager.onQuestsUpdated -= QuestsUpdated;

		ScheduleManager.Instance.OnEventsStarted -= OnEventsStarted;
		ScheduleManager.Instance.OnEventsEnded -= OnEventsEnded;
	}

	public void SetReadyToTrack()
	{
		m_ReadyForTracking = true;
		Setup();
	}

	void Setup()
	{
		if (m_TrackingBadgeParent != null)
		{
			// Every child of the parent is treated as a badge and destroyed, so a rebuild never
			// stacks onto old badges.
			foreach (Transform child in m_TrackingBadgeParent)
			{
				Destroy(child.gameObject);
			}
		}

		// During the tutorial the row is left empty, after the clearing above.
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}

		int currentBadges = 0;
		int maxBadges = 3;
		// Narrower screens get four badges: 1024x768 gives 1.33, below 1.4, so four; 1920x1080
		// gives 1.78, so three.
		float currentAspectRatio = (float)Screen.width / Screen.height;
		if (currentAspectRatio < 1.4f)
		{
			maxBadges = 4;
		}

		var schedulables = GSSchedule.GetSchedulablesForTrackerBadges();
		// OrderBy is ascending, so lower priority values get the earlier slots. Items with
		// showsHudBadge 1 pass this filter without a visibility check, which the loop below
		// supplies.
		schedulables = schedulables.Where(x => SchedulableIsValid(x))
			.OrderBy(x => x.schedule.priority).ToList();

		for (int i = 0; i < schedulables.Count && currentBadges < maxBadges; i++)
		{
			var schedulable = schedulables[i];

			if (!schedulable.BadgeVisible())
				continue;

			var badges = listItem_TrackerBadge.InstantiateAsSchedulable(m_TrackerBadgePrefab, schedulable);
			badges.transform.SetParent(m_TrackingBadgeParent);
			badges.transform.localScale = Vector3.one;
			var pos = badges.transform.localPosition;
			pos.z = 0.0f;
			badges.transform.localPosition = pos;
			currentBadges++;
		}

		if (currentBadges < maxBadges)
		{
			int maxLevelForDailies = GSProperties.ByIdAsInt("show daily goal badges until level");
			if (BlitzHelper.currentUser.GetLevel() <= maxLevelForDailies)
			{
				// Daily quests may take at most half the limit, rounded down: one of three slots,
				// or two of four.
				int dailyGoalMaxBadges = maxBadges / 2;
				for (int i = 0, dailyBadges = 0; i < BlitzHelper.currentUser.activeQuests.Length && (currentBadges < maxBadges && dailyBadges < dailyGoalMaxBadges); i++)
				{
					var activeQuest = BlitzHelper.currentUser.activeQuests[i];
					var questData = DB.QuestDB.GetDataForActiveQuest(activeQuest);

					// only add quests which are currently displayed
					int displayKey = questData.displayKey;
					// A displayKey of 0 means the quest is always shown; otherwise the user must
					// hold that key.
					if (displayKey != 0 && !BlitzHelper.currentUser.keys.ContainsKey(displayKey))
					{
						continue;
					}


					var badge = listItem_TrackerBadge.InstantiateAsQuestTracker(m_TrackerBadgePrefab, activeQuest);
					badge.transform.SetParent(m_TrackingBadgeParent);
					badge.transform.localScale = Vector3.one;
					currentBadges++;
					dailyBadges++;
				}
			}
		}

		// A brawl badge is only considered while there is room. m_GettingBrawl blocks a second
		// request while one is pending. A cached brawl is used at once.
		if (currentBadges < maxBadges && !m_GettingBrawl && BlitzHelper.currentUser.HasKey(13))
		{
			Brawl cache = BrawlManager.Instance.GetBrawlCache();
			if (cache != null)
			{
				TryAddBrawlBadge(cache);
			}
			else
			{
				m_GettingBrawl = true;
				BrawlManager.Instance.GetBrawl((Brawl result) => { TryAddBrawlBadge(result); });
			}
		}
	}

	private void TryAddBrawlBadge(Brawl brawl)
	{
		// The flag is cleared before the checks, so a null result still lets a later Setup ask
		// again. This badge is not counted toward maxBadges.
		m_GettingBrawl = false;

		if (brawl != null && brawl.season != null && brawl.season.BigBrawlIsActive())
		{
			var badge = listItem_TrackerBadge.InstantiateAsBrawlTracker(m_TrackerBadgePrefab, brawl);
			badge.transform.SetParent(m_TrackingBadgeParent);
			badge.transform.localScale = Vector3.one;
		}
	}

    public static bool SchedulableIsValid(ISchedulable x)
    {
        // showsHudBadge 1 is always valid, 2 only while the badge is visible, and any other value
        // is excluded.
        return x.schedule.showsHudBadge == 1 || (x.schedule.showsHudBadge == 2 && x.BadgeVisible());
    }

    public void UpdateBadges()
	{
		Setup();
	}

	private void QuestsUpdated(List<ActiveQuest> newQuests)
	{
		// The new quest list is ignored; the whole row is rebuilt.
		UpdateBadges();
	}

	private void OnEventsStarted(ISchedulable[] schedulables)
	{
		Setup();
	}

	private void OnEventsEnded(ISchedulable[] schedulables)
	{
		Setup();
	}
}
