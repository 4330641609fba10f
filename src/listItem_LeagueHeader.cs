/*
 * Shows a league banner, title and trophy range for a PvP tier, plus a countdown for the current
 * brawl. LeagueHeaderData carries a Brawl into a ScrollBox2 list. Setup from data or from a Brawl
 * stores the brawl, then fills the tier visuals through Setup(int). Update refreshes the countdown
 * every frame from the brawl's own seconds until end.
 */
using UnityEngine;
using Core;

public class LeagueHeaderData : ScrollBox2DataSource
{
	public System.Type ListItemType()
	{
		return typeof(listItem_LeagueHeader);
	}
	public Brawl brawl;
}


public class listItem_LeagueHeader : MonoBehaviour, ScrollBox2ListItem<LeagueHeaderData>
{
	public SpriteSwapper leagueHeader;
	public UnityEngine.UI.Text leagueTitle;
	public UnityEngine.UI.Text timeLeft;
	public UnityEngine.UI.Text trophyRange;
	
	Brawl brawl;
	long tournamentSecondsRemaining = long.MaxValue;
	

	public void Setup(LeagueHeaderData leagueHeaderData)
	{
		Setup(leagueHeaderData.brawl);
	}

	public void Setup(Brawl brawl)
	{
		this.brawl = brawl;

		Setup(this.brawl.tier);

		InitializeTournamentTimer();

	}

	/// <summary>
	/// Fills only the tier visuals and does not touch the brawl or timer, so it can be called alone
	/// for a bare league number.
	/// </summary>
	public void Setup(int league)
	{
		leagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(league));

		DB.PvpDB.pvpTier activeTier = DB.PvpDB.GetPVPTier(league);

		// An unknown tier shows the upper-cased no-league text and blanks the trophy range.
		if(activeTier == null)
		{
			LocUtil.AssignText(leagueTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_League_NoLeague.ToUpper());
			if(trophyRange != null)
			{
				trophyRange.text = Str.EMPTY;
			}
		}
		else
		{
			LocUtil.LocalizeAndAssignText(leagueTitle, I2.Loc.Localize.TermModification.ToUpper, "TXT_SCRIPTS_League_TierLeague", activeTier.localizedName);
			if (trophyRange != null)
			{
				// Tier ID 7 shows only its minimum, such as "3000+". Other tiers show "min - max".
				if (activeTier.ID == 7)
				{
					trophyRange.text = activeTier.minTrophy + "+";
				}
				else
				{
					trophyRange.text = activeTier.minTrophy + " - " + activeTier.maxTrophy;
				}
			}
		}
	}

	void Update()
	{
		UpdateTournamentTimer(Time.deltaTime);
	}

	public void InitializeTournamentTimer()
	{
		if (brawl != null)
		{
			tournamentSecondsRemaining = brawl.secondsUntilEnd;
		}

	}

	void UpdateTournamentTimer(float deltaTime)
	{
		// The timer is hidden when there is no brawl or the brawl's tier is 0.
		if (brawl == null  || brawl.tier == 0)
		{
			if(timeLeft != null)
				timeLeft.gameObject.SetActive(false);
			return;
		}

		timeLeft.gameObject.SetActive(true);

		// The remaining time is re-read each frame from the brawl, so the value set in
		// InitializeTournamentTimer is overwritten here.
		tournamentSecondsRemaining = brawl.secondsUntilEnd;

		// Label priority: season end while the big brawl is active, then brawl end when the tier
		// and users exist, otherwise next brawl start. A negative remaining time shows the
		// brawl-ended text.
		if (tournamentSecondsRemaining >= 0)
		{
			if (brawl != null && brawl.season != null && DB.PvpDB.GetPVPTier(brawl.tier) != null && brawl.users != null && brawl.season.BigBrawlIsActive())
			{
				timeLeft.text = string.Format("<color=#FFFFFFFF>" + LocUtil.Localize("TXT_UI_Pvp_SeasonEnds") + ":</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
			}
			else if (brawl != null && DB.PvpDB.GetPVPTier(brawl.tier) != null && brawl.users != null)
			{
				timeLeft.text = string.Format("<color=#FFFFFFFF>" + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEndsIn + ":</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
			}
			else
			{
				timeLeft.text = string.Format("<color=#FFFFFFFF>" + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Brawl_NextBrawlStartsIn + ":</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
			}
		}
		else
		{
			timeLeft.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEndedDescription;
		}
	}
}
