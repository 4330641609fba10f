/*
 * Shows one dungeon floor's panel. Initialize reads the player's floor, battle and best-floor
 * progress from DraftDungeonManager, then sets the battle numbers, progress bar segments and
 * reward or claimed icon. The button handlers reuse the stored floor and index.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;

public partial class listItem_DraftDungeonPanel : MonoBehaviour
{

	public void Initialize(GSDraftDungeonFloor floor, int floorIndex)
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;
        
        m_Floor = floor;
        m_FloorIndex = floorIndex;

        LocUtil.LocalizeAndAssignText(m_FloorTitle, floor.floorName);
        if (floorIndex == 0)
        {
            // only floor 1 has title pinned to top
            m_FloorTitle.transform.parent.position = m_FirstFloorTitleAnchor.position;  
        }

        for (int i = 0; i < m_BattleNumbers.Length; i++)
        {
            var b = m_BattleNumbers[i];
            // Labels are numbered across the whole dungeon and start at 1. With 5 battles per
            // floor, the third floor (index 2) starts at 11.
            int battleIndex = floorIndex * DraftDungeonManager.MAX_BATTLES_PER_FLOOR + i + 1;
            b.text = battleIndex.ToString();
        }

        int currentFloorIdx = ddm.GetFloorIndex();
        int currentBattleIdx = ddm.GetBattleIndex();

        bool firstFloor = floorIndex == 0;
        m_ProgressBarTop.transform.parent.gameObject.SetActive(firstFloor);
        m_ProgressBarTop.gameObject.SetActive(firstFloor);

        // This is true when another floor follows. In that case the bottom bar is shown and the
        // closing background is hidden.
        bool lastFloor = floorIndex < ddm.GetFloors().Count - 1;
        m_ProgressBarBot.transform.parent.gameObject.SetActive(lastFloor);
        m_BottomBackground.SetActive(!lastFloor);

        if (floorIndex < currentFloorIdx)
        {
            // On a cleared floor, the connector below is lit once the player has moved past the
            // next floor or has started battles on the current floor.
            m_ProgressBarBot.gameObject.SetActive(currentFloorIdx > m_FloorIndex + 1 || currentBattleIdx > 0);
            m_ProgressBarCore.fillAmount = 1f;
        }
        else if (floorIndex == currentFloorIdx)
        {
            // Fill is the fraction of battles done on the current floor. With 5 battles per floor
            // and a battle index of 2, the fill is 0.4.
            m_ProgressBarCore.fillAmount = ((float)currentBattleIdx / (float)DraftDungeonManager.MAX_BATTLES_PER_FLOOR);
            m_ProgressBarBot.gameObject.SetActive(false);
        }
        else
        {
            // not cleared, show unfilled bar but nothing past it
            m_ProgressBarCore.fillAmount = 0;
            m_ProgressBarBot.gameObject.SetActive(false);
        }

        // Floors below the best floor reached show as claimed. The rest show a chest chosen by the
        // player's PvP tier.
        if (floorIndex < ddm.GetBestFloorIndex())
        {
            m_RewardIcon.gameObject.SetActive(false);
            m_ClaimedIcon.gameObject.SetActive(true);
        }
        else
        {
            m_RewardIcon.SetSprite(DB.PvpDB.GetSmallLeagueChest(ddm.GetPvPTier()), false);
            m_RewardIcon.gameObject.SetActive(true);
            m_ClaimedIcon.gameObject.SetActive(false);
        }
	}
    
    public void ButtonReward()
    {
        RewardTooltip.Get().OpenTooltip(DraftDungeonManager.Instance.GetFloorItems(m_FloorIndex, true), null, "TXT_UI_QuickLoot_PossibleRewards");
	}

    public void ButtonEnemies()
    {
        m_EnemiesToolTip.Initialize(m_FloorIndex, m_Floor);
	}
}
