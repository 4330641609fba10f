/*
 * Displays one floor of a tower mode: its number, character restrictions, reward chest, battle and
 * strike-reset buttons, and strike state. Initialize compares the floor index with
 * TowerManager.Instance.CurrentFloorIndex. Lower floors count as completed, higher floors show the
 * locked panel, and only the current floor can show the new-floor marker and shared-unit labels.
 * Restriction displays are cloned from a hidden source and kept in m_Restrictions, so later
 * Initialize calls reuse them. Initialize hides both strike panels, so UpdateStrikeTimer must run
 * afterwards to show either one.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;

public partial class listItem_TowerFloor : MonoBehaviour 
{
    public int FloorIndex 
	{
		get
		{
			// Returns -1 before Initialize has assigned a floor.
			return m_TowerFloor == null ? -1 : m_TowerFloor.m_Index;
		}
	}

	public void Initialize(GSTowerFloor towerFloor)
	{
        // The source stays hidden as a template, and only its clones are activated.
        m_SourceRestricion.gameObject.SetActive(false);

		m_TowerFloor = towerFloor;
		
        // The index is zero-based but shown one-based, so index 0 reads as floor 1.
        LocUtil.LocalizeAndAssignText(m_FloorText, "TXT_SCRIPTS_DraftDungeon_FloorNumber", m_TowerFloor.m_Index + 1);
		
		bool completed = m_TowerFloor.m_Index < TowerManager.Instance.CurrentFloorIndex;
        bool showLockedSprite = m_TowerFloor.m_Index > TowerManager.Instance.CurrentFloorIndex;
        bool isArenaLocked = TowerManager.Instance.Locked;

        for (int i = 0; i < m_TowerFloor.m_Restrictions.Length; ++i)
        {
            listItem_TowerRestriction restrictionDisplay = null;
            if (i < m_Restrictions.Count)
            {
                restrictionDisplay = m_Restrictions[i];
            }
            else
            {
                restrictionDisplay = GameObject.Instantiate(m_SourceRestricion);
                m_Restrictions.Add(restrictionDisplay);
                restrictionDisplay.gameObject.SetActive(true);
                // Passing false keeps the clone's local layout when it joins the source's parent.
                restrictionDisplay.transform.SetParent(m_SourceRestricion.transform.parent, false);
            }

            // A restriction is desaturated when the arena is locked or the floor lies ahead, and
            // otherwise only when the floor is completed. This leaves the current floor of an
            // unlocked arena in full colour.
            bool restrictionInitialized = restrictionDisplay.Initialize(towerFloor.m_Restrictions[i], TowerManager.Instance.CurrentFloorIndex == m_TowerFloor.m_Index, isArenaLocked || showLockedSprite ? true : completed);
            if (restrictionInitialized == false)
            {
                Debug.LogError("listItem_TowerFloor.Initialize: Restriction " + (i + 1) + " on the tower floor with id \"" + m_TowerFloor.id + "\" is an unsupported type of restriction.");
            }
        }

        m_CompletedOverlay.SetActive(completed);

        m_TooltipButton.gameObject.SetActive(!completed); // Disable tooltip buttons when in the "battle won" state to decrease clutter and reduce chat bubble risk
		m_ChestImage.SetActive(!completed);
		m_OpenChestImage.SetActive(completed);
		UIDesaturater.SetDesaturated(m_Background, completed);
        
        m_BattleButton.interactable = !isArenaLocked;
        UIDesaturater.SetDesaturated(m_BattleButton.gameObject, isArenaLocked);
        m_LockedBattleButton.m_Interactable = isArenaLocked;

        m_ResetStrikesButton.interactable = !isArenaLocked;
        UIDesaturater.SetDesaturated(m_ResetStrikesButton.gameObject, isArenaLocked);
        m_LockedResetStrikesButton.m_Interactable = isArenaLocked;
        
        UIDesaturater.SetDesaturated(m_ChestImage, isArenaLocked);
        UIDesaturater.SetDesaturated(m_OpenChestImage, isArenaLocked);

        m_StartBattlePanel.SetActive(false);
		m_StruckOutPanel.SetActive(false);
        
        m_LockedPanel.SetActive(showLockedSprite);

        m_TooltipButton.SetTooltip(m_TowerFloor.m_TooltipID);

        // The new-floor marker needs all three conditions: the floor is flagged new, it is the
        // current floor, and the arena is unlocked.
        m_UnlockObject.gameObject.SetActive(TowerManager.Instance.IsFloorNew(m_TowerFloor.id) && TowerManager.Instance.CurrentFloorIndex == m_TowerFloor.m_Index && !isArenaLocked);
	}

	public void ButtonShowRewards()
	{
		List<CraftingDB.QuantityChanceItem> rewards = CraftingDB.FlattenMultipurposeQC(m_TowerFloor.m_BattleRewardItemMpNameID);
		RewardTooltip.Get().OpenTooltip(rewards, null, "TXT_SCRIPTS_Generic_Reward");
	}

	public void UpdateStrikeResetCost()
	{
		UITintable.SetBaseColor(m_ResetStrikesCostText, TowerManager.Instance.CanAffordResetStrikes(false) ? Color.white : ColorConstants.outOfResources);
	}

	public void UpdateStrikeTimer() 
	{
		int curStrikeCount = TowerManager.Instance.StrikeCount;
		// Below the strike limit, the start panel lights one marker per strike; for example, 2
		// strikes activates m_Strikes[0] and m_Strikes[1]. At or above the limit, the struck-out
		// panel shows the countdown instead.
		if(curStrikeCount < TowerManager.THREE_STRIKES_YOURE_OUT)
		{
			m_StartBattlePanel.SetActive(true);
			m_StruckOutPanel.SetActive(false);
			for(int i=0; i < m_Strikes.Length; ++i)
			{
				m_Strikes[i].SetActive(i < curStrikeCount);
			}
		} 
		else 
		{
			m_StartBattlePanel.SetActive(false);
			m_StruckOutPanel.SetActive(true);
			m_ResetStrikesTimerText.text = TimeStringConverter.SecToString(TowerManager.Instance.TimeUntilStrikesReduced, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		}
	}
}
