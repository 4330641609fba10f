/*
 * Renders one row of the PvP leaderboard scroll list, filled through the ScrollBox2ListItem
 * interface from a LeaderboardUserDataFull. The public Setup stores the list index used for
 * striping, then the private Setup fills the row's name, trophies, rank, tier badge, medals,
 * current-user highlight, avatar and guild. The rewards depend on the parent menu_PvpLeaderboard
 * State: "brawl" shows the tier's tournament rewards, and "world" shows the season reward for the
 * rank. In brawl mode, FillRewardList resets weeklyHeroRewardAdded and passes AddHeroReward to
 * CraftingDB.FlattenPack. AddHeroReward then reads that flag and the m_tier value stored earlier
 * in Setup.
 */
using DB;
using static DB.PvpDB;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_PvpLeaderboard : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataFull>
{
    private void Setup(BrawlUser user, int tier)
    {
        if (m_PlayerAvatar == null)
        {
            // The avatar is created under its anchor only on the first call and reused by later
            // calls.
            m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarAnchor.transform);
        }

        m_User = user;
        m_tier = tier;

        // The fallback text replaces an empty name before decoding, so the localized text also
        // goes through DecodeNonAsciiString.
        string name = !string.IsNullOrEmpty(m_User.username) ? m_User.username : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        username.text = GameUtil.DecodeNonAsciiString(name);
        trophyCount.text = GameUtil.FormatNumber(m_User.trophies);
        trophyDeltaImage.SetActive(false);
        rankingText.text = string.Format("{0}.", m_User.rank);

        // The badge comes from the user's trophy count, not from the tier argument.
        pvpTier myTier = PvpDB.GetPVPTierByTrophyCount(m_User.trophies);
        userPvpTierIcon.SetSprite(myTier.badge, true);
        // The rank-change arrows, their text and the trophy delta image are always cleared.
        rankChangeArrowDown.gameObject.SetActive(false);
        rankChangeArrowUp.gameObject.SetActive(false);
        txtRankingChange.text = string.Empty;

        rankIconGold.gameObject.SetActive(m_User.rank == 1);
        rankIconSilver.gameObject.SetActive(m_User.rank == 2);
        rankIconBronze.gameObject.SetActive(m_User.rank == 3);
        // The highlight background is shown only on the current user's row; that row also skips
        // the translucent stripe below.
        playerBackground.gameObject.SetActive(m_User.userID == BlitzHelper.currentUser.ID);

        //Zebra striping
        if (index % 2 == 0 && m_User.userID != BlitzHelper.currentUser.ID)
            rowBackground.color = new Color(255f, 255f, 255f, 0.65f);
        else
            rowBackground.color = Color.white;

        // A State other than "brawl" or "world" leaves rewardList untouched.
        if (GetComponentInParent<menu_PvpLeaderboard>().State == "brawl")
        {
            FillRewardList(m_User.rank, tier);
        }
        else if (GetComponentInParent<menu_PvpLeaderboard>().State == "world")
        {
            int currentLeaderboardSeasonID = GetComponentInParent<menu_PvpLeaderboard>().GetLeaderboardSeasonID();
            FillSeasonRewardList(m_User.rank, currentLeaderboardSeasonID);
        }

        if (m_PlayerAvatar != null)
        {
            if (m_User.userID == BlitzHelper.currentUser.ID)
                m_PlayerAvatar.SetupForLocalUser();
            else
                m_PlayerAvatar.SetupForRemoteUser(m_User.avatarId, m_User.level, m_User.vipPoints, 0);
        }

        if (m_GuildName != null)
        {
            if (!string.IsNullOrEmpty(m_User.guildname))
                m_GuildName.text = m_User.guildname;
            else
                m_GuildName.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
        }

        if (m_GuildIcon != null)
        {
            // A negative flag shows the named "No_Guild_Icon" sprite.
            if (m_User.guildFlag >= 0)
                m_GuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(m_User.guildFlag));
            else            
                m_GuildIcon.SetSprite("No_Guild_Icon");
        }
    }

    public void Setup(LeaderboardUserDataFull data)
    {
        // The index is set first because the striping inside the private Setup reads it.
        index = data.index;
        Setup(data.user, data.tier);
    }

    private void FillRewardList(int rank, int tier)
    {
        // The flag starts false only for rank 1, so only the first-place row can have the weekly
        // hero added in AddHeroReward.
        if (rank == 1)
        {
            weeklyHeroRewardAdded = false;
        }
        else
        {
            weeklyHeroRewardAdded = true;
        }


        // Clear stale rewards.
        for (int i = 0; i < rewardList.childCount; i++)
            Destroy(rewardList.GetChild(i).gameObject);

        // Every reward row whose inclusive range contains the rank contributes. For example, rank
        // 5 matches a 4–10 row, and overlapping rows add their rewards together.
        List<pvpTournyReward> rewards = PvpDB.GetTournamentRewards(tier);
        if (rewards != null)
        {
            foreach (var row in rewards)
            {
                if (rank >= row.rankMin && rank <= row.rankMax)
                {
                    foreach (var reward in row.rewards)
                    {
                        GSItem reward_item  = ItemDB.GetItem(reward.itemID);
                        // Category 2 items are treated as packs and flattened, with each resulting
                        // item shown at quantity 1. Other items are shown with the reward's own
                        // quantity.
                        if (reward_item.category == 2)
                        {
                            List<GSItem> flattened = CraftingDB.FlattenPack(reward_item.ID, AddHeroReward);
                            for (int n = 0; n < flattened.Count; n++)
                            {
                                var leaderboardReward = listItem_HorizontalReward.InstantiateAsItem(flattened[n], 1, -1);
                                leaderboardReward.transform.SetParent(rewardList, false);
                                leaderboardReward.GetComponent<RectTransform>().localScale = Vector3.one;
                                leaderboardReward.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                            }
                        }
                        else
                        {
                            var leaderboardReward = listItem_HorizontalReward.InstantiateAsItem(reward_item, reward.quantity, -1);
                            leaderboardReward.transform.SetParent(rewardList, false);
                            leaderboardReward.GetComponent<RectTransform>().localScale = Vector3.one;
                            leaderboardReward.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                        }
                    }
                }
            }
        }
    }
    private void FillSeasonRewardList(int rank, int seasonID)
    {
        // Clear stale rewards.
        for (int i = 0; i < rewardList.childCount; i++)
            Destroy(rewardList.GetChild(i).gameObject);

        // The season gives a single reward ID per rank; a missing season or an ID of zero or less
        // shows nothing.
        GSBigTournamentWeekReward.SeasonRewards seasonRewards = GSBigTournamentWeekReward.GetRewardsForSeason(seasonID);

        if(seasonRewards != null)
        {
            int rewardID = seasonRewards.GetRewardIDForRank(rank);
            if (rewardID > 0)
            {
                GSItem item = ItemDB.GetItem(rewardID);
                listItem_HorizontalReward.CreateRewardItems(item, 1, rewardList);
            }
        }
    }

    /// <summary>
    /// Callback handed to FlattenPack. While the flag is false, the first call sets it true even if
    /// no hero is found, so at most one hero is added per FillRewardList. It needs a brawl cache, a
    /// non-null item, and a weekHeroRewardIDs entry keyed by m_tier with a non-empty value. It then
    /// returns the hero's item followed by the checked item; in every other case it returns just
    /// the checked item.
    /// </summary>
    public List<GSItem> AddHeroReward(GSItem itemToCheck)
    {
        if(!weeklyHeroRewardAdded)
        {
            weeklyHeroRewardAdded = true;
            Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
            if(brawl != null)
            {
                if(itemToCheck != null)
                {
                    foreach (KeyValuePair<int, string> kvp in brawl.parentResponse.weekHeroRewardIDs)
                    {
                        if (kvp.Value != Core.Str.EMPTY && m_tier == kvp.Key)
                        {
                            List<GSItem> withHero = new List<GSItem>();
                            // The entry's value is used as a character ID, and that character's
                            // itemID is looked up as the reward item.
                            withHero.Add(ItemDB.GetItem(GSStaticData<GSCharacter>.ByID(kvp.Value).itemID));
                            withHero.Add(itemToCheck);
                            return withHero;
                        }
                    }
                }
            }
        }
        List<GSItem> itemOnly = new List<GSItem>();
        itemOnly.Add(itemToCheck);
        return itemOnly;
    }

    public void ButtonShowPlayerProfile()
    {
        VillageManager.Instance.OpenPlayerProfile(m_User.userID);
    }
}
