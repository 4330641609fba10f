/// <summary>
/// Handles behaviors for list items representing tower floors on the tower selection window.
/// </summary>

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Management script for list items that represent chances to earn a chest by succeeding at a Guild Tower battle.
/// </summary>
public partial class listItem_TowerFloor : MonoBehaviour
{
	#region Private Inspector Fields
	//*****************************************************************************
	//***** Please keep these organized in the order they currently appear in *****
	//*****************************************************************************

	// UI Elements
	[SerializeField]
	UnityEngine.UI.Text m_FloorText = null;
	/// <summary>
	/// Template restriction tile. Initialize hides it and clones it as a sibling for each
	/// restriction.
	/// </summary>
	[SerializeField]
	private listItem_TowerRestriction m_SourceRestricion = null;
	[SerializeField]
	private GameObject m_CompletedOverlay = null;
	[SerializeField]
	private GameObject m_StartBattlePanel = null;
	[SerializeField]
	private GameObject m_StruckOutPanel = null;
	[SerializeField]
	private GameObject m_LockedPanel = null;

	//Battle start buttons
	[SerializeField]
	private Button m_BattleButton = null;
	[SerializeField]
	private TooltipButton m_LockedBattleButton = null;

	//Strike reset buttons
	[SerializeField]
	private Button m_ResetStrikesButton = null;
	[SerializeField]
	private TooltipButton m_LockedResetStrikesButton = null;

	//Strike UI elements
	[SerializeField]
	private GameObject[] m_Strikes = null;
	[SerializeField]
	private Text m_ResetStrikesTimerText = null;
	[SerializeField]
	private Text m_ResetStrikesCostText;
	[SerializeField]
	private SpriteSwapper m_ResetStrikesCostIcon;
	[SerializeField]
	private TooltipButton m_TooltipButton = null;
	[SerializeField]
	private GameObject m_ChestImage = null;
	[SerializeField]
	private GameObject m_OpenChestImage = null;
	[SerializeField]
	private GameObject m_UnlockObject = null;
	[SerializeField]
	private GameObject m_Background = null;
	#endregion

	#region Private Member Fields
	// The tower floor data this list item represents.
	private GSTowerFloor m_TowerFloor = null;
	/// <summary>
	/// Pool of clones reused across Initialize calls. It only grows, and clones beyond the current
	/// restriction count are left as they were.
	/// </summary>
	private List<listItem_TowerRestriction> m_Restrictions = new List<listItem_TowerRestriction>();
	#endregion

