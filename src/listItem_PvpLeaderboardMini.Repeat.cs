/*
 * Compact leaderboard row that Setup fills from a LeaderboardUserData. It sets the current-user
 * glow, a background alternated by rank parity, a medal for ranks 1–3, the league icon for the
 * tier, and the level, name and trophy count. Start and Update are empty.
 */
using DB;
using static DB.PvpDB;
using I2.Loc;
using UnityEngine;

public partial class listItem_PvpLeaderboardMini : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserData>
{
    public void Setup(LeaderboardUserData data)
    {
        Setup(data.user, data.tier);
    }
    public void Setup(BrawlUser user, int tier)
    {
        this.user = user;
        currentPlayerGlow.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);
        // Odd ranks get the dark panel and even ranks the light one; for example, rank 3 uses
        // "Bg_RoundedPanel_Dark".
        background.SetSprite("Bg_RoundedPanel_" + (user.rank % 2 == 1 ? "Dark" : "Light"));
        // The banner is hidden outside ranks 1–3, where the switch below sets no sprite.
        rankBanner.gameObject.SetActive(user.rank >= 1 && user.rank <= 3);
        switch (user.rank)
        {
            case 1: rankBanner.SetSprite("Medal_Gold-1"); break;
            case 2: rankBanner.SetSprite("Medal_Silver-1"); break;
            case 3: rankBanner.SetSprite("Medal_Bronze-1"); break;
        }

        rank.text = user.rank + ".";
        leagueIcon.SetSprite(PvpDB.GetLeagueAccountIcon(tier));
        playerLevel.text = user.level.ToString();
        playerName.text = !string.IsNullOrEmpty(user.username) ? GameUtil.DecodeNonAsciiString(user.username) : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        elo.text = GameUtil.FormatNumber(user.trophies);
    }

    private void Start()
    {

    }

    private void Update()
    {

    }
}
