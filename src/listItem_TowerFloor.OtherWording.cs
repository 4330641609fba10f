/*
 * Draws one tower floor row. It compares the floor's index with TowerManager's current floor to
 * mark the floor as completed, current or locked, then applies that state and the tower-wide lock
 * to the restriction icons, overlays, chest images and buttons. Restriction items are pooled: the
 * hidden source item is cloned when needed and kept in m_Restrictions for reuse on later calls.
 * UpdateStrikeTimer and UpdateStrikeResetCost refresh the strike panels and the reset cost color
 * from TowerManager's strike state. ButtonShowRewards lists the floor's battle rewards in a
 * tooltip.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_TowerFloor : MonoBehaviour
{
    /// <summary>
    /// Returns -1 until Initialize has assigned a floor.
    /// </summary>
    public int FloorIndex { get { return m_TowerFloor == null ? -1 : m_TowerFloor.m_Index; } } 
    
    public void Initialize(GSTowerFloor towerFloor)
    {
        // The source item only serves as a template; the clones are switched on below.
        m_SourceRestricion.gameObject.SetActive(false);
        m_TowerFloor = towerFloor;
        // The index is zero-based, so index 0 is shown as floor 1.
        m_FloorText.LocalizeAndAssignText("TXT_SCRIPTS_DraftDungeon_FloorNumber", m_TowerFloor.m_Index + 1);

        // At most one of completed, current or locked holds, because each compares the same index
        // against the current floor.
        bool on_a_completed_floor = m_TowerFloor.m_Index < TowerManager.Instance.CurrentFloorIndex;
        bool on_a_locked_floor    = m_TowerFloor.m_Index > TowerManager.Instance.CurrentFloorIndex;
        bool tower_locked         = TowerManager.Instance.Locked;
        for (int i = 0; i < m_TowerFloor.m_Restrictions.Length; ++i)
        {
            listItem_TowerRestriction itr = null;
            if (i < m_Restrictions.Count)
            {
                itr = m_Restrictions[i];
            }
            else
            {
                itr = GameObject.Instantiate<listItem_TowerRestriction>(m_SourceRestricion);
                m_Restrictions.Add(itr);
                itr.gameObject.SetActive(true);
                // Passing false keeps the clone's local layout values instead of preserving its
                // world position.
                itr.transform.SetParent(m_SourceRestricion.transform.parent, false);
            }

            // The last argument is true when the tower or the floor is locked, and otherwise tells
            // whether the floor is completed, so only the current floor of an unlocked tower keeps
            // full color.
            bool initialized = itr.Initialize(towerFloor.m_Restrictions[i], TowerManager.Instance.CurrentFloorIndex == m_TowerFloor.m_Index, tower_locked || on_a_locked_floor ? true : on_a_completed_floor);
            // An unsupported restriction is only logged, and the loop goes on with the next one.
            if (!initialized)
            {
                Debug.LogError(("listItem_TowerFloor.Initialize: Restriction "

                                + (i + 1).ToString()
                                + " on the tower floor with id \""
                                + m_TowerFloor.id
                                + "\" is an unsupported type of restriction."));
            }
        }

        // Completed floors show the overlay and the open chest and hide the tooltip button and the
        // closed chest.
        m_CompletedOverlay.SetActive(on_a_completed_floor);
        m_TooltipButton.gameObject.SetActive(!on_a_completed_floor);
        m_ChestImage.SetActive(!on_a_completed_floor);
        m_OpenChestImage.SetActive(on_a_completed_floor);
        
        UIDesaturater.SetDesaturated(m_Background, on_a_completed_floor);

        // Each real button is disabled and greyed out while the tower is locked, and its m_Locked
        // counterpart is made interactable in exactly that case.
        m_BattleButton.interactable = !tower_locked;
        UIDesaturater.SetDesaturated(m_BattleButton.gameObject, tower_locked);
        m_LockedBattleButton.m_Interactable = tower_locked;

        m_ResetStrikesButton.interactable = !tower_locked;
        UIDesaturater.SetDesaturated(m_ResetStrikesButton.gameObject, tower_locked);
        m_LockedResetStrikesButton.m_Interactable = tower_locked;
        
        UIDesaturater.SetDesaturated(m_ChestImage, tower_locked);
        UIDesaturater.SetDesaturated(m_OpenChestImage, tower_locked);

        // Both strike panels start hidden here; UpdateStrikeTimer turns the matching one on.
        m_StartBattlePanel.SetActive(false);
        m_StruckOutPanel.SetActive(false);
        m_LockedPanel.SetActive(on_a_locked_floor);
        m_TooltipButton.SetTooltip(m_TowerFloor.m_TooltipID);

        // The unlock marker shows only on the current floor, only if that floor is new and the
        // tower is unlocked.
        m_UnlockObject.gameObject.SetActive(TowerManager.Instance.IsFloorNew(m_TowerFloor.id) && TowerManager.Instance.CurrentFloorIndex == m_TowerFloor.m_Index && !tower_locked);
    }

    public void ButtonShowRewards()
    {
        var crafty_reward_items = DB.CraftingDB.FlattenMultipurposeQC(m_TowerFloor.m_BattleRewardItemMpNameID);
        RewardTooltip.Get().OpenTooltip(crafty_reward_items, title: "TXT_SCRIPTS_Generic_Reward");
    }

    public void UpdateStrikeResetCost()
    {
        var affordable = TowerManager.Instance.CanAffordResetStrikes();
        // The cost text turns to the out-of-resources color when TowerManager reports that the
        // reset can't be afforded.
        m_ResetStrikesCostText.SetBaseColor(!affordable ? ColorConstants.outOfResources : Color.white);
    }

    public void UpdateStrikeTimer()
    {
        int strikeCount = TowerManager.Instance.StrikeCount;

        // Below the limit the battle panel shows one lit marker per strike; with 2 strikes,
        // markers 0 and 1 are on and the rest are off.
        if (strikeCount < TowerManager.THREE_STRIKES_YOURE_OUT)
        {
            m_StartBattlePanel.SetActive(true);
            m_StruckOutPanel.SetActive(false);

            for (int i = 0; i < m_Strikes.Length; ++i)
                m_Strikes[i].SetActive(i < strikeCount);
        }
        else
        {
            m_StartBattlePanel.SetActive(false);
            m_StruckOutPanel.SetActive(true);
            // At the limit the struck-out panel shows a day, hour, minute and second countdown
            // until strikes are reduced.
            m_ResetStrikesTimerText.text = TimeStringConverter.SecToString(TowerManager.Instance.TimeUntilStrikesReduced, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }
    }
}
