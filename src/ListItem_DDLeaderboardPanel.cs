/*
 * Fills one Draft Dungeon leaderboard row from a DraftDungeonPlayerRanking. The scroll box passes
 * the data source to Setup, which copies the player, rank, click callback and DDBRef into fields
 * and then writes rank, name, guild, score, avatar and guild flag. A score of zero marks an
 * unranked entry: the rank shows "-", the banner is hidden and every reward slot is hidden. Reward
 * slots fill in order: coins, then crowns, then the flattened item list. A click marks this row as
 * the leaderboard's current selection and reports the modify anchor position to the callback.
 */
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row data handed to ListItem_DDLeaderboardPanel.Setup. DDBRef and clickCallback are copied into
/// the row, so its clicks reach the owning leaderboard.
/// </summary>
[System.Serializable]
public class DraftDungeonPlayerRanking : ScrollBox2DataSource
{
    public DungeonPlayer user;
    public DraftDungeonManager.RankList rank;

    public System.Type ListItemType()
    {
        return typeof(ListItem_DDLeaderboardPanel);
    }

    public System.Action<Vector3, bool> clickCallback;

    public subMenu_DraftDungeonLeaderBoard DDBRef;
};

public class ListItem_DDLeaderboardPanel : MonoBehaviour, ScrollBox2ListItem<DraftDungeonPlayerRanking>
{
    public System.Action<Vector3, bool> clickCallback;
    public Text m_RankText;
    public Text m_PlayerNameText;
    public Text m_GuildNameText;
    public Text m_BattlesWonText;
    public RectTransform m_PlayerAvatarContainer;
    public List<listItem_GenericItem> m_ItemRewards;
    public Image m_RankBanner;
    public List<Sprite> m_RankIcons;
    public SpriteSwapper m_GuildBanner;
    public GameObject m_NoGuildImage;
    public subMenu_DraftDungeonLeaderBoard m_Leaderboard;
    public Transform modifyAnchor;

    public DungeonPlayer m_Player;
    public DraftDungeonManager.RankList m_Rank;
    public Image m_SelectedBackground;

    public void Setup(DraftDungeonPlayerRanking playerranking)
    {
        m_Leaderboard = playerranking.DDBRef;
        m_Player = playerranking.user;
        m_Rank = playerranking.rank;
        clickCallback = playerranking.clickCallback;

        // A score of 0 shows "-" whatever m_Rank holds; for example, score 0 with rank 5 still
        // shows "-".
        m_RankText.text = (m_Rank.m_Score == 0 ? "-" : m_Rank.m_Rank.ToString());

        setRankBanner();

        // An empty username falls back to the localized unknown-user text; a non-empty name is
        // decoded before it is shown.
        if (m_Player.username != string.Empty)
        {
            m_PlayerNameText.text = GameUtil.DecodeNonAsciiString(m_Player.username);
        }
        else
        {
            m_PlayerNameText.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        }

        m_GuildNameText.text = m_Player.guildname;
        m_BattlesWonText.text = m_Rank.m_Score.ToString();

        // Reuses an avatar already under the container, inactive ones included, so a recycled row
        // doesn't stack avatars; only the first setup instantiates one.
        var playerAvatar = m_PlayerAvatarContainer.GetComponentInChildren<PlayerAvatar>(true);
        if (playerAvatar == null)
            playerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
        // The local user's avatar is set up from local data; other players' avatars are built from
        // their class ID and VIP points.
        if (m_Player.userID == BlitzHelper.currentUser.ID)
            playerAvatar.SetupForLocalUser(false);
        else
            playerAvatar.SetupForRemoteUser(m_Player.avatarClassID, null, m_Player.vipPoints, 86);

        // A negative guildFlag means no guild: the flag is hidden and the no-guild image is shown
        // instead.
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

        // Highlights the row only for the current user. It is set on every Setup, so a recycled
        // row loses a stale highlight.
        m_SelectedBackground.gameObject.SetActive(m_Player.userID == BlitzHelper.currentUser.ID);

        setUpItems();
    }

    /// <summary>
    /// Only ranks 1 to 3 with a non-zero score get a banner, taken from m_RankIcons entries 0 to 2,
    /// so that list needs at least three sprites; rank 4 and below hides the banner.
    /// </summary>
    void setRankBanner()
    {
        if (m_Rank.m_Score == 0)
        {
            m_RankBanner.gameObject.SetActive(false);
            return;
        }
        m_RankBanner.gameObject.SetActive(true);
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

    /// <summary>
    /// Example over four slots with coins 100, crowns 0 and two flattened items: slot 0 shows the
    /// coins, index becomes 1, slots 1 and 2 show the items, and slot 3 is hidden because 3 - 1 = 2
    /// reaches the item count.
    /// </summary>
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

        // With no reward data the method returns here and leaves the slots as a previous Setup
        // left them.
        if(m_Rank.m_Reward == null)
        {
            return;
        }

        GSDraftDungeonWeeklyReward reward = m_Rank.m_Reward;

        int index = 0;

        if(m_ItemRewards[index] != null && reward.coins > 0)
        {
            // Coins are passed to SetupCurrency with type 2 and crowns with type 1, with the
            // amount used as both minimum and maximum quantity.
            m_ItemRewards[index].SetupCurrency(2, reward.coins, reward.coins);
            index++;
        }

        if(m_ItemRewards[index] != null && reward.crowns > 0)
        {
            m_ItemRewards[index].SetupCurrency(1, reward.crowns, reward.crowns);
            index++;
        }

        var reward_itemqc = DB.CraftingDB.FlattenItemQC(reward.itemID);

        // The slots left after the currencies take items in order. Here i - index is the item's
        // position in the flattened list, and slots past its end are hidden.
        for (int i = index; i < m_ItemRewards.Count; i++)
        {
            if (i - index >= reward_itemqc.Count)
            {
                m_ItemRewards[i].gameObject.SetActive(false);
            }else
            {
                var itemQC = reward_itemqc[i - index];
                m_ItemRewards[i].gameObject.SetActive(true);
                m_ItemRewards[i].Setup(itemQC.item, itemQC.minQuantity, itemQC.maxQuantity);
            }
        }
    }

    /// <summary>
    /// Selection is set before the callback runs, so the callback already sees this row as the
    /// current one.
    /// </summary>
    public void OnPointerClick()
    {
        if (m_Leaderboard != null)
        {
            m_Leaderboard.currentSelected = this;
        }

        if (clickCallback != null)
            clickCallback(modifyAnchor.position, true);
    }
}
