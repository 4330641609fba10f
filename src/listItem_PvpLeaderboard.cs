/*
 * Renders rows of the PvP leaderboard. listItem_PvpLeaderboard fills a live row from
 * LeaderboardUserDataFull: name, trophies, rank medal, tier badge, avatar, guild, and a reward
 * strip whose source depends on the parent menu_PvpLeaderboard's State. listItem_PvpLeaderboardEnd
 * fills a similar row from LeaderboardUserDataEnd and always shows tournament rewards for the
 * row's tier. In both, the public Setup(data) stores the row index before calling the private
 * Setup, which reads it to pick the row colour. The reward fills schedule the old children of
 * rewardList for destruction before adding new reward objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using I2.Loc;

/// <summary>
/// Leaderboard row bound to LeaderboardUserDataFull; every visible element is rewritten on each
/// Setup, so the component can be reused for a different user.
/// </summary>
public class listItem_PvpLeaderboard : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataFull>
{
    [SerializeField] Text rankingText;
    [SerializeField] Text txtRankingChange;
    [SerializeField] Text username;   
    [SerializeField] Text trophyCount;
    [SerializeField] Image rowBackground;
    [SerializeField] Image rankIconGold;
    [SerializeField] Image rankIconSilver;
    [SerializeField] Image rankIconBronze;
    [SerializeField] Image playerBackground;
    [SerializeField] Image rankChangeArrowUp;
    [SerializeField] Image rankChangeArrowDown;
    [SerializeField] SpriteSwapper userPvpTierIcon;
    [SerializeField] GameObject trophyDeltaImage;    
    [SerializeField] Transform rewardList;
    [SerializeField] GameObject m_PlayerAvatarAnchor;
    [SerializeField] SpriteSwapper m_GuildIcon;
    [SerializeField] Text m_GuildName;

    /// <summary>
    /// Position of the row in the list, copied from the data by Setup(data); only its parity is
    /// used, to choose the row colour.
    /// </summary>
    private int index;
    private BrawlUser m_User;
    /// <summary>
    /// Tier from the data; AddHeroReward compares it with the keys of the weekly hero table.
    /// </summary>
    private int m_tier;
    /// <summary>
    /// Gates AddHeroReward: while false, the next call may prepend the weekly hero item, and that
    /// call sets it to true.
    /// </summary>
    private bool weeklyHeroRewardAdded = false;
    private PlayerAvatar m_PlayerAvatar;
    
    private void Setup(BrawlUser user, int tier)
    {
        // The avatar is created on the first Setup and reused on later calls, so a recycled row
        // does not stack avatars under the anchor.
        if (m_PlayerAvatar == null)
        {
            m_PlayerAvatar = PlayerAvatar.Instantiate(this.m_PlayerAvatarAnchor.transform);
        }

        m_User = user;
        m_tier = tier;

        // True only for the row of the logged-in user; it drives the highlight background and the
        // row colour below.
        bool isPlayer = (m_User.userID == BlitzHelper.currentUser.ID) ? true : false;

        // A null or empty username falls back to the localized unknown-user text before decoding.
        string name = string.IsNullOrEmpty(m_User.username) ? ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : m_User.username;
        username.text = GameUtil.DecodeNonAsciiString(name);

        trophyCount.text = GameUtil.FormatNumber(m_User.trophies);
        trophyDeltaImage.SetActive(false);

        
        rankingText.text = string.Format("{0}.", m_User.rank);
        
        // The badge is derived from the trophy count, not from the tier passed in.
        DB.PvpDB.pvpTier userTier = DB.PvpDB.GetPVPTierByTrophyCount(m_User.trophies);
        userPvpTierIcon.SetSprite(userTier.badge);

        // Arrows and change text are cleared first so a reused row never keeps the arrows of its
        // previous user.
        rankChangeArrowDown.gameObject.SetActive(false);
        rankChangeArrowUp.gameObject.SetActive(false);
        txtRankingChange.text = string.Empty;

        int rankChange = 0;
        if (rankChange != 0) { txtRankingChange.text = rankChange.ToString(); }
        if (rankChange > 0) { txtRankingChange.color = Color.green; rankChangeArrowUp.gameObject.SetActive(true); }
        else if (rankChange < 0) { txtRankingChange.color = Color.red; rankChangeArrowDown.gameObject.SetActive(true); }

        // At most one medal shows, and only for ranks 1 to 3; any other rank, including 0, hides
        // all three.
        rankIconGold.gameObject.SetActive(m_User.rank == 1);
        rankIconSilver.gameObject.SetActive(m_User.rank == 2);
        rankIconBronze.gameObject.SetActive(m_User.rank == 3);

        playerBackground.gameObject.SetActive(isPlayer);
        // Even indices that are not the local player get the tinted colour; odd rows and the
        // player's own row get white, e.g. index 4 for another user is tinted while index 5 is
        // white.
        if (index % 2 == 0 && !isPlayer)
            rowBackground.color = new Color(255,255,255,0.65f);
        else
            rowBackground.color = Color.white;


        // The reward strip follows the parent menu's State: "brawl" shows tournament rewards for
        // the tier, "world" shows rewards of the menu's current season, and any other State leaves
        // rewardList as it was.
        if(GetComponentInParent<menu_PvpLeaderboard>().State == "brawl")
        {
            FillRewardList(m_User.rank, tier);
        }
        else if(GetComponentInParent<menu_PvpLeaderboard>().State == "world")
        {
            int seasonID = GetComponentInParent<menu_PvpLeaderboard>().GetLeaderboardSeasonID();
            FillSeasonRewardList(m_User.rank, seasonID);
        }


        if (m_PlayerAvatar != null)
        {
            // The local user's avatar is set up from local data; other users' avatars are built
            // from the avatar ID, level and VIP points in the entry.
            if (m_User.userID == BlitzHelper.currentUser.ID)
            {
                m_PlayerAvatar.SetupForLocalUser(true);
            }
            else
            {
                m_PlayerAvatar.SetupForRemoteUser(m_User.avatarId, m_User.level, m_User.vipPoints, 0);
            }
        }

        if (m_GuildName != null)
        {
            // A null or empty guild name shows the localized no-guild text.
            if (!string.IsNullOrEmpty(m_User.guildname))
            {
                m_GuildName.text = m_User.guildname;
            }
            else
            {
                m_GuildName.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
            }
        }

        if (m_GuildIcon != null)
        {
            // A negative guildFlag shows the placeholder sprite; 0 and above are looked up through
            // VillageManager.
            if (m_User.guildFlag >= 0)
            {
                m_GuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(m_User.guildFlag));
            }
            else
            {
                m_GuildIcon.SetSprite("No_Guild_Icon");
            }
        }

    }

    /// <summary>
    /// Entry point for the list: index must be stored before the private Setup runs, because that
    /// method reads it for the row colour.
    /// </summary>
    public void Setup(LeaderboardUserDataFull data)
    {
        this.index = data.index;
        this.Setup(data.user, data.tier);
    }

    private void FillRewardList(int rank, int tier)
    {
        // Only a rank-1 row opens the hero slot: rank 1 sets false so the first AddHeroReward call
        // can prepend the hero, while rank 2 sets true so no call does.
        this.weeklyHeroRewardAdded = rank == 1 ? false : true; 

        // Unity's Destroy is deferred to the end of the frame, so childCount stays constant
        // through this loop and every old child is scheduled; the new rewards added below sit
        // beside them until then.
        for (var i = 0; i < rewardList.childCount; i++)
        {
            UnityEngine.GameObject.Destroy(rewardList.GetChild(i).gameObject);
        }

        List<DB.PvpDB.pvpTournyReward> rewards = DB.PvpDB.GetTournamentRewards(tier);
        if (rewards != null)
        {
            for (var i = 0; i < rewards.Count; i++)
            {
                var rankReward = rewards[i];
                // Bounds are inclusive and every matching entry contributes, so rank 5 collects
                // rewards from both an entry spanning 1 to 5 and one spanning 5 to 10 if both
                // exist.
                if (rank >= rankReward.rankMin && rank <= rankReward.rankMax)
                {
                    foreach (var reward in rankReward.rewards)
                    {
                        var rewItem = DB.ItemDB.GetItem(reward.itemID);
                        switch(rewItem.category)
                        {
                            // Category 2 items are expanded by FlattenPack, which is given
                            // AddHeroReward as a delegate; each resulting item is shown with
                            // quantity 1.
                            case 2:
                                {
                                    List<GSItem> flattened = DB.CraftingDB.FlattenPack(rewItem.ID, AddHeroReward);

                                    foreach (GSItem flat in flattened)
                                    {
                                        var rewObj = listItem_HorizontalReward.InstantiateAsItem(flat, 1);
                                        // SetParent with false keeps local values, so scale and
                                        // anchored position are reset explicitly to place the item
                                        // inside the strip.
                                        rewObj.transform.SetParent(rewardList, false);
                                        rewObj.transform.localScale = Vector3.one;

                                        RectTransform rt = rewObj.GetComponent<RectTransform>();
                                        rt.anchoredPosition = Vector2.zero;
                                    }
                                }
                                break;
                            default:
                                {
                                    // Items of any other category are shown once with the quantity
                                    // configured for the reward.
                                    var rewObj = listItem_HorizontalReward.InstantiateAsItem(rewItem, reward.quantity);
                                    rewObj.transform.SetParent(rewardList, false);           
                                    rewObj.transform.localScale = Vector3.one;

                                    RectTransform rt = rewObj.GetComponent<RectTransform>();
                                    rt.anchoredPosition = Vector2.zero;
                                }
                                break;
                        }  
                    }                    
                }
            }
        }
    }

    private void FillSeasonRewardList(int rank, int seasonID)
    {
        for (var i = 0; i < rewardList.childCount; i++)
        {
            UnityEngine.GameObject.Destroy(rewardList.GetChild(i).gameObject);
        }

        // A season gives at most one reward item for a rank; no season data or a reward ID of 0 or
        // below leaves the strip empty.
        GSBigTournamentWeekReward.SeasonRewards seasonRewards = GSBigTournamentWeekReward.GetRewardsForSeason(seasonID);
        if(seasonRewards != null)
        {
            int rewardID = seasonRewards.GetRewardIDForRank(rank);
            if(rewardID > 0)
            {
                GSItem rewItem = DB.ItemDB.GetItem(rewardID);
                listItem_HorizontalReward.CreateRewardItems(rewItem, 1, rewardList);
            }
        }
    }

    /// <summary>
    /// Returns the given item, preceded by the weekly hero item on the first call after
    /// FillRewardList opened the slot. The flag is set before the search, so even when no hero
    /// matches, later calls return the item alone.
    /// </summary>
    public List<GSItem> AddHeroReward(GSItem itemToCheck)
    {
        //if were not adding the hero reward then return a list with only the unaltered item
        if(weeklyHeroRewardAdded)
        {
            return new List<GSItem>(1)
            {
                itemToCheck
            };
        }

        weeklyHeroRewardAdded = true;

        // The hero table is read from the brawl cache; with no cache or a null item the item is
        // returned alone.
        var brawlCache = BrawlManager.Instance.GetBrawlCache();
        if (brawlCache != null && itemToCheck != null)
        {
            //go find the correct character id
            foreach (var rewardPair in brawlCache.parentResponse.weekHeroRewardIDs)
            {
                // The first entry whose key equals this row's tier and whose character ID isn't
                // empty supplies the hero.
                if (rewardPair.Value != Core.Str.EMPTY && this.m_tier == rewardPair.Key)
                {
                    GSCharacter characterReward = GSStaticData<GSCharacter>.ByID(rewardPair.Value);
                    GSItem heroRewardItem = DB.ItemDB.GetItem(characterReward.itemID);

                    // The hero item comes first, followed by the original item.
                    return new List<GSItem>(2)
                    {
                        heroRewardItem,
                        itemToCheck
                    };
                }
            }
        }

        return new List<GSItem>(1)
        {
            itemToCheck
        };
    }

    /// <summary>
    /// Opens the profile of the user stored by the last Setup, so it depends on Setup having run.
    /// </summary>
    public void ButtonShowPlayerProfile()
    {
        VillageManager.Instance.OpenPlayerProfile(this.m_User.userID);
    }
}

/// <summary>
/// Data for one end-of-list row; ListItemType names the row component that displays it.
/// </summary>
[Serializable]
public class LeaderboardUserDataEnd : ScrollBox2DataSource
{
    public BrawlUser user;
    public int index;
    public int tier;

    public Type ListItemType()
    {
        return typeof(listItem_PvpLeaderboardEnd);
    }
}

/// <summary>
/// End-of-list row bound to LeaderboardUserDataEnd; unlike the live row it recreates its avatar on
/// each Setup and never adds the weekly hero reward.
/// </summary>
public class listItem_PvpLeaderboardEnd : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataEnd>
{
    [SerializeField] Text rankingText;    
    [SerializeField] Text username;
    [SerializeField] Text trophyCount;
    [SerializeField] Text m_GuildNameText;
    [SerializeField] SpriteSwapper m_GuildImage;
    [SerializeField] RectTransform m_PlayerAvatarContainer;
    [SerializeField] Image rowBackground;
    [SerializeField] Image rankIconGold;
    [SerializeField] Image rankIconSilver;
    [SerializeField] Image rankIconBronze;
    [SerializeField] Image playerBackground;
    [SerializeField] Transform rewardList;

    private PlayerAvatar m_PlayerAvatar;
    private int index;

    private void Setup(BrawlUser user, int tier)
    {
        string name = string.IsNullOrEmpty(user.username) ? ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(user.username);
        username.text = name;
        // The local player's row shows the name held by currentUser instead of the leaderboard
        // entry's name.
        if (BlitzHelper.currentUser.ID == user.userID)
        {
            username.text = BlitzHelper.currentUser.GetUsername();
        }
        
        trophyCount.text = GameUtil.FormatNumber(user.trophies);
        rankingText.text = user.rank.ToString() + ".";

        // Guild text and image change only when both references are set, and the branch is chosen
        // from guildname, whereas the live row picks the icon from guildFlag.
        if (m_GuildNameText != null && m_GuildImage != null)
        {
            if (!string.IsNullOrEmpty(user.guildname))
            {
                m_GuildNameText.text = user.guildname;
                m_GuildImage.SetSprite(VillageManager.Instance.GetGuildFlag(user.guildFlag));
            }
            else
            {
                m_GuildNameText.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
                m_GuildImage.SetSprite("No_Guild_Icon");
            }
        }

        // Any previous avatar is destroyed and a new one created on every Setup, so repeated Setup
        // calls leave one live avatar in the container.
        if (m_PlayerAvatar != null)
            Destroy(m_PlayerAvatar.gameObject);
        m_PlayerAvatar = PlayerAvatar.Instantiate(this.m_PlayerAvatarContainer);
        if (m_PlayerAvatar != null)
        {
            if (user.userID == BlitzHelper.currentUser.ID)
            {
                m_PlayerAvatar.SetupForLocalUser(true);
            }
            else
            {
                m_PlayerAvatar.SetupForRemoteUser(user.avatarId, user.level, user.vipPoints, 86);
            }
        }

        rankIconGold.gameObject.SetActive(user.rank == 1);
        rankIconSilver.gameObject.SetActive(user.rank == 2);
        rankIconBronze.gameObject.SetActive(user.rank == 3);

        bool isPlayer = (user.userID == BlitzHelper.currentUser.ID) ? true : false;
        playerBackground.gameObject.SetActive(isPlayer);
        if (index % 2 == 0 && !isPlayer)
            rowBackground.color = new Color(255, 255, 255, 0.65f);
        else
            rowBackground.color = Color.white;

        // End rows always show tournament rewards for the tier, whatever the parent menu's state.
        FillRewardList(user.rank, tier);
    }

    public void Setup(LeaderboardUserDataEnd data)
    {
        this.index = data.index;
        this.Setup(data.user, data.tier);
    }

    private void FillRewardList(int rank, int tier)
    {
        for (var i = 0; i < rewardList.childCount; i++)
        {
            UnityEngine.GameObject.Destroy(rewardList.GetChild(i).gameObject);
        }

        List<DB.PvpDB.pvpTournyReward> rewards = DB.PvpDB.GetTournamentRewards(tier);
        if (rewards != null)
        {
            for (var i = 0; i < rewards.Count; i++)
            {
                var rankReward = rewards[i];
                if (rank >= rankReward.rankMin && rank <= rankReward.rankMax)
                {
                    foreach (var reward in rankReward.rewards)
                    {
                        var rewItem = DB.ItemDB.GetItem(reward.itemID);
                        switch (rewItem.category)
                        {
                            case 2:
                                {
                                    // FlattenPack is called without a delegate here, so packs are
                                    // expanded without the weekly hero item.
                                    List<GSItem> flattened = DB.CraftingDB.FlattenPack(rewItem.ID);

                                    foreach (GSItem flat in flattened)
                                    {
                                        var rewObj = listItem_HorizontalReward.InstantiateAsItem(flat, 1);
                                        rewObj.transform.SetParent(rewardList, false);
                                        rewObj.transform.localScale = Vector3.one;
                                        // World rotation is reset to identity here instead of
                                        // resetting the anchored position as the live row does.
                                        rewObj.transform.rotation = Quaternion.identity;
                                    }
                                }
                                break;
                            default:
                                {
                                    // A warning is logged for each reward that isn't a category 2
                                    // pack, with its rank, ID, category and name.
                                    Debug.LogWarning(string.Concat("rank: ", rank, " rewItem: ", rewItem.ID, " cat: ", rewItem.category, " name: ", rewItem.name));
                                    var rewObj = listItem_HorizontalReward.InstantiateAsItem(rewItem, reward.quantity);
                                    rewObj.transform.SetParent(rewardList, false);
                                    rewObj.transform.localScale = Vector3.one;
                                    rewObj.transform.rotation = Quaternion.identity;
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
