/*
 * Shows the chest reward preview for a PvP league. Open uses the cached brawl when there is one,
 * otherwise it requests a brawl with Setup as the callback. When no brawl arrives, Setup passes a
 * handler that closes the parent PvP menu; otherwise it shows the brawl's tier.
 * DisplayInfoForLeague lets the left and right buttons step to neighbouring tiers that exist, and
 * it groups the first chest reward's flattened item chances by category and rarity into RewardNode
 * rows. It then sorts the rows and fills the fixed row widgets, each row carrying a chance rating
 * of 0, 1 or 2 set against a cutoff property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class submenu_GauntletInfo : SubMenu, IGameMenu
{
    private static readonly String LOW_HIGH_CHANCE_CUTOFF_PROPERTY = "pvp chest preview low threshold";

    private partial class RewardNode : IComparable<RewardNode>
    {
        public RewardNode()
        {
            m_Rarity = -1;
            // Int32.MaxValue makes the first Mathf.Min in GenerateRewardList take the first item's
            // minimum quantity.
            m_MinQuantity = Int32.MaxValue;
            m_Items = new List<GSItem>();
        }

        /// <summary>
        /// Orders higher chance ratings first, then ascending category, then ascending rarity; a
        /// null other sorts after this node.
        /// </summary>
        public int CompareTo(RewardNode other)
        {
            if (other == null)
            {
                return -1;
            }
            int comparison = 0;
            if (m_ChanceRating != other.m_ChanceRating)
            {
                comparison = other.m_ChanceRating.CompareTo(m_ChanceRating);
            }
            else if (m_Category != other.m_Category)
            {
                comparison = m_Category.CompareTo(other.m_Category);
            }
            else if (m_Rarity != other.m_Rarity)
            {
                comparison = m_Rarity.CompareTo(other.m_Rarity);
            }
            return comparison;
        }
    }

    public submenu_GauntletInfo()
    {
        m_GauntletRewards = new listItem_GauntletRewardInfo[0];
        m_CategoryCount = -1;
        m_CurrentLeague = -1;
    }

    public void Open()
    {
        // check if we have a cached version of brawl data
        if(BrawlManager.Instance.GetBrawlCache() == null)
        {
            // no cached version, pull fresh data
            BrawlManager.Instance.GetBrawl(Setup);
        }
        else
        {
            // cached version found
            Setup(BrawlManager.Instance.GetBrawlCache());
        }
    }

    // gauntlet league toggle
    public void ButtonLeft()
    {
        DisplayInfoForLeague(m_CurrentLeague-1);
    }

    public void ButtonRight()
    {
        DisplayInfoForLeague(m_CurrentLeague+1);
    }

    public void ButtonClose()
    {
        ZoopAnimation.StartZoop(base.gameObject, false, null);
    }

    /// <summary>
    /// Computed once and cached as one more than the largest ItemCategory value, so it can size the
    /// grid's first dimension even if the enum values have gaps; values 0, 1 and 5 give 6.
    /// </summary>
    private int GetCategoryCount()
    {
        if (m_CategoryCount < 0)
        {
            ItemCategory[] itemCategories = (ItemCategory[]) Enum.GetValues(typeof(ItemCategory));
            for (int i = 0; i < itemCategories.Length; ++i)
            {
                m_CategoryCount = Mathf.Max(((int) itemCategories[i]) + 1, m_CategoryCount);
            }
        }
        return m_CategoryCount;
    }

    private void Setup(Brawl currentBrawl)
    {
        if (currentBrawl == null)
        {
            BrawlManager.Instance.HandleNullBrawlResponse(delegate()
            {
                menu_Pvp menu = GetComponentInParent<menu_Pvp>();
                if (menu != null)
                {
                    menu.CloseMenu();
                }
            });
            return;
        }

        DisplayInfoForLeague(currentBrawl.tier);
    }

    private void DisplayInfoForLeague(int league)
    {
        m_CurrentLeague = league;
        // m_CurrentLeague and the arrows are updated before the reward lookup, so they change even
        // when the lookup below returns early.
        m_LeftButton.gameObject.SetActive(DB.PvpDB.GetPVPTier(m_CurrentLeague-1) != null);
        m_RightButton.gameObject.SetActive(DB.PvpDB.GetPVPTier(m_CurrentLeague+1) != null);
        List<GSPVPKillsReward> chestRewards = GSPVPKillsReward.ChestsByLeague(league);
        if (chestRewards.Count <= 0)
        {
            Debug.LogError(String.Concat("submenu_GauntletInfo.DisplayInfo: Cannot find rewards" +
                    " for league \"", league,
                    "\"."));
            return;
        }
        // Zooms in only when the panel is inactive, so stepping between leagues while it is open
        // does not replay the animation.
        if (!base.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(base.gameObject, true, null);
        }

        // set league header
        m_LeagueHeader.Setup(league);
        m_LeagueChest.SetSprite(DB.PvpDB.GetLeagueChest(league));

        List<RewardNode> rewards = GenerateRewardList(chestRewards);

        // numRows drops by one for each unsupported category, and the lower row is shown only when
        // it exceeds half the widget count; with 8 widgets, 5 rows show it and 4 do not.
        int numRows = rewards.Count;
        for (int i = 0; i < m_GauntletRewards.Length; ++i)
        {
            if (i >= rewards.Count)
            {
                m_GauntletRewards[i].gameObject.SetActive(false);
            }
            else if (rewards[i].m_Category == ItemCategory.GiveCurrency ||
                    rewards[i].m_Category == ItemCategory.Xp)
            {
                // Currency and XP rows are shown from their first grouped item; the other
                // supported categories are shown by category and rarity instead.
                m_GauntletRewards[i].Initialize(rewards[i].m_Items[0], rewards[i].m_MinQuantity,
                        rewards[i].m_MaxQuantity, rewards[i].m_ChanceRating, false);
            }
            else if (rewards[i].m_Category == ItemCategory.UnitPiece ||
                    rewards[i].m_Category == ItemCategory.awakeGem ||
                    rewards[i].m_Category == ItemCategory.GuildGift)
            {
                m_GauntletRewards[i].Initialize(rewards[i].m_Category, rewards[i].m_Rarity,
                        rewards[i].m_MinQuantity, rewards[i].m_MaxQuantity, rewards[i].m_ChanceRating);
            }
            else
            {
                Debug.LogError(String.Concat("submenu_GauntletInfo.DisplayInfoForLeague: Category ",
                        rewards[i].m_Category, " is not supported."));
                --numRows;
                continue;
            }
        }

        m_GauntletRewardsLowerRow.SetActive(numRows > m_GauntletRewards.Length/2);
    }

    private List<RewardNode> GenerateRewardList(List<GSPVPKillsReward> chestRewards)
    {
        float lowHighCutoff = GSProperties.ByIdAsFloat(LOW_HIGH_CHANCE_CUTOFF_PROPERTY);
        // Only the first chest reward found for the league feeds the preview.
        List<DB.CraftingDB.QuantityChanceItem> flattenedItemQCs =
                DB.CraftingDB.FlattenItemQC(chestRewards[0].itemID);
        List<RewardNode> rewards = new List<RewardNode>(10);
        // The grid maps each category and rarity pair to a single node, while the list keeps the
        // nodes in first-seen order until the sort.
        RewardNode[,] nodeGrid = new RewardNode[GetCategoryCount(), GSCharacter.rarityNames.Count];
        for (int i = 0; i < flattenedItemQCs.Count; ++i)
        {
            int category = flattenedItemQCs[i].item.category;
            int rarity = flattenedItemQCs[i].item.rarity;
            switch (category)
            {
                case (int) ItemCategory.UnitPiece:
                    // check if item is unit piece
                    GSCharacter character = GSCharacter.ByTokenID(flattenedItemQCs[i].item.ID);
                    if(character != null)
                    {
                        // update the rarity
                        rarity = character.rarity - 1;
                    }
                    break;
                case (int) ItemCategory.GiveCurrency:
                    // For currency, the rarity index holds the currency type, so each currency
                    // gets its own row.
                    rarity = DB.ItemDB.CurrencyType(flattenedItemQCs[i].item.ID);
                    break;
            }
            if (nodeGrid[category, rarity] == null)
            {
                nodeGrid[category, rarity] = new RewardNode();
                rewards.Add(nodeGrid[category, rarity]);
            }
            nodeGrid[category, rarity].m_Category = (ItemCategory) category;
            nodeGrid[category, rarity].m_Rarity = rarity;
            // The rating below is recomputed after each addition, so it reflects the summed
            // chance: at or below the cutoff it is 0, below 1 minus EPSILON it is 1, otherwise 2.
            // With a cutoff of 0.2, chances 0.1 and 0.15 sum to 0.25 and rate 1.
            nodeGrid[category, rarity].m_Chance += flattenedItemQCs[i].chance;
            nodeGrid[category, rarity].m_MinQuantity = Mathf.Min(flattenedItemQCs[i].minQuantity,
                    nodeGrid[category, rarity].m_MinQuantity);
            nodeGrid[category, rarity].m_MaxQuantity = Mathf.Max(flattenedItemQCs[i].maxQuantity,
                    nodeGrid[category, rarity].m_MaxQuantity);
            nodeGrid[category, rarity].m_Items.Add(flattenedItemQCs[i].item);

            // determine chance rating
            if (nodeGrid[category, rarity].m_Chance <= lowHighCutoff)
            {
                // low chance
                nodeGrid[category, rarity].m_ChanceRating = 0;
            }
            else if (nodeGrid[category, rarity].m_Chance < 1f - Core.Util.EPSILON)
            {
                // medium chance
                nodeGrid[category, rarity].m_ChanceRating = 1;
            }
            else
            {
                // high chance
                nodeGrid[category, rarity].m_ChanceRating = 2;
            }
        }
        // Sorting uses RewardNode.CompareTo, so rows with the highest chance rating come first.
        rewards.Sort();
        return rewards;
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null )
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true,
                    true, true, true,
                    false, false, false,
                    ReadoutEvent.ReadoutCategory.defaulted, false, false, false);
        }
    }
}
