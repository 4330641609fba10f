/*
 * Drives a hero's gear panel. Setup binds a character to the gear list items, and OnGearClicked
 * records the chosen slot, highlights its item and opens the info popup for it. Switching to
 * another character, or disabling the panel, clears the slot and hides the popup.
 */
using UnityEngine;

public class subMenu_HeroGear : MonoBehaviour
{
	[SerializeField] private subMenu_GearInfoPopup m_GearInfoPopup;

	[SerializeField] private listItem_Gear[] m_GearListItems = new listItem_Gear[0];

	private Character m_Character;
	private GearSlot m_CurrentSlot;
	
	public void Setup(Character character)
	{
		// A new character drops the remembered slot and hides the popup. The same character keeps
		// its slot, and the popup is refreshed below.
		if (m_Character != character)
		{
			m_CurrentSlot = GearSlot.None;
			m_GearInfoPopup.gameObject.SetActive(false);
		}
		
		m_Character = character;
		
		if (m_CurrentSlot != GearSlot.None)
		{
			m_GearInfoPopup.Setup(m_Character, m_CurrentSlot);
		}

		SetUpGearListItems();
	}

	private void SetUpGearListItems()
	{
		// Slot value i maps to list item i - 1, so slot 1 fills item 0. Value 0 gets no item.
		for (int i = 1; i < GSGearUpgrade.GEAR_SLOTS.Length; i++)
		{
			var gearIndex = i - 1;
			if (gearIndex >= 0)
			{
				listItem_Gear gear = m_GearListItems[gearIndex];
				if (gear != null)
				{			
					gear.Initialize(m_Character, (GearSlot)i);
				}
			}
			
		}
	}


	public void OnGearClicked(int slot)
	{
		// Clearing every highlight first leaves only the clicked item selected.
		DeselectAllSlots();

		m_CurrentSlot = (GearSlot)slot;
		m_GearInfoPopup.Setup(m_Character, m_CurrentSlot);

		// so GearSlot.Weapon starts at index 1 to 0
		var index = (int)m_CurrentSlot - 1;
		if (index >= 0)
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
			m_GearListItems[index].Select();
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