	#region Properties
	public int FloorIndex
	{
		get
		{
			// Reads -1 until Initialize has assigned a floor.
			return (m_TowerFloor != null) ? m_TowerFloor.m_Index : -1;
		}
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Initialize this list item.
	/// </summary>
	/// <param name="towerFloor">Indicates the tower floor this list item represents.</param>
	public void Initialize(GSTowerFloor towerFloor)
	{
		m_SourceRestricion.gameObject.SetActive(false);

		m_TowerFloor = towerFloor;
		// The label adds 1, so index 0 reads as floor 1.
		LocUtil.LocalizeAndAssignText(m_FloorText, "TXT_SCRIPTS_DraftDungeon_FloorNumber", m_TowerFloor.m_Index + 1);
		// Both flags come from comparing against the manager's current index. With current index
		// 3, floor 2 is completed, floor 5 is too high, and floor 3 is neither.
		bool isCompleted = m_TowerFloor.m_Index < Singleton<TowerManager>.Instance.CurrentFloorIndex;
		bool floorTooHigh = m_TowerFloor.m_Index > Singleton<TowerManager>.Instance.CurrentFloorIndex;
		bool locked = Singleton<TowerManager>.Instance.Locked;

		for (int i = 0; i < m_TowerFloor.m_Restrictions.Length; ++i)
		{
			listItem_TowerRestriction restrictionObject = null;
			// A pooled clone at the same index is reused before a new one is created.
			if (i < m_Restrictions.Count)
			{
				restrictionObject = m_Restrictions[i];
			}
			else
			{
				// Instantiating the component clones its whole GameObject. Passing false to
				// SetParent keeps the clone's local layout under the template's parent.
				restrictionObject = GameObject.Instantiate(m_SourceRestricion);
				m_Restrictions.Add(restrictionObject);

				restrictionObject.gameObject.SetActive(true);
				restrictionObject.transform.SetParent(m_SourceRestricion.transform.parent, false);
			}

			// The current-floor flag allows the shared-unit label lookup. The tile is desaturated
			// whenever the tower is locked or this is not the current floor.
			bool success = restrictionObject.Initialize(towerFloor.m_Restrictions[i],
				Singleton<TowerManager>.Instance.CurrentFloorIndex == m_TowerFloor.m_Index,
				locked || floorTooHigh || isCompleted);
			// A failure is only logged; the loop goes on, so later restrictions are still set up.
			if (!success)
			{ 
				Debug.LogError("listItem_TowerFloor.Initialize: Restriction " + (i + 1).ToString()
					+ " on the tower floor with id \"" + m_TowerFloor.id + "\" is an unsupported type of restriction.");
			}
		}

		m_CompletedOverlay.SetActive(isCompleted);
		m_TooltipButton.gameObject.SetActive(!isCompleted);
		m_ChestImage.SetActive(!isCompleted);
		m_OpenChestImage.SetActive(isCompleted);

		// Manage background image.
		UIDesaturater.SetDesaturated(m_Background, isCompleted);

		// Manage battle control buttons.
		m_BattleButton.interactable = !locked;
		// A locked tower disables and greys the real buttons and makes the locked tooltip buttons
		// interactable instead.
		UIDesaturater.SetDesaturated(m_BattleButton.gameObject, locked);
		m_LockedBattleButton.m_Interactable = locked;
		m_ResetStrikesButton.interactable = !locked;
		UIDesaturater.SetDesaturated(m_ResetStrikesButton.gameObject, locked);
		m_LockedResetStrikesButton.m_Interactable = locked;
		UIDesaturater.SetDesaturated(m_ChestImage, locked);
		UIDesaturater.SetDesaturated(m_OpenChestImage, locked);

		// Manage base display.
		m_StartBattlePanel.SetActive(false);
		// Both panels start hidden. UpdateStrikeTimer later shows one of them on any floor it is
		// called for.
		m_StruckOutPanel.SetActive(false);
		// The locked panel covers only floors not yet reached.
		m_LockedPanel.SetActive(floorTooHigh);

		// Set up reward display.
		m_TooltipButton.SetTooltip(m_TowerFloor.m_TooltipID);

		// The new-floor marker shows only on the current floor, when that floor is new and the
		// tower is unlocked.
		m_UnlockObject.gameObject.SetActive(Singleton<TowerManager>.Instance.IsFloorNew(m_TowerFloor.id) && Singleton<TowerManager>.Instance.CurrentFloorIndex == m_TowerFloor.m_Index && !locked);
	}

	public void ButtonShowRewards()
	{
		// The reward list is flattened from the floor's multipurpose reward ID each time the
		// button is pressed.
		List<DB.CraftingDB.QuantityChanceItem> items = DB.CraftingDB.FlattenMultipurposeQC(m_TowerFloor.m_BattleRewardItemMpNameID);
		RewardTooltip.Get().OpenTooltip(items, null, "TXT_SCRIPTS_Generic_Reward");
	}

	public void UpdateStrikeResetCost()
	{
		// The cost text turns white when the reset is affordable and the out-of-resources colour
		// when it is not.
		UITintable.SetBaseColor(m_ResetStrikesCostText, Singleton<TowerManager>.Instance.CanAffordResetStrikes(false) ? Color.white : ColorConstants.outOfResources);
	}

	/// <summary>
	/// Update the amount of time until the strike count is next reduced.
	/// </summary>
	public void UpdateStrikeTimer()
	{
		int strikeCount = Singleton<TowerManager>.Instance.StrikeCount;

		// Below the strike limit, the start panel shows one lit icon per strike. For example, 2
		// strikes light m_Strikes[0] and [1].
		if (strikeCount < TowerManager.THREE_STRIKES_YOURE_OUT)
		{
			m_StartBattlePanel.SetActive(true);
			m_StruckOutPanel.SetActive(false);

			// Manage strike display.
			for (int i = 0; i < m_Strikes.Length; ++i)
			{
				m_Strikes[i].SetActive(i < strikeCount);
			}
		}
		else
		{
			m_StartBattlePanel.SetActive(false);
			m_StruckOutPanel.SetActive(true);

			// At the limit, the remaining time is written in day, hour, minute and second letters.
			m_ResetStrikesTimerText.text = TimeStringConverter.SecToString(
					Singleton<TowerManager>.Instance.TimeUntilStrikesReduced,
					TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		}
	}
	#endregion
}
