/*
 * Wraps a static bounty event definition with a schedule and exposes per-user progress, a
 * once-a-day seen flag and badge handling for the schedule UI. FromStatic copies the static record
 * into a BountyEvent through a JSON round trip and attaches the schedule. The past, current and
 * future accessors ask GSSchedule for the event in each phase. releventEvent chooses among them
 * and caches the choice in two static fields until the cached event's schedule state changes.
 * Progress and kill counts read the current user's bountyEventProgress map, keyed by this event's
 * id.
 */
using System;
using System.Linq;
public class BountyEvent : GSBountyEvent, ISchedulable
{
	private static BountyEvent _relevantEvent;
	private static ScheduleState _relevantEventState;

	public GSSchedule schedule
	{
		get;
		set;
	}

	/// <summary>
	/// The static record is serialized and read back as a new BountyEvent, so setting the schedule
	/// here leaves the GSBountyEvent returned by ByID untouched.
	/// </summary>
	public static BountyEvent FromStatic(string id, GSSchedule schedule)
	{
		GSBountyEvent gsBountyEvent = GSStaticData<GSBountyEvent>.ByID(id);
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(gsBountyEvent);
		BountyEvent bountyEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<BountyEvent>(json);
		bountyEvent.schedule = schedule;
		return bountyEvent;
	}

	public static BountyEvent pastEvent
	{
		get
		{
			return GSSchedule.GetPhase<BountyEvent>(ScheduleState.PostPhase);
		}
	}
	public static BountyEvent currentEvent
	{
		get
		{
			return GSSchedule.GetPhase<BountyEvent>(ScheduleState.MainPhase);
		}
	}
	public static BountyEvent futureEvent
	{
		get
		{
			return GSSchedule.GetPhase<BountyEvent>(ScheduleState.PrePhase);
		}
	}
	public static BountyEvent releventEvent
	{
		get
		{
			// The choice is recomputed when nothing is cached or when the cached event's schedule
			// has moved to a different phase since it was chosen.
			if (BountyEvent._relevantEvent == null || BountyEvent._relevantEvent.schedule.state != BountyEvent._relevantEventState)
			{
				BountyEvent pastBountyEvent = BountyEvent.pastEvent;
				BountyEvent currentBountyEvent = BountyEvent.currentEvent;
				BountyEvent futureBountyEvent = BountyEvent.futureEvent;
				DateTime now = DBTimeHelper.GetCurrentDBDateTime();
				// A running event is returned at once, without comparing the other two.
				if (currentBountyEvent != null)
				{
					BountyEvent._relevantEvent = currentBountyEvent;
					return BountyEvent._relevantEvent;
				}
				// MaxValue stands for a missing event, so an absent side loses the comparison
				// below unless both are absent.
				TimeSpan sincePastEnd = TimeSpan.MaxValue;
				TimeSpan untilFutureStart = TimeSpan.MaxValue;
				if (pastBountyEvent != null)
				{
					sincePastEnd = now - pastBountyEvent.schedule.end;
				}
				if (futureBountyEvent != null)
				{
					untilFutureStart = futureBountyEvent.schedule.start - now;
				}
				// Example: a past event that ended 2 hours ago and a future one starting in 5
				// hours give 2h <= 5h, so the past event wins. Ties also go to the past event.
				// With neither event present, both spans are MaxValue and the result is null.
				if (sincePastEnd <= untilFutureStart)
				{
					BountyEvent._relevantEvent = pastBountyEvent;
				}
				else if (untilFutureStart < sincePastEnd)
				{
					BountyEvent._relevantEvent = futureBountyEvent;
				}
				if (BountyEvent._relevantEvent != null)
				{
					BountyEvent._relevantEventState = BountyEvent._relevantEvent.schedule.state;
				}
			}
			return BountyEvent._relevantEvent;
		}
	}

	private static readonly string BOUNTY_EVENT_SEEN_PREFKEY = "BountyEventSeen";
	/// <summary>
	/// The pref key is the prefix plus the event id, so each event keeps its own timestamp. The
	/// result is true for one day (DateUtil.SECONDS_DAY) after MarkSeen.
	/// </summary>
	public bool SeenToday()
	{
		int seenTime = BlitzPlayerPrefs.GetInt(BountyEvent.BOUNTY_EVENT_SEEN_PREFKEY + id, 0);
		return (DBTimeHelper.GetCurrentDBTimestamp() - seenTime) < DateUtil.SECONDS_DAY;
	}
	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(BountyEvent.BOUNTY_EVENT_SEEN_PREFKEY + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public BountyEventProgress progress
	{
		get
		{
			// Returns null when there is no user, no progress map, or no entry for this event id.
			if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.bountyEventProgress == null || !BlitzHelper.currentUser.bountyEventProgress.ContainsKey(id))
			{
				return null;
			}
			return BlitzHelper.currentUser.bountyEventProgress[id];
		}
	}

	public int kills
	{
		get
		{
			BountyEventProgress bountyEventProgress = progress;
			if (bountyEventProgress == null || bountyEventProgress.items == null || bountyEventProgress.items.Count<BountyEventGoalProgress>() <= 0)
			{
				return 0;
			}
			// The highest kills value among the goal items, not their sum; items with 3, 7 and 5
			// kills give 7.
			return (from x in bountyEventProgress.items
			select x.kills).Max();
		}
	}

	public int worldKills
	{
		get
		{
			BountyEventProgress bountyEventProgress = progress;
			if (bountyEventProgress == null)
			{
				return 0;
			}
			return bountyEventProgress.worldKills;
		}
	}

	public void BadgeClicked()
	{
		// Only the main phase opens the bounty menu, set up with this event; clicks in the pre and
		// post phases do nothing.
		switch (schedule.state)
		{
		case ScheduleState.MainPhase:
			VillageManager.Instance.OpenMenuAsync<menu_EventBounty>(VillageManager.MenuType.Menu_EventBounty, delegate(menu_EventBounty aMenu)
			{
				aMenu.Setup(this);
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
		return true;
	}

	public int NotificationCount()
	{
		return 0;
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
		// no phase message for Bounty Events
	}
}
