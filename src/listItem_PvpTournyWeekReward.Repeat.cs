/*
 * Fills a tournament week reward row. It sets the rank range text, a highlight for the player's
 * own rank, a light or dark background, and an optional rank banner. It then creates one
 * listItem_HorizontalReward per reward item under horizontalRewardsParent. Pack items are
 * flattened through CraftingDB.FlattenItem with AddHeroReward as the callback, which can put the
 * current week's hero for this row's tier in front of a pack item. Setup resets
 * weeklyHeroRewardAdded so that only a row whose minRank is 1 can receive that hero.
 */
using System.Collections.Generic;
using DB;
using FTP;
using UnityEngine;

public partial class listItem_PvpTournyWeekReward : MonoBehaviour
{
    public void Setup(int minRank, int maxRank, PvpDB.pvpTournyRewardItem[] rewardItems, bool isPlayersRank, bool lightenBG, int tier)
    {
        // Setting the flag to true for every other bracket makes AddHeroReward return just the
        // item it is given.
        weeklyHeroRewardAdded = minRank != 1;

        // Ranks 5 to 5 show "5", and ranks 4 to 10 show "4-10".
        if (minRank == maxRank)
        {
            txtRankRange.text = minRank.ToString();
        }
        else
        {
            txtRankRange.text = minRank + "-" + maxRank;
        }
        
        playerBG.SetActive(isPlayersRank);

        m_Tier = tier;

        // When lightenBG is true, the "Dark" panel sprite is used with a white tint. Otherwise the
        // "Light" sprite is used, tinted with the hex color.
        imgBG.SetSprite("Bg_RoundedPanel_" + (!lightenBG ? "Light" : "Dark"));
        imgBG.myImg.color = lightenBG ? Color.white : ColorConstants.FromHex("#5D79B7FF");

        if (m_RankBG != null)
        {
            // The banner is picked by maxRank minus 1. For example, maxRank 3 uses m_Banners[2]
            // when at least 3 banners exist, and the banner is hidden otherwise.
            if (m_Banners.Length >= maxRank)
            {
                m_RankBG.gameObject.SetActive(true);
                m_RankBG.SetSprite(m_Banners[maxRank - 1]);
            }
            else
            {
                m_RankBG.gameObject.SetActive(false);
            }
        }

        if (rewardItems != null)
        {
            for (int i = 0; i < rewardItems.Length; i++)
            {
                if (rewardItems[i] != null)
                {
                    var itemToCheck = ItemDB.GetItem(rewardItems[i].itemID);

                    if (itemToCheck != null)
                    {
                        if (itemToCheck.category == (int)ItemCategory.Pack)
                        {
                            // Every item from the flattened pack gets the same quantity as the
                            // reward entry, including a hero item added by AddHeroReward.
                            var itemList = DB.CraftingDB.FlattenItem(itemToCheck.ID, AddHeroReward);
                            if (itemList != null)
                            {
                                foreach (GSItem item in itemList)
                                {
                                    listItem_HorizontalReward horizontalReward =
                                        listItem_HorizontalReward.InstantiateAsItem(item, rewardItems[i].quantity);
                                    // SetParent with false keeps local values. Scale and rotation
                                    // are then reset so the new cell matches the layout.
                                    horizontalReward.transform.SetParent(horizontalRewardsParent, false);
                                    horizontalReward.transform.localScale = Vector3.one;
                                    horizontalReward.transform.rotation = Quaternion.identity;
                                }
                            }
                        }
                        else
                        {
                            listItem_HorizontalReward horizontalReward =
                                listItem_HorizontalReward.InstantiateAsItem(itemToCheck, rewardItems[i].quantity);
                            horizontalReward.transform.SetParent(horizontalRewardsParent, false);
                            horizontalReward.transform.localScale = Vector3.one;
                            horizontalReward.transform.rotation = Quaternion.identity;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a list for the flattening callback. When the tier's hero is found, the list holds
    /// the hero's item first and then itemToCheck. Otherwise it holds only itemToCheck.
    /// </summary>
    public List<GSItem> AddHeroReward(GSItem itemToCheck)
    {
        if (!weeklyHeroRewardAdded)
        {
            // The flag is set before the lookup, so if no hero is found the later calls in this
            // row do not try again.
            weeklyHeroRewardAdded = true;

            var cachedBrawl = BrawlManager.Instance.GetBrawlCache();

            if (cachedBrawl != null)
            {
                if (itemToCheck != null && cachedBrawl.parentResponse != null)
                {
                    if (cachedBrawl.parentResponse.weekHeroRewardIDs != null)
                    {
                        foreach (var pair in cachedBrawl.parentResponse.weekHeroRewardIDs)
                        {
                            // Entries whose hero ID equals Core.Str.EMPTY are skipped.
                            if (pair.Value != Core.Str.EMPTY)
                            {
                                // pair.Key is matched against the tier passed to Setup, and the
                                // first match returns at once.
                                if (m_Tier == pair.Key)
                                {
                                    var gsItemStore = new List<GSItem>();
                                    gsItemStore.Add(ItemDB.GetItem(GSCharacter.ByID(pair.Value).itemID));
                                    gsItemStore.Add(itemToCheck);

                                    return gsItemStore;
                                }
                            }
                        }
                    }
                }
            }
        }

        var retVal = new List<GSItem>();
        retVal.Add(itemToCheck);
        return retVal;

    }
}
