/*
 * Lists the user's units in a scroll box and lets the user place them into radio-group slots.
 * Clicking a listed unit puts a fresh copy of it into the selected slot, after destroying that
 * slot's previous copy. Every frame, each listed entry that matches a placed copy is made
 * non-interactive.
 */
using System;
using Core.UI;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_HeroVault : GameMenu, IGameMenu
{
	public menu_HeroVault()
	{
		// Empty arrays let Update loop safely before Setup and Awake have run.
		m_Units = new listItem_Unit[0];
		m_ProtectedUnits = new listItem_Unit[0];
	}

	public void Setup()
	{
		m_UnitSlots.DeSelect();
		m_UnSafeScrollBox.Clear();
		m_SafeScrollBox.Clear();

		// The array is sized to the unit count, so each loop pass fills exactly one index.
		m_Units = new listItem_Unit[BlitzHelper.currentUser.units.Values.Count];

		var index = 0;
		foreach (var unit in BlitzHelper.currentUser.units.Values)
		{
			var unitItem = listItem_Unit.Instantiate(unit, false, false, 0);
			unitItem.GetComponent<ButtonBehaviour>().onClick.AddListener(() =>
			{
				// The slot index is read when the click happens. A negative index means no slot is
				// selected, and the click is then ignored.
				UnitSelected(m_UnitSlots.GetSelectedIndex(), unitItem.GetUnitInfo());
			});
			m_UnSafeScrollBox.AddItem(unitItem.GetComponent<RectTransform>());
			m_Units[index] = unitItem;

			index++;
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(
				rootIsVisible: false,
				showUsername: true,
				showCurrency: true,
				showOptions: true,
				showQuestButton: true,
				showPVEStam: true,
				showChat: true,
				showQuickLoot: false,
				overrideSorting: false,
				showExtraItems: false,
				readoutCategory: ReadoutEvent.ReadoutCategory.defaulted,
				showFriends: false,
				showItem: false,
				hideCoins: false
			);
		}
	}


	private void Awake()
	{
		// There is one protected entry per radio button, so slotIndex must be below the radio
		// group's length.
		m_ProtectedUnits = new listItem_Unit[m_UnitSlots.m_RadioGroup.Length];
	}

	private void Update()
	{
		foreach (var item in m_Units)
		{
			bool isSelected = false;
			foreach (var pItem in m_ProtectedUnits)
			{
				if (item.Equals(pItem))
				{
					isSelected = true;
					break;
				}
			}

			item.GetComponent<ButtonBehaviour>().interactable = !isSelected;
		}
	}

	private void UnitSelected(int slotIndex, Character c)
	{
		if (slotIndex < 0)
			return;

		Protect(slotIndex, c);
	}

	private void Protect(int slotIndex, Character c)
	{
		// The old copy is destroyed before its array entry is overwritten, so its GameObject is
		// not left orphaned in the slot.
		Release(slotIndex);
		m_UnitSlots.DeSelect();
		m_ProtectedUnits[slotIndex] = listItem_Unit.Instantiate(c, false, false, 0);
		m_ProtectedUnits[slotIndex].GetComponent<RectTransform>().SetParent(m_UnitSlots.m_RadioGroup[slotIndex].transform, false);
		m_ProtectedUnits[slotIndex].GetComponent<RectTransform>().SetAsFirstSibling();
	}

	private void Release(int slotIndex)
	{
		if (m_ProtectedUnits[slotIndex] != null)
		{
			Destroy(m_ProtectedUnits[slotIndex].gameObject);
		}
	}
}
