/*
 * RewardEvent wraps static reward-event data as a schedulable event. FromStatic copies a static
 * GSRewardEvent by ID and attaches the given schedule, and currentEvent looks one up from the
 * schedule's main phase.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class RewardEvent : GSRewardEvent, ISchedulable
{
	public GSSchedule schedule { get; set; }

	public static RewardEvent currentEvent => GSSchedule.GetPhase<RewardEvent>(ScheduleState.MainPhase);

	/// <summary>
	/// The explicit ISchedulable members pass the base class values through unchanged.
	/// </summary>
	string ISchedulable.Title => base.Title;

	string ISchedulable.Desc => base.Desc;

	string ISchedulable.ActionButtonImage => base.ActionButtonImage;

	string ISchedulable.InfoTooltipID => base.InfoTooltipID;

	string ISchedulable.RulesTitleText => base.RulesTitleText;

	string ISchedulable.RulesTooltipHeaderText => base.RulesTooltipHeaderText;

	string ISchedulable.RulesTooltipInfoText => base.RulesTooltipInfoText;

	public static RewardEvent FromStatic(string id, GSSchedule schedule)
	{
		GSRewardEvent staticEvent = GSStaticData<GSRewardEvent>.ByID(id);
		// The JSON round trip builds a new RewardEvent holding the static record's serialized
		// fields, so setting schedule does not touch the static record.
		string json = JsonConvert.SerializeObject(staticEvent);
		RewardEvent rewardEvent = JsonConvert.DeserializeObject<RewardEvent>(json);
		rewardEvent.schedule = schedule;
		return rewardEvent;
	}

	public void BadgeClicked()
	{
	}

	public bool BadgeVisible()
	{
		return true;
	}

	public void UpdateNotifications()
	{
	}

	public void MarkSeen()
	{
	}

	public void CreatePhaseMessage()
	{
	}
}
[Serializable]
public class GSRewardEvent : GSEvent<GSRewardEvent>
{
	/// <summary>
	/// Excluded from JSON; the property recomputes its list from id on each access.
	/// </summary>
	[JsonIgnore]
	public List<GSRewardEventBattle> battles => GSRewardEventBattle.ByRewardEventID(id);
}
