/*
 * Fills one row of the end-of-season leaderboard list from a LeaderboardUserDataEnd. The public
 * Setup stores the index used for striping, then fills name, trophies, rank, guild, avatar,
 * medals, highlight and the tier's tournament rewards. Unlike the full leaderboard row, it
 * replaces the avatar on every Setup. It also always shows tournament rewards and flattens packs
 * without a hero callback.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;
using static DB.PvpDB;
using UnityEngine.UI;
using I2.Loc;


public partial class listItem_PvpLeaderboardEnd : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataEnd>
{
    private void Setup(BrawlUser user, int tier)
    {
        username.text = !string.IsNullOrEmpty(user.username) ? GameUtil.DecodeNonAsciiString(user.username) : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;

        // The current user's row shows the locally held username instead of the logged one.
        if (BlitzHelper.currentUser.ID == user.userID)
        {            
            username.text = BlitzHelper.currentUser.GetUsername();
        }

        trophyCount.text = GameUtil.FormatNumber(user.trophies);
        rankingText.text = user.rank.ToString() + ".";

        // Guild details are set only when both the text and the image are assigned. The flag is
        // used whenever a guild name exists, without a check for a negative value.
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

        // The previous avatar is destroyed before a new one is created, so repeated Setup calls
        // keep only one avatar per row.
        if (m_PlayerAvatar != null)
            Destroy(m_PlayerAvatar.gameObject);
        m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
        if (m_PlayerAvatar != null)
        {
            if (user.userID == BlitzHelper.currentUser.ID)
                m_PlayerAvatar.SetupForLocalUser();
            else
                m_PlayerAvatar.SetupForRemoteUser(user.avatarId, user.level, user.vipPoints, 86);
        }

        rankIconGold.gameObject.SetActive(user.rank == 1);
        rankIconSilver.gameObject.SetActive(user.rank == 2);
        rankIconBronze.gameObject.SetActive(user.rank == 3);
        playerBackground.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);

        //Striping
        if (index % 2 == 0 && user.userID != BlitzHelper.currentUser.ID)
            rowBackground.color = new Color(255f, 255f, 255f, 0.65f);
        else
            rowBackground.color = Color.white;

        FillRewardList(user.rank, tier);
    }

    public void Setup(LeaderboardUserDataEnd data)
    {
        // The index must be set before the private Setup, whose striping depends on it.
        index = data.index;
        Setup(data.user, data.tier);
    }

    private void FillRewardList(int rank, int tier)
    {
        // Clear stale rewards.
        for (int i = 0; i < rewardList.childCount; i++)
            Destroy(rewardList.GetChild(i).gameObject);

        // Reward rows are matched by the inclusive rankMin–rankMax range, and every matching row
        // contributes.
        List<pvpTournyReward> rewards = PvpDB.GetTournamentRewards(tier);
        if (rewards != null)
        {
            foreach (var row in rewards)
            {
                if (rank >= row.rankMin && rank <= row.rankMax)
                {
                    foreach (var reward in row.rewards)
                    {
                        GSItem reward_item = ItemDB.GetItem(reward.itemID);
                        // Category 2 items are packs; each flattened item is shown at quantity 1
                        // with scale and rotation reset.
                        if (reward_item.category == 2)
                        {
                            List<GSItem> mylist = CraftingDB.FlattenPack(reward_item.ID);
                            for (int n = 0; n < mylist.Count; n++)
                            {
                                var leaderboardReward = listItem_HorizontalReward.InstantiateAsItem(mylist[n], 1, -1);
                                leaderboardReward.transform.SetParent(rewardList, false);
                                leaderboardReward.transform.localScale = Vector3.one;
                                leaderboardReward.transform.rotation = Quaternion.identity; //reset animations
                            }
                        }
                        else
                        {
                            // Every non-pack reward logs a warning with the rank, item ID,
                            // category and name before it is shown.
                            Debug.LogWarning("rank: " + rank + " rewItem: " + reward_item.ID + " cat: " + reward_item.category + " name: " + reward_item.name);
                            var leaderboardReward = listItem_HorizontalReward.InstantiateAsItem(reward_item, reward.quantity, -1);
                            leaderboardReward.transform.SetParent(rewardList, false);
                            leaderboardReward.transform.localScale = Vector3.one;
                            leaderboardReward.transform.rotation = Quaternion.identity;
                        }
                    }
                }
            }
        }
    }
}
