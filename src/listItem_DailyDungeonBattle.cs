/*
 * Shows one battle slot of a daily dungeon floor and opens a reward tooltip on request. It chooses
 * reward, floor-reward or completed markers from where the battle sits relative to the player's
 * progress. The owning floor item calls Initialize and later SetSelected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;

public class listItem_DailyDungeonBattle : MonoBehaviour
{
    [SerializeField] private Image m_BattleRewardsImage;
    [SerializeField] private Image m_FloorRewardsImage;
    [SerializeField] private Image m_CompletedImage;
    [SerializeField] private Image m_SelectedArrowImage;
    [SerializeField] private Image m_SelectedGlowImage;

    private GSDailyDungeonBattle m_BattleData;

    /// <summary>
    /// On an earlier floor, the last battle shows the battle-rewards image and the rest show
    /// completed; on a later floor nothing shows. On the current floor with four battles and
    /// currentBattle 2, battles 0 and 1 show completed, battle 2 shows battle rewards and battle 3
    /// shows floor rewards. Selection markers always start off.
    /// </summary>
    public void Initialize(GSDailyDungeonFloor floorData, GSDailyDungeonBattle battleData, int currentFloor, int currentBattle, bool isCurrentDungeon)
    {
        m_BattleData = battleData;

        if(floorData.floorIndex < currentFloor)
        {
            m_BattleRewardsImage.gameObject.SetActive(battleData.battleIndex == floorData.GetBattleCount() - 1);
            m_FloorRewardsImage.gameObject.SetActive(false);
            m_CompletedImage.gameObject.SetActive(battleData.battleIndex < floorData.GetBattleCount() - 1);
        }
        else if(floorData.floorIndex == currentFloor)
        {
            m_BattleRewardsImage.gameObject.SetActive(battleData.battleIndex >= currentBattle && battleData.battleIndex < floorData.GetBattleCount() - 1);
            m_FloorRewardsImage.gameObject.SetActive(battleData.battleIndex >= currentBattle && battleData.battleIndex == floorData.GetBattleCount() - 1);
            m_CompletedImage.gameObject.SetActive(battleData.battleIndex < currentBattle);
        }
        else
        {
            m_BattleRewardsImage.gameObject.SetActive(false);
            m_FloorRewardsImage.gameObject.SetActive(false);
            m_CompletedImage.gameObject.SetActive(false);
        }

        UIDesaturater.SetDesaturated(m_CompletedImage.gameObject, !isCurrentDungeon);
        m_SelectedArrowImage.gameObject.SetActive(false);
        m_SelectedGlowImage.gameObject.SetActive(false);
    }

    public void ButtonShowRewards()
    {
        // Expands the battle's reward table into a flat list of items with quantities and chances
        // before handing it to the shared tooltip.
        List<CraftingDB.QuantityChanceItem> rewards = CraftingDB.FlattenMultipurposeQC(m_BattleData.battleRewardItemMpNameID);
        RewardTooltip.Get().OpenTooltip(rewards, null, "TXT_SCRIPTS_Generic_Reward");
    }

    public void SetSelected(bool selected)
    {
        m_SelectedArrowImage.gameObject.SetActive(selected);
        m_SelectedGlowImage.gameObject.SetActive(selected);
    }
}
