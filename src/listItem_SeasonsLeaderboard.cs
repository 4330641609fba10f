/*
 * Leaderboard rows for the season rankings in a ScrollBox2 list. SeasonRankedItemData wraps one
 * BrawlUser, uses its rank as the index and names listItem_SeasonsLeaderboard as the row type that
 * displays it. Setup fills the row from that user: name, avatar, guild, trophies, rank medals and
 * row shading, with the current user marked by a separate background and avatar setup. The avatar
 * is created on the first Setup and reused afterwards, and the profile button reads the stored
 * user.
 */
using System;
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class SeasonRankedItemData : ScrollBox2DataSource
{
    public BrawlUser user;
    public bool showRewards = true;

    /// <summary>
    /// Index equals the user's rank, so position in the list follows rank.
    /// </summary>
    public int index
    {
        get
        {
            return user.rank;
        }
    }

    public Type ListItemType()
    {
        return typeof(listItem_SeasonsLeaderboard);
    }
}

public class listItem_SeasonsLeaderboard : MonoBehaviour, ScrollBox2ListItem<SeasonRankedItemData>
{
    /// <summary>
    /// FormerlySerializedAs lets inspector data stored under the listed name load into this field.
    /// </summary>
    [FormerlySerializedAs("rankingText")] [SerializeField]
    private Text m_RankingText;
    [FormerlySerializedAs("txtRankingChange")] [SerializeField]
    private Text m_RankingChangeText;
    [FormerlySerializedAs("username")] [SerializeField]
    private Text m_UsernameText;
    [SerializeField]
    private SpriteSwapper m_TrophyImage;
    [FormerlySerializedAs("trophyCount")] [SerializeField]
    private Text m_TrophyCountText;
    [SerializeField]
    private TooltipButton m_TrophyTooltip;
    [FormerlySerializedAs("rowBackground")] [SerializeField]
    private Image m_RowBackground;
    [FormerlySerializedAs("rankIconGold")] [SerializeField]
    private Image m_RankIconGold;
    [FormerlySerializedAs("rankIconSilver")] [SerializeField]
    private Image m_RankIconSilver;
    [FormerlySerializedAs("rankIconBronze")] [SerializeField]
    private Image m_RankIconBronze;
    [FormerlySerializedAs("playerBackground")] [SerializeField]
    private Image m_PlayerBackground;
    [FormerlySerializedAs("rankChangeArrowUp")] [SerializeField]
    private Image m_RankChangeArrowUp;
    [FormerlySerializedAs("rankChangeArrowDown")] [SerializeField]
    private Image m_RankChangeArrowDown;
    [FormerlySerializedAs("rankNoChange")] [SerializeField]
    private Image m_RankNoChange;
    [FormerlySerializedAs("userPvpTierIcon")] [SerializeField]
    private SpriteSwapper m_UserPvpTierIcon;
    [FormerlySerializedAs("trophyDeltaImage")] [SerializeField]
    private GameObject m_TrophyDeltaImage;

    [FormerlySerializedAs("rewardList")] [SerializeField]
    private Transform m_RewardList;

    [SerializeField]
    private SpriteSwapper m_GuildBanner;
    [SerializeField] private SpriteSwapper m_UserGuildBanner;
    [SerializeField]
    private Text m_GuildName;
    [SerializeField]
    private Text m_UserGuildName;
    [SerializeField]
    private Text m_GuildLevel;

    [SerializeField] private RectTransform m_PlayerAvatarParent;
    [FormerlySerializedAs("userIcon")] [SerializeField] private GameObject m_UserIcon;
    [FormerlySerializedAs("userInfo")] [SerializeField] private GameObject m_UserInfo;
    [FormerlySerializedAs("guildIcon")] [SerializeField] private GameObject m_GuildIcon;
    [FormerlySerializedAs("guildInfo")] [SerializeField] private GameObject m_GuildInfo;

    /// <summary>
    /// Last data and user given to Setup; an early return on a null user leaves both as they were.
    /// </summary>
    private SeasonRankedItemData m_SeasonRankedData;
    private BrawlUser m_User;
    private PlayerAvatar m_PlayerAvatar;

