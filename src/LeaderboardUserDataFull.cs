/*
 * Carries a leaderboard user with its tier and index, and the scroll box renders it as
 * listItem_PvpLeaderboard.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LeaderboardUserDataFull:ScrollBox2DataSource
{
    public BrawlUser user;
    public int tier;
    public int index;

    public System.Type ListItemType()
    {
        return typeof(listItem_PvpLeaderboard);
    }
}
