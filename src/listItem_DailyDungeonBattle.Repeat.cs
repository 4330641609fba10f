/*
 * Sets up one battle marker in a daily dungeon floor row from where that floor and battle stand
 * against the player's current floor and battle. Initialize picks which of the reward,
 * floor-reward and completed images to show and clears the selection visuals. The owning floor row
 * later calls SetSelected to mark the current battle. ButtonShowRewards opens a tooltip listing
 * the battle's reward items.
 */
using Core;
using DB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_DailyDungeonBattle : MonoBehaviour
{
	public		void			Initialize(
		GSDailyDungeonFloor floorData,
		GSDailyDungeonBattle battleData,
		int currentFloor, int currentBattle,
		bool isCurrentDungeon)
	{
		m_BattleData = battleData;

		// On a cleared floor the last battle shows its reward icon and earlier ones show as
		// completed. With 4 battles, index 3 shows the reward and indices 0 to 2 show completed.
		if (floorData.floorIndex < currentFloor)
		{
			m_BattleRewardsImage.gameObject.SetActive(battleData.battleIndex == (floorData.GetBattleCount() - 1));
			m_FloorRewardsImage.gameObject.SetActive(false);
			m_CompletedImage.gameObject.SetActive(battleData.battleIndex < (floorData.GetBattleCount() - 1));
		}
		else if (floorData.floorIndex == currentFloor)
		{
			// On the current floor, battles not yet beaten show a battle reward icon, and the last
			// one shows the floor reward instead. With 4 battles and currentBattle 1, index 0 is
			// completed, 1 and 2 show battle rewards, and 3 shows the floor reward.
			m_BattleRewardsImage.gameObject.SetActive(
				battleData.battleIndex >= currentBattle &&
				battleData.battleIndex < (floorData.GetBattleCount() - 1));
			m_FloorRewardsImage.gameObject.SetActive(
				battleData.battleIndex >= currentBattle &&
				battleData.battleIndex == (floorData.GetBattleCount() - 1));
			m_CompletedImage.gameObject.SetActive(battleData.battleIndex < currentBattle);
		}
		else
		{
			// Floors not reached yet show no markers.
			m_BattleRewardsImage.gameObject.SetActive(false);
			m_FloorRewardsImage.gameObject.SetActive(false);
			m_CompletedImage.gameObject.SetActive(false);
		}

		// Completed marks are greyed when this dungeon is not the one the player is running.
		m_CompletedImage.gameObject.SetDesaturated(!isCurrentDungeon);

		m_SelectedArrowImage.gameObject.SetActive(false);
		m_SelectedGlowImage.gameObject.SetActive(false);
	}

	public		void			ButtonShowRewards()
	{
		// The multipurpose reward id is expanded into single item entries before it reaches the
		// tooltip.
		List<CraftingDB.QuantityChanceItem> rewards = CraftingDB.FlattenMultipurposeQC(m_BattleData.battleRewardItemMpNameID);
		RewardTooltip.Get().OpenTooltip(rewards, null, "TXT_SCRIPTS_Generic_Reward");
	}

	public		void			SetSelected(bool selected)
	{
		m_SelectedArrowImage.gameObject.SetActive(selected);
		m_SelectedGlowImage.gameObject.SetActive(selected);
	}
}
