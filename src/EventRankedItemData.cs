/*
 * Carries one event leaderboard row, holding a user or a guild entry, for a scroll list that draws
 * it with listItem_EventLeaderboard.
 */
using UnityEngine;
using UnityEngine.UI;


using ServerObjects;
using UnityEngine.Serialization;
using I2.Loc;

[System.Serializable]
public class EventRankedItemData : ScrollBox2DataSource
{
    public LeaderboardUser user;
    public LeaderboardGuild guild;
    public string eventID = string.Empty;
    public bool showRewards = true;

    /// <summary>
    /// The user's index is used when user is set; otherwise guild must be non-null.
    /// </summary>
    public int index
    {
        get
        {
            return ((user != null) ? user.index : guild.index);
        }
    }

    public System.Type ListItemType()
    {
        return typeof(listItem_EventLeaderboard);
    }
}
