using Newtonsoft.Json;
using System;
using System.Collections.Generic;

[Serializable]
public class GSBountyEvent : GSEvent<GSBountyEvent>
{
    public int worldGoalNumber;
    public int worldGoalItemID;

    /// <summary>
    /// Use this to limit the text on the pop ups, etc
    /// to the use of a goal with the following property.
    /// Otherwise ANY goal would suffice
    /// </summary>
    public string useOnlyProperty;

    public string belowTitleText;
    public string worldRewardIcon;
    public string worldRewardDescription;
    public string worldRequirementDescription;

    public string allBattlesCompleteMessage;

    public string worldRewardTooltipID;

    public string resourceName;

    /// <summary>
    /// Excluded from JSON and looked up on each access from the goal table by this event's ID.
    /// </summary>
    [JsonIgnore]
    public List<GSBountyEventGoal> goals
    {
        get { return GSBountyEventGoal.ByBountyEventID(id); }
    }
}
