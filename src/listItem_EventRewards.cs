/*
 * Fills one row of an event leaderboard's reward table: the rank range text, a highlight when the
 * range holds the player's rank, the background style, an optional rank banner, and small reward
 * icons under m_HorizontalRewardsParent. The reward item's category decides how its contents
 * become icons. Give-item and default rewards are capped at four icons, and multi-purchase rewards
 * at three. Setup adds icons without removing any already under the parent.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class listItem_EventRewards : MonoBehaviour
{
    public void Setup(int minRank, int maxRank, GSLeaderboardEventReward reward, bool isPlayersRank, bool lightenBG)
    {
        // A single rank shows as one number. Ranges with maxRank under 1000 read like 4-10, while
        // ranges such as 1000-4999 break after the hyphen onto two lines.
        if (minRank == maxRank) {
                        m_TextRankRange.text = minRank.ToString();
        } else if (maxRank < 1000) {
            m_TextRankRange.text = minRank.ToString() + "-" + maxRank.ToString();

        } else {
            m_TextRankRange.text = minRank.ToString() + "-\n" + maxRank.ToString();
        }
        m_PlayerBG.SetActive(isPlayersRank);

        // lightenBG picks the sprite and its tint together: true gives the Dark sprite tinted
        // white, false gives the Light sprite tinted #5D79B7.
        m_ImgBG.SetSprite("Bg_RoundedPanel_" + (!lightenBG ? "Light" : "Dark"), false);
        m_ImgBG.myImg.color = lightenBG ? Color.white : ColorConstants.FromHex("#5D79B7FF");

        if( m_RankBG != null ) {
            // Banners are indexed by maxRank - 1, so a range ending at rank 3 uses m_Banners[2],
            // and a maxRank beyond the array's length hides the banner.
            if( m_Banners.Length >= maxRank ) {
                m_RankBG.gameObject.SetActive(true);
                m_RankBG.SetSprite( m_Banners[maxRank - 1] );
            } else {
                m_RankBG.gameObject.SetActive(false);
            }
        }

        int rewardCount = 0;

        GSItem rewardItem = GSItem.ByID(reward.itemID.ToString());

        listItem_HorizontalReward ir;

        // The reward item's category chooses which flattening call expands it into entries and how
        // each entry is drawn.
        switch ((ItemCategory)rewardItem.category) {
                        case ItemCategory.GiveItem:
                                // Each icon shows the entry's minimum quantity, and the loop stops
                                // once four icons exist.
                                foreach (DB.CraftingDB.QuantityChanceItem qc in DB.CraftingDB.FlattenItemQC(rewardItem.ID))
                                {
                                        if (rewardCount >= 4)
                                        {
                                                break;
                                        }
                                        int minQC = qc.minQuantity;
                                        ir = listItem_HorizontalReward.InstantiateAsItem(qc.item, minQC, -1);
                                        ir.transform.SetParent(m_HorizontalRewardsParent, false);
                                        ir.GetComponent<RectTransform>().localScale = Vector3.one;
                                        ir.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                                        rewardCount++;

                                }
                        break;
                        case ItemCategory.GiveMultiplePurchases:
                                List<DB.CraftingDB.QuantityChanceItem> qcList = DB.CraftingDB.FlattenMultipurposeQC(rewardItem.name_id);

                                foreach( DB.CraftingDB.QuantityChanceItem qc in qcList )
                                {
                                        if(rewardCount >= 3)
                                        {
                                                break;
                                        }

                                        int minQC = qc.minQuantity;

                                        // Entries that grant currency are drawn with the
                                        // currency's sprite rather than the item icon.
                                        if(qc.currencyType != LocalUser.CurrencyEnum.none)
                                        {
                                                ir = listItem_HorizontalReward.InstantiateAsGeneric(DB.ItemDB.CurrencySpritePath(qc.currencyType), minQC, qc.item, -1);
                                        }
                                        else
                                        {
                                                ir = listItem_HorizontalReward.InstantiateAsItem(qc.item, minQC, -1);
                                        }

                                       
                                        ir.transform.SetParent(m_HorizontalRewardsParent, false);
                                        ir.GetComponent<RectTransform>().localScale = Vector3.one;
                                        ir.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                                        rewardCount++;
                                }

                        break;
            default:
                 // Here the counter advances on every entry, so entries with a zero minimum
                 // quantity still use up one of the four slots. Each icon that is shown displays
                 // the reward item itself with the entry's amount.
                 foreach (var qc in DB.CraftingDB.FlattenItemQC(reward.itemID))
                 {
                     if (rewardCount >= 4)
                     {
                         break;
                     }
                     int rewardAmount = qc.minQuantity;
                     GSItem item = qc.item;
                     if (rewardItem != null && rewardAmount > 0)
                     { 
                         listItem_HorizontalReward rewardItemUi = listItem_HorizontalReward.InstantiateAsItem(rewardItem, rewardAmount);
                         rewardItemUi.transform.SetParent(m_HorizontalRewardsParent, false);
                         rewardItemUi.transform.localScale = Vector3.one;
                         rewardItemUi.transform.rotation = Quaternion.identity;
                     }
                     rewardCount++;
                 }
                break;
        }
        
    }
}
