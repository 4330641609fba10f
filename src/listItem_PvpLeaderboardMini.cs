/*
 * Fills a compact leaderboard row from LeaderboardUserData: the local player's glow, a background
 * alternating by rank parity, a medal banner for ranks 1 to 3, a league icon from the tier, and
 * the level, name and trophies.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using I2.Loc;

/// <summary>
/// Data for a compact row; ListItemType names listItem_PvpLeaderboardMini as its display component.
/// </summary>
public class LeaderboardUserData : ScrollBox2DataSource
{    
    public BrawlUser user;
    public int tier;

    public Type ListItemType()
    {
        return typeof(listItem_PvpLeaderboardMini);
    }
}

public partial class listItem_PvpLeaderboardMini : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserData>
{
    public Image currentPlayerGlow;
    public SpriteSwapper background;
    public SpriteSwapper rankBanner;
    public Text rank;
    public SpriteSwapper leagueIcon;
    public Text playerLevel;
    public Text playerName;
    public Text elo;

    private BrawlUser user;

    public void Setup(LeaderboardUserData data)
    { 
        this.Setup(data.user, data.tier);
    }

    public void Setup(BrawlUser user, int tier)
    {
        this.user = user;
        currentPlayerGlow.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);


        // Odd ranks get the dark panel and even ranks the light one, e.g. rank 3 gives
        // Bg_RoundedPanel_Dark and rank 4 Bg_RoundedPanel_Light.
        this.background.SetSprite("Bg_RoundedPanel_" + (user.rank % 2 == 1 ? "Dark" : "Light"));
        
        // The banner is hidden outside ranks 1 to 3, so the switch needs no default case.
        this.rankBanner.gameObject.SetActive(user.rank >= 1 && user.rank <= 3);
        switch (user.rank)
        {
            case 1:
                this.rankBanner.SetSprite("Medal_Gold-1");
                break;
            case 2:
                this.rankBanner.SetSprite("Medal_Silver-1");
                break;
            case 3:
                this.rankBanner.SetSprite("Medal_Bronze-1");
                break;
        }
        this.rank.text = user.rank + ".";

        // The league icon comes from the tier argument, not from the trophy count.
        this.leagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountIcon(tier));

        this.playerLevel.text = user.level.ToString();

        string name = string.IsNullOrEmpty(user.username) ? ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(user.username);
        this.playerName.text = name;

        this.elo.text = GameUtil.FormatNumber(user.trophies);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
