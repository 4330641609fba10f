/*
 * Holds one team's row data for a raid event scroll list: the event, phase and units, a total
 * power computed once at construction, and a placement and qualification set later through
 * SetPlacement.
 */
using System;
using System.Collections.Generic;
using static GSRaidEventPhase;

public class RaidEventScrollBoxTeamData : ScrollBox2DataSource
{
    public RaidEventData EventData { get; private set; }
    public TitanPhase EventPhase { get; private set; }
    public int Placement { get; private set; }
    public bool QualifiedForEvent { get; private set; }
    public List<RaidEventUnitData> Units { get; private set; }
    public int TotalPower { get; private set; }
    /// <summary>
    /// Placement parity alternates row backgrounds: placement 2 gives the dark panel, 3 the light
    /// one.
    /// </summary>
    public string BackgroundSpriteName { get { return Placement % 2 == 0 ? "Bg_RoundedPanel_Dark" : "Bg_RoundedPanel_Light"; } }

    public RaidEventScrollBoxTeamData(RaidEventData eventData, TitanPhase phase, List<RaidEventUnitData> units)
    {
        EventData = eventData;
        EventPhase = phase;
        Units = units;
        TotalPower = CalculateTotalPower();
    }

    public Type ListItemType()
    {
        return typeof(listItem_RaidEventTeam);
    }

    public void SetPlacement(int placement, bool qualifiedForEvent)
    {
        Placement = placement;
        QualifiedForEvent = qualifiedForEvent;
    }

    //  Setup Functions
    public int GetUserID()
    {
        // All units in the team are for the same user, return the first one's user id.
        return Units != null && Units.Count > 0 ? Units[0].UserID : 0;
    }

    /// <summary>
    /// Sums each unit's float displayPower, then truncates: 10.6 and 20.7 give 31; Units must be
    /// non-null here.
    /// </summary>
    private int CalculateTotalPower()
    {
        float power = 0;
        for (int i = 0; i < Units.Count; ++i)
        {
            power += Units[i].ToCharacter().displayPower;
        }
        return (int)power;
    }
}
