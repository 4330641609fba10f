/*
 * Fills the gear list items for a character and tracks which gear slot the info popup shows.
 * Setup, slot clicks and OnDisable all write the shared current slot. Switching to another
 * character or disabling resets it to None and hides the popup.
 */
using UnityEngine;

public partial class subMenu_HeroGear : MonoBehaviour
{
	public void Setup(Character character)
	{
		if (m_Character != character)
		{
			m_CurrentSlot = GearSlot.None;
			m_GearInfoPopup.gameObject.SetActive(false);
		}
		m_Character = character;
		if (GearSlot.None != m_CurrentSlot)
		{
			m_GearInfoPopup.Setup(m_Character, m_CurrentSlot);
		}
		SetUpGearListItems();
	}

	private void SetUpGearListItems()
	{
		// Slot values start at 1, so slot i maps to list item i - 1. For example, slot 3 is shown
		// by m_GearListItems[2].
		for (int i = 1; i < GSGearUpgrade.GEAR_SLOTS.Length; i++)
		{
			int itemIndex = i - 1;
			if (itemIndex >= 0)
			{
				listItem_Gear gearItem = m_GearListItems[itemIndex];
				if (gearItem != null)
				{
					gearItem.Initialize(m_Character, (GearSlot)i);
				}
			}
		}
	}

	public void OnGearClicked(int slot)
	{
		DeselectAllSlots();
		m_CurrentSlot = (GearSlot)slot;
		m_GearInfoPopup.Setup(m_Character, m_CurrentSlot);
		int itemIndex = (int)(m_CurrentSlot - 1);
		if (itemIndex >= 0)
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
			m_GearListItems[itemIndex].Select();
		}
	}

	public void DeselectAllSlots()
	{
		for (int i = 0; i < m_GearListItems.Length; i++)
		{
			m_GearListItems[i].Deselect();
		}
	}

	private void OnDisable()
	{
		m_CurrentSlot = GearSlot.None;
		m_GearInfoPopup.gameObject.SetActive(false);
	}
}
