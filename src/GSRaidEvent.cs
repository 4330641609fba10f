/*
 * Static settings of a raid event as read from JSON: team and donated-hero limits, the phase
 * driver, tooltip ids, banner colours as hex strings and the text ids of its pre-phase and
 * main-phase screens. The [JsonIgnore] properties turn the stored strings into what the screens
 * use: colours through ColorConstants.FromHex and texts through LocUtil.Localize. Each is computed
 * again on every read and nothing is cached. Being ignored keeps them out of serialization, so
 * only the raw strings travel.
 */
using Newtonsoft.Json;
using UnityEngine;

// A guild raid on a titan: the guild's teams fight the titan through its phases.
[System.Serializable]
public class GSRaidEvent : GSEvent<GSRaidEvent>
{
	public int TeamsPerGuild;
	public int UserDonatedHeroes;
	/// <summary>
	/// Damage or Time, from GSRaidEventPhase.PhaseDriver.
	/// </summary>
	public GSRaidEventPhase.PhaseDriver PhaseDriver;
	public string TitanAffinity;
	public string TitanInfoTooltipID;
	public string FullTeamTooltipID;
	public string NotEnoughHeroesTooltipID;
	public string CantCollectSharedRewardsTooltipID;
	public int DailyActionItemID;
	public string titleBannerColor;
	public string timerBannerColor;
	public string prePhaseSelectTeamText;
	public string prePhaseNoHeroesSelectedText;
	public string prePhaseHeroesSelectedText;
	public string prePhaseEditTeamText;
	public string prePhaseActionButtonText;
	public string prePhaseActionButtonTeamSelectedText;
	public string mainPhaseActionButtonText;

	[JsonIgnore]
	public Color TitleBannerColor
	{
		// Parsed from the hex string on each read, so a changed titleBannerColor shows at once.
		get { return ColorConstants.FromHex(titleBannerColor); }
	}

	[JsonIgnore]
	public Color TimerBannerColor
	{
		get { return ColorConstants.FromHex(timerBannerColor); }
	}

	[JsonIgnore]
	public string LocalizedPrePhaseSelectTeamText
	{
		// Each Localized property passes its stored id to LocUtil.Localize anew on every read.
		get { return LocUtil.Localize(prePhaseSelectTeamText); }
	}

	[JsonIgnore]
	public string LocalizedPrePhaseNoHeroesSelectedText
	{
		get { return LocUtil.Localize(prePhaseNoHeroesSelectedText); }
	}

	[JsonIgnore]
	public string LocalizedPrePhaseHeroesSelectedtext
	{
		get { return LocUtil.Localize(prePhaseHeroesSelectedText); }
	}

	[JsonIgnore]
	public string LocalizedPrePhaseEditTeamText
	{
		get { return LocUtil.Localize(prePhaseEditTeamText); }
	}

	[JsonIgnore]
	public string LocalizedPrePhaseActionButtonText
	{
		get { return LocUtil.Localize(prePhaseActionButtonText); }
	}

	[JsonIgnore]
	public string LocalizedPrePhaseActionButtonTeamSelectedText
	{
		get { return LocUtil.Localize(prePhaseActionButtonTeamSelectedText); }
	}

	[JsonIgnore]
	public string LocalizedMainPhaseActionButtonText
	{
		get { return LocUtil.Localize(mainPhaseActionButtonText); }
	}
}
