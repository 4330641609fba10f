using System.Collections.Generic;
using Core;

public class DailyDungeonInfo
{
    public int weekday;
    public Dictionary<string, DailyDungeonProgress> progress;
}

/// <summary>
/// Times are compared with DBTimeHelper.GetCurrentDBTimestamp, so they use the same units.
/// </summary>
public class DailyDungeonProgress
{
    public string dayID = Str.EMPTY;
    public int floorIndex;
    public int battleIndex;
    public bool floorRewardAvailable;
    public long startTime;
    public long endTime;

    /// <summary>
    /// The end time sent to the server, 120 seconds before the end time
    /// so the player has time to fight the last battle.
    /// </summary>
    public long SafeEndTime { get { return endTime - 120; } }
}
