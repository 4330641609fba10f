/*
 * Drives a league header row that shows a league banner, a localized title, a trophy range and a
 * live brawl countdown. Setup can start from a LeagueHeaderData, a Brawl or a bare league number.
 * Each overload narrows to the next, and the Brawl overload also stores the brawl for the timer.
 * Update then rewrites the timer label every frame from the stored brawl, so Setup with a Brawl
 * must run before any countdown appears.
 */
using UnityEngine;
using I2.Loc;

public partial class listItem_LeagueHeader : MonoBehaviour, ScrollBox2ListItem<LeagueHeaderData>
{
    public void Setup(LeagueHeaderData leagueHeaderData)
	{
		Setup(leagueHeaderData.brawl);
	}

	/// <summary>
	/// Stores the brawl before calling Setup(brawl.tier), because the per-frame timer reads this
	/// field to decide whether to show the countdown at all.
	/// </summary>
	public void Setup(Brawl brawl)
	{
		this.brawl = brawl;
		Setup(brawl.tier);
		InitializeTournamentTimer();
	}

	public void Setup(int league)
	{
		// The banner is set before the tier lookup, so it still appears when the league has no
		// tier and the "no league" title is shown.
		leagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(league));
		DB.PvpDB.pvpTier pvpTier = DB.PvpDB.GetPVPTier(league);
		if (pvpTier == null)
		{
			LocUtil.AssignText(leagueTitle, ScriptLocalization.TXT_SCRIPTS_League_NoLeague.ToUpper());
			if (trophyRange != null)
			{
				trophyRange.text = Core.Str.EMPTY;
			}
			return;
		}
		LocUtil.LocalizeAndAssignText(leagueTitle, Localize.TermModification.ToUpper, "TXT_SCRIPTS_League_TierLeague", pvpTier.localizedName);
		if (trophyRange != null)
		{
			// The tier whose ID is 7 has no upper bound shown, for example "5000+". Every other
			// tier shows both ends, for example "1000 - 1999".
			if (pvpTier.ID == 7)
			{
				trophyRange.text = pvpTier.minTrophy + "+";
			}
			else
			{
				trophyRange.text = pvpTier.minTrophy + " - " + pvpTier.maxTrophy;
			}
		}
	}

    #region timer methods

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
        // A missing brawl or a tier of 0 hides the timer label and skips all text formatting.
        if (brawl == null || brawl.tier == 0)
        {
            if (timeLeft != null)
            {
                timeLeft.gameObject.SetActive(false);
            }
            return;
        }

        timeLeft.gameObject.SetActive(true);

        // The remaining time is read again from brawl.secondsUntilEnd on every frame, so the value
        // set in InitializeTournamentTimer is replaced on the first Update.
        tournamentSecondsRemaining = brawl.secondsUntilEnd;


        //If time is valid.
        if (tournamentSecondsRemaining >= 0)
        {
            // Picks the label by priority. An active big brawl in the season shows "season ends".
            // Otherwise a known tier with users shows "brawl ends in", and anything else shows
            // "next brawl starts in".
            if (brawl != null && brawl.season != null && DB.PvpDB.GetPVPTier(brawl.tier) != null && brawl.users != null && brawl.season.BigBrawlIsActive())
            {
                timeLeft.text = string.Format("<color=#FFFFFFFF>" + LocUtil.Localize("TXT_UI_Pvp_SeasonEnds") + ":</color> {0}",
                    TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
            }
            else if (brawl != null && DB.PvpDB.GetPVPTier(brawl.tier) != null && brawl.users != null)
            {
                timeLeft.text = string.Format("<color=#FFFFFFFF>" + ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEndsIn + ":</color> {0}",
                    TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
            }
            else
            {
                timeLeft.text = string.Format("<color=#FFFFFFFF>" + ScriptLocalization.TXT_SCRIPTS_Brawl_NextBrawlStartsIn + ":</color> {0}",
                    TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
            }
        }
        else
        {
            // A negative remaining time replaces the countdown with the ended description.
            timeLeft.text = ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEndedDescription;
        }
    }
    #endregion
}
