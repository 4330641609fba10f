/*
 * Fills one leaderboard row from a DraftDungeonPlayerRanking and relays taps on it. Setup copies
 * the ranking's board reference, user, rank and click callback into fields, then fills the texts,
 * avatar, guild flag and highlight. setRankBanner and setUpItems read the stored m_Rank, so Setup
 * must assign it before calling them. A score of zero is treated as unranked: the rank shows "-",
 * the banner is hidden and every reward slot is hidden. OnPointerClick marks this row as the
 * board's current selection and passes the row's anchor position to the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;
using System;

public partial class ListItem_DDLeaderboardPanel : MonoBehaviour, ScrollBox2ListItem<DraftDungeonPlayerRanking>
{
    public void Setup(DraftDungeonPlayerRanking playerranking)
    {
        m_Leaderboard = playerranking.DDBRef;

        m_Player = playerranking.user;
        m_Rank = playerranking.rank;

        clickCallback = playerranking.clickCallback;

        // A zero score hides the rank number, so a player at rank 5 with score 0 shows "-".
        m_RankText.text = m_Rank.m_Score != 0 ? m_Rank.m_Rank.ToString() : "-";
        setRankBanner();
        
        // An empty username falls back to the localized unknown-user label; any other name is
        // decoded before display.
        if (m_Player.username != string.Empty)
            m_PlayerNameText.text = GameUtil.DecodeNonAsciiString(m_Player.username);
        else
            m_PlayerNameText.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser; 

        m_GuildNameText.text = m_Player.guildname;

        m_BattlesWonText.text = m_Rank.m_Score.ToString();

        PlayerAvatar avatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);

        // Only the current user's row uses the local avatar setup; other rows build the avatar
        // from the class ID and VIP points.
        if (m_Player.userID == BlitzHelper.currentUser.ID)
        {
            avatar.SetupForLocalUser();
        }
        else
        {
            avatar.SetupForRemoteUser(m_Player.avatarClassID, null, m_Player.vipPoints);
        }

        // A negative guildFlag means no guild, so the placeholder image replaces the banner.
        if (m_Player.guildFlag >= 0)
        {
            m_GuildBanner.gameObject.SetActive(true);
            m_GuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(m_Player.guildFlag));
            m_NoGuildImage.SetActive(false);
        }
        else
        {
            m_GuildBanner.gameObject.SetActive(false);
            m_NoGuildImage.SetActive(true);
        }

        m_SelectedBackground.gameObject.SetActive(m_Player.userID == BlitzHelper.currentUser.ID);

        setUpItems();
    }

    void setRankBanner()
    {
        if (m_Rank.m_Score == 0)
        {
            m_RankBanner.gameObject.SetActive(false);
            return;
        }
        m_RankBanner.gameObject.SetActive(true);
        // Ranks 1 to 3 map to m_RankIcons[0] to [2], so rank 2 uses index 1; any other rank hides
        // the banner.
        if (m_Rank.m_Rank == 1)
        {
            m_RankBanner.sprite = m_RankIcons[0];
        }
        else if (m_Rank.m_Rank == 2)
        {
            m_RankBanner.sprite = m_RankIcons[1];
        }
        else if (m_Rank.m_Rank == 3)
        {
            m_RankBanner.sprite = m_RankIcons[2];
        }
        else
        {
            m_RankBanner.gameObject.SetActive(false);
        }
    }

    void setUpItems()
    {
        if (m_Rank.m_Score == 0)
        {
            for (int i = 0; i < m_ItemRewards.Count; i++)
            {
                m_ItemRewards[i].gameObject.SetActive(false);
            }
            return;
        }

        // With no reward object the slots keep whatever state they already had.
        if (m_Rank.m_Reward == null)
            return;

        GSDraftDungeonWeeklyReward reward = m_Rank.m_Reward;

        // Coins take the first slot and crowns the next, then items fill the rest. For example,
        // coins 100, crowns 0, three items and five slots give coins in slot 0, items in slots 1
        // to 3, and slot 4 hidden.
        int spawnIndex = 0;
        if(m_ItemRewards[spawnIndex] != null && (reward.coins > 0))
        {
            m_ItemRewards[spawnIndex].SetupCurrency(2, reward.coins, reward.coins, true);
            spawnIndex++;
        }
        if(m_ItemRewards[spawnIndex] != null && reward.crowns > 0)
        {
            m_ItemRewards[spawnIndex].SetupCurrency(1, reward.crowns, reward.crowns, true);
            spawnIndex++;
        }
        List<DB.CraftingDB.QuantityChanceItem> qcItems = DB.CraftingDB.FlattenItemQC(reward.itemID);
        for (int i = spawnIndex; i < m_ItemRewards.Count; i++)
        {
            if (i - spawnIndex >= qcItems.Count)
            {
                m_ItemRewards[i].gameObject.SetActive(false);
                continue;
            }

            DB.CraftingDB.QuantityChanceItem item = qcItems[i - spawnIndex];
            m_ItemRewards[i].gameObject.SetActive(true);
            m_ItemRewards[i].Setup(item.item, item.minQuantity, item.maxQuantity, true);
        }
    }

    public void OnPointerClick()
    {
        if (m_Leaderboard != null)
            m_Leaderboard.currentSelected = this;

        if (clickCallback != null)
        {
            clickCallback(modifyAnchor.position, true);
        }
    }
}
