/*
 * Fills one row of the draft-dungeon weekly leaderboard from a ranking record and reports clicks
 * back to the board that owns it. Setup first copies the board reference, user, rank and click
 * callback into fields, because setRankBanner, setUpItems and OnPointerClick read those fields
 * instead of taking arguments. A score of zero marks an unranked row: the rank text reads "-", the
 * banner is hidden and every reward slot is switched off. Reward slots fill in a fixed order
 * (coins, then crowns, then flattened item entries), and the unused trailing slots are hidden.
 */
using DB;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#nullable disable
public partial class ListItem_DDLeaderboardPanel : MonoBehaviour, ScrollBox2ListItem<DraftDungeonPlayerRanking>
{
  public void Setup(DraftDungeonPlayerRanking playerranking)
  {
    this.m_Leaderboard = playerranking.DDBRef;
    this.m_Player = playerranking.user;
    this.m_Rank = playerranking.rank;
    this.clickCallback = playerranking.clickCallback;
    this.m_RankText.text = this.m_Rank.m_Score != 0 ? this.m_Rank.m_Rank.ToString() : "-";
    this.setRankBanner();
    // Only the exact empty string counts as missing; an empty name falls back to the localized
    // unknown-user label, and any other name is passed through GameUtil.DecodeNonAsciiString
    // before it is shown.
    if (this.m_Player.username != string.Empty)
      this.m_PlayerNameText.text = GameUtil.DecodeNonAsciiString(this.m_Player.username);
    else
      this.m_PlayerNameText.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
    this.m_GuildNameText.text = this.m_Player.guildname;
    this.m_BattlesWonText.text = this.m_Rank.m_Score.ToString();
    // Each Setup call instantiates a new avatar into the container. The local user's avatar is
    // built from local state, and other users' avatars from the class ID and VIP points in the
    // record.
    PlayerAvatar playerAvatar = PlayerAvatar.Instantiate(this.m_PlayerAvatarContainer);
    if (this.m_Player.userID == BlitzHelper.currentUser.ID)
      playerAvatar.SetupForLocalUser(false);
    else
      playerAvatar.SetupForRemoteUser(this.m_Player.avatarClassID, vipPoints: this.m_Player.vipPoints);
    // A negative guild flag takes the no-guild branch. Zero and above are looked up as a flag
    // sprite through VillageManager.
    if (this.m_Player.guildFlag >= 0)
    {
      ((Component) this.m_GuildBanner).gameObject.SetActive(true);
      this.m_GuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(this.m_Player.guildFlag));
      this.m_NoGuildImage.SetActive(false);
    }
    else
    {
      ((Component) this.m_GuildBanner).gameObject.SetActive(false);
      this.m_NoGuildImage.SetActive(true);
    }
    ((Component) this.m_SelectedBackground).gameObject.SetActive(this.m_Player.userID == BlitzHelper.currentUser.ID);
    this.setUpItems();
  }

  private void setRankBanner()
  {
    if (this.m_Rank.m_Score == 0)
    {
      ((Component) this.m_RankBanner).gameObject.SetActive(false);
    }
    else
    {
      ((Component) this.m_RankBanner).gameObject.SetActive(true);
      // Only ranks 1 to 3 get a banner, using m_RankIcons[0] to [2], so that array needs at least
      // three entries. Rank 4 and lower hide the banner even when the score is nonzero.
      if (this.m_Rank.m_Rank == 1)
        this.m_RankBanner.sprite = this.m_RankIcons[0];
      else if (this.m_Rank.m_Rank == 2)
      {
        this.m_RankBanner.sprite = this.m_RankIcons[1];
      }
      else if (this.m_Rank.m_Rank == 3)
      {
        this.m_RankBanner.sprite = this.m_RankIcons[2];
      }
      else
      {
        ((Component) this.m_RankBanner).gameObject.SetActive(false);
      }
    }
  }

  private void setUpItems()
  {
    if (this.m_Rank.m_Score == 0)
    {
      for (int index = 0; index < this.m_ItemRewards.Count; ++index)
        ((Component) this.m_ItemRewards[index]).gameObject.SetActive(false);
    }
    else
    {
      // With no reward record, the method returns before touching any slot, so the slots keep
      // whatever state they already had.
      if (this.m_Rank.m_Reward == null)
        return;
      GSDraftDungeonWeeklyReward reward = this.m_Rank.m_Reward;
      int index = 0;
      // index is the next free slot. Example: coins 100, crowns 0 and three flattened items: coins
      // go in slot 0 and index becomes 1, crowns are skipped, and the items fill slots 1 to 3.
      if ((Object) this.m_ItemRewards[index] != (Object) null && reward.coins > 0)
      {
        this.m_ItemRewards[index].SetupCurrency(2, reward.coins, reward.coins, true, false);
        ++index;
      }
      if ((Object) this.m_ItemRewards[index] != (Object) null && reward.crowns > 0)
      {
        this.m_ItemRewards[index].SetupCurrency(1, reward.crowns, reward.crowns, true, false);
        ++index;
      }
      List<CraftingDB.QuantityChanceItem> quantityChanceItemList = CraftingDB.FlattenItemQC(reward.itemID);
      for (int i = index; i < this.m_ItemRewards.Count; ++i)
      {
        // i - index maps a slot to an item entry. Once the entries run out, every remaining slot
        // is hidden.
        if (i - index >= quantityChanceItemList.Count)
        {
          ((Component) this.m_ItemRewards[i]).gameObject.SetActive(false);
        }
        else
        {
          CraftingDB.QuantityChanceItem quantityChanceItem = quantityChanceItemList[i - index];
          ((Component) this.m_ItemRewards[i]).gameObject.SetActive(true);
          this.m_ItemRewards[i].Setup(quantityChanceItem.item, quantityChanceItem.minQuantity, quantityChanceItem.maxQuantity, true, false);
        }
      }
    }
  }

  public void OnPointerClick()
  {
    // The board's current selection is updated before the callback runs. The callback receives the
    // world position of modifyAnchor.
    if ((Object) this.m_Leaderboard != (Object) null)
      this.m_Leaderboard.currentSelected = this;
    if (this.clickCallback == null)
      return;
    this.clickCallback(this.modifyAnchor.position, true);
  }
}