    public void Setup(SeasonRankedItemData data)
    {
        // A null user aborts before any field is touched, so the row keeps whatever it last
        // displayed.
        if (data.user == null)
        {
            Debug.LogWarning("No user found when setting up Season Leaderboard item.");
            return;
        }

        m_SeasonRankedData = data;

        m_User = data.user;
        var username = m_User.username;
        if (string.IsNullOrEmpty(username))
        {
            username = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        }

        // Created once per row and reused, since Setup can run again on the same row with
        // different data.
        if (m_PlayerAvatar == null)
        {
            m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
        }

        m_UserIcon.SetActive(true);
        m_UserInfo.SetActive(true);
        m_UsernameText.text = GameUtil.DecodeNonAsciiString(username);

        // The current user gets the local avatar setup; everyone else is built from their stored
        // avatar ID, level and VIP points.
        if (m_User.userID == BlitzHelper.currentUser.ID)
        {
            m_PlayerAvatar.SetupForLocalUser(true, ButtonShowPlayerProfile);
        }
        else
        {
            m_PlayerAvatar.SetupForRemoteUser(m_User.avatarId, m_User.level, m_User.vipPoints,
                86, ButtonShowPlayerProfile);
        }

        // Without a guild name, both the name and the banner fall back to no-guild values.
        m_UserGuildName.text = !string.IsNullOrEmpty(m_User.guildname) ? m_User.guildname : LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");

        if (!string.IsNullOrEmpty(m_User.guildname))
        {
            m_UserGuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(m_User.guildFlag));
        }
        else
        {
            m_UserGuildBanner.SetSprite("No_Guild_Icon");
        }

         m_TrophyCountText.text = GameUtil.FormatNumber(m_User.trophies);

        m_TrophyDeltaImage.SetActive(false);
        m_RankingText.text = string.Format("{0}", m_User.rank);

        var rank = m_User.rank;

        // Exactly one medal shows for ranks 1 to 3, and none for any other rank.
        m_RankIconGold.gameObject.SetActive(rank == 1);
        m_RankIconSilver.gameObject.SetActive(rank == 2);
        m_RankIconBronze.gameObject.SetActive(rank == 3);

        var isPlayerUser = m_User.userID == BlitzHelper.currentUser.ID;

        m_PlayerBackground.gameObject.SetActive(isPlayerUser);

        var r = m_User.rank;
        // color every other row
        if (r % 2 == 0 && !isPlayerUser)
        {
            m_RowBackground.color = new Color(255f, 255f, 255f, 0.65f);
        }
        else
        {
            m_RowBackground.color = Color.white;
        }

        // The LayoutElement sits on this object, so this activates the row itself.
        GetComponent<LayoutElement>().gameObject.SetActive(true);
    }

    /// <summary>
    /// Fill in the reward list with the reward for the given rank in the given season.
    /// </summary>
    /// <param name="rank"></param>
    /// <param name="seasonID"></param>
    private void FillRewardList(int rank, int seasonID)
    {
        //clear nested items for reusage
        for (int i = 0; i < m_RewardList.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same during the
            // loop and each index still refers to a live child.
            GameObject.Destroy(m_RewardList.GetChild(i).gameObject);
        }

        var seasonRewards = GSBigTournamentWeekReward.GetRewardsForSeason(seasonID);
        if (seasonRewards != null)
        {
            // Only a positive reward ID creates an entry, always with quantity 1.
            int itemReward = seasonRewards.GetRewardIDForRank(rank);
            if (itemReward > 0)
            {
                var item = DB.ItemDB.GetItem(itemReward);
                listItem_HorizontalReward.CreateRewardItems(item, 1, m_RewardList);
            }
        }
    }

    public void ButtonShowPlayerProfile()
    {
        // Guards against a click before any successful Setup.
        if (m_User != null)
        {
            VillageManager.Instance.OpenPlayerProfile(m_User.userID);
        }
    }
}
