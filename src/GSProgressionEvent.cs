/*
 * Progression event data on top of the shared event texts: what the event counts, its resource art
 * and tooltips, daily action limits and hex colours. The colour properties convert the hex strings
 * on each read. Goals are gathered from the goal rows that reference this event. GetResourceSprite
 * picks the art shown for the counted resource.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

// An event in which the player's progress (items collected, xp, summons, kills ...) reaches
// personal goals, and the progress of all players together reaches shared goals.
[System.Serializable]
public class GSProgressionEvent : GSEvent<GSProgressionEvent>
{
	public enum ProgressionType
	{
		item = 0,
		xp,
		summon,
		bounty,
		pvp_kills,
		titan_raid,
	}

	public ProgressionType progressionType;
	/// <summary>
	/// For an item event, this is the ID of the counted item, which GetResourceSprite reads.
	/// </summary>
	public int progressionId;
	public string resourceName;
	public string resourceTooltipID;
	public string resourceSprite;
	public bool resourceSpritesFitInParent;
	public string belowTitleText;
	public string belowTitleTooltipID;
	public string sharedRewardTitle;
	public string sharedRewardTooltipID;
	public string actionButtonText;
	public bool actionButtonHasFX;
	public int dailyActionItemID;
	public int maxDailyActions;
	public string dailyActionsTooltipID;
	public string dailyActionsExceededTooltipID;
	public string dailyActionsAutoTooltipID;
	public string dailyActionsRemainingText;
	public string dailyActionsTimerText;
	public string titleBannerColor;
	public string personalProgressBarColor;
	public string sharedProgressBarColor;

	[JsonIgnore]
	public Color TitleBannerColor
	{
		// The hex string is converted on every read, not cached.
		get { return ColorConstants.FromHex(titleBannerColor); }
	}

	[JsonIgnore]
	public Color PersonalProgressBarColor
	{
		get { return ColorConstants.FromHex(personalProgressBarColor); }
	}

	[JsonIgnore]
	public Color SharedProgressBarColor
	{
		get { return ColorConstants.FromHex(sharedProgressBarColor); }
	}

	[JsonIgnore]
	public List<GSProgressionEventGoal> goals
	{
		get
		{
			List<GSProgressionEventGoal> found = new List<GSProgressionEventGoal>();
			if (GSStaticData<GSProgressionEventGoal>.data != null)
			{
				foreach (GSProgressionEventGoal goal in GSStaticData<GSProgressionEventGoal>.data.Values)
				{
					if (goal.progressionEventID == id)
					{
						found.Add(goal);
					}
				}
			}

			// Goals come back in ascending requiredCount, for example 10, 50, 200, as a new list
			// on every access.
			found.Sort((x, y) => x.requiredCount.CompareTo(y.requiredCount));
			return found;
		}
	}

	// The image of what the event counts: the item itself for an item event.
	public string GetResourceSprite()
	{
		if (progressionType == ProgressionType.item)
		{
			GSItem item = DB.ItemDB.GetItem(progressionId);
			if (item != null)
			{
				return item.img;
			}
		}

		// Used when the event does not count an item, or when the item ID is unknown.
		return resourceSprite;
	}
}
