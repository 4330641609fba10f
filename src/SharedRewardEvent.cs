/// <summary>
/// Attaches a schedule to a static shared reward event and drives its badge. Visibility and count
/// come from the user's gMailAmounts entry for this event id, and a click in the main phase asks
/// the server to redeem the shared item. FromStatic builds the event by a JSON round trip of the
/// static record, and currentEvent asks GSSchedule for the event in its main phase.
/// </summary>
public class SharedRewardEvent : GSSharedRewardEvent, ISchedulable
{
	public GSSchedule schedule
	{
		get;
		set;
	}
	public static SharedRewardEvent currentEvent
	{
		get
		{
			return GSSchedule.GetPhase<SharedRewardEvent>(ScheduleState.MainPhase);
		}
	}

	public static SharedRewardEvent FromStatic(string id, GSSchedule schedule)
	{
		GSSharedRewardEvent gSSharedRewardEvent = GSStaticData<GSSharedRewardEvent>.ByID(id);
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(gSSharedRewardEvent);
		SharedRewardEvent sharedRewardEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<SharedRewardEvent>(json);
		sharedRewardEvent.schedule = schedule;
		return sharedRewardEvent;
	}

	public bool SeenToday
	{
		get
		{
			// The key is the literal prefix plus the event id. The property is true for one day
			// after MarkSeen stored the DB timestamp.
			int seen = BlitzPlayerPrefs.GetInt("SharedRewardEventSeen" + id, 0);
			return (DBTimeHelper.GetCurrentDBTimestamp() - seen) < DateUtil.SECONDS_DAY;
		}
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt("SharedRewardEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public void BadgeClicked()
	{
		// Only the main phase redeems; the pre and post phases ignore clicks.
		switch (schedule.state)
		{
		case ScheduleState.MainPhase:
			Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null);
			ServerManager.Instance.SendMSG_redeemGuildItem(shared_item_id, id, delegate(ServerObjects.ServerObj_Response resp)
			{
				if (resp.success)
				{
					Singleton<LoadingManager>.Instance.HideSmallLoad(null);
					// Zeroing the amount before the badge refresh makes BadgeVisible false and
					// NotificationCount 0, so the badge clears while the reward screen shows the
					// server response.
					BlitzHelper.currentUser.gMailAmounts[id] = 0;
					VillageManager.Instance.m_TrackingBadgeList.UpdateBadges();
					VillageManager.Instance.OpenMenuAsync<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate(RewardSequenceScreen menu)
					{
						menu.Setup(resp, RewardSequenceScreen.Skintype.TOC, null, null);
					});
				}
			});
			break;
		case ScheduleState.PrePhase:
			break;
		case ScheduleState.PostPhase:
			break;
		}
	}

	public bool BadgeVisible()
	{
		return BlitzHelper.currentUser.gMailAmounts.ContainsKey(id) && BlitzHelper.currentUser.gMailAmounts[id] > 0;
	}

	public int NotificationCount()
	{
		// A missing entry counts as zero. A positive count also raises an ActionAvailable alert on
		// every call, so this getter has a side effect besides returning the number.
		int pendingCount = BlitzHelper.currentUser.gMailAmounts.ContainsKey(id) ? BlitzHelper.currentUser.gMailAmounts[id] : 0;
		if (pendingCount > 0)
		{
			AlertManager.Notify(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, pendingCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.SharedRewardEvent);
		}
		return pendingCount;
	}

	string ISchedulable.Title
	{
		get
		{
			return this.Title;
		}
	}

	string ISchedulable.Desc
	{
		get
		{
			return this.Desc;
		}
	}

	string ISchedulable.MainBackgroundImage
	{
		get
		{
			return this.MainBackgroundImage;
		}
	}

	string ISchedulable.InfoTooltipID
	{
		get
		{
			return this.InfoTooltipID;
		}
	}

	public void CreatePhaseMessage()
	{
		// no phase message for Shared Reward Events
	}
}
