/*
 * Builds one floor row in the daily dungeon view and keeps a pool of battle markers under it.
 * ShowFloor works out which battle is current for this floor, then reuses, clones or hides pooled
 * markers to match the floor's battles. On the player's current floor it puts a special marker in
 * the final slot. It also shows that battle's modifiers and a "new floor" marker. Selecting the
 * row passes the floor and its current battle to the callback set in Initialize, and SetSelected
 * and SetUnlocked adjust highlights and the select button.
 */
using Core;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_DailyDungeonFloor : MonoBehaviour
{
	public		void					Initialize(Action<GSDailyDungeonFloor, GSDailyDungeonBattle> onSelected)
	{
		m_SelectButton.onClick.AddListener(OnClickSelectButton);

		m_SelectAction = onSelected;

		// The source marker is only a template for clones and stays hidden.
		m_SourceBattleListItem.gameObject.SetActive(false);

		m_SelectedObject.gameObject.SetActive(false);
	}

	public		void					ShowFloor(int index, GSDailyDungeonFloor floor, int currentFloor, int currentBattle, bool isCurrentDungeon, bool collectingRewards)
	{
		m_Floor = floor;

		List<GSDailyDungeonBattle> battles = m_Floor.GetBattles();

		// A cleared floor points at its last battle, the current floor at the player's battle, and
		// a later floor at its first. For a cleared floor with 4 battles that is index 3.
		m_CurrentBattle = (floor.floorIndex < currentFloor) ? battles.Count - 1
			: (floor.floorIndex == currentFloor) ? currentBattle : 0;

		m_FloorText.text = LocUtil.Localize("TXT_SCRIPTS_DraftDungeon_FloorNumber", index + 1);
		m_FloorText.gameObject.SetDesaturated(!isCurrentDungeon);

		// The final marker is taken out of the pool each time and only put back for the current
		// floor, so other floors use ordinary clones.
		m_FinalBattleListItem.gameObject.SetActive(false);

		if (m_BattleListItems.Contains(m_FinalBattleListItem))
		{
			m_BattleListItems.Remove(m_FinalBattleListItem);
		}

		// Runs to the larger of the battle count and the pool size, so spare pooled markers from a
		// longer floor are hidden.
		for (int i = 0; i < battles.Count || i < m_BattleListItems.Count; ++i)
		{
			if (i >= battles.Count)
			{
				m_BattleListItems[i].gameObject.SetActive(false);
			}
			else
			{
				if (floor.floorIndex == currentFloor && i == battles.Count - 1)
				{
					// Inserting shifts the marker that was at this index one slot on, and the loop
					// then hides it as surplus, since its index is past the last battle.
					m_BattleListItems.Insert(i, m_FinalBattleListItem);
				}
				else if (i >= m_BattleListItems.Count)
				{
					listItem_DailyDungeonBattle newItem = GameObject.Instantiate(m_SourceBattleListItem);
					newItem.transform.SetParent(m_SourceBattleListItem.transform.parent, false);

					m_BattleListItems.Add(newItem);
				}

                m_BattleListItems[i].gameObject.SetActive(true);
                // Moved to the end of its siblings in list order, so on-screen order follows
                // battle order even after an insert or reuse.
                m_BattleListItems[i].transform.SetAsLastSibling();
                m_BattleListItems[i].Initialize(m_Floor, battles[i], currentFloor, m_CurrentBattle, isCurrentDungeon);
            }
		}

		// Modifiers come from the floor's current battle, and the label only shows when the
		// modifier list reported showing something.
		bool showedModifiers = m_BattleModifierList.ShowModifiers(battles[m_CurrentBattle].battleID);

		m_ModifiersLabel.SetActive(showedModifiers);

		m_BattleModifierList.SetDesaturated(!isCurrentDungeon);

		m_UnlockObject.gameObject.SetActive(!collectingRewards && Singleton<DailyDungeonManager>.Instance.IsFloorNew(floor.id));
	}

	public		void					OnClickSelectButton()
	{
		List<GSDailyDungeonBattle> battles = m_Floor.GetBattles();

		// The index is clamped to the last battle before it is used.
		m_SelectAction(m_Floor, battles[Mathf.Min(m_CurrentBattle, battles.Count - 1)]);
	}

	public		void					SetSelected(bool selected, bool isCurrentDungeon)
	{
		m_SelectedObject.gameObject.SetActive(selected);

		for (int i = 0; i < m_BattleListItems.Count; ++i)
		{
			// Only the marker at the current battle index is highlighted, and only for the running
			// dungeon. Pool index matches battle index because ShowFloor fills the pool in battle
			// order.
			m_BattleListItems[i].SetSelected(selected && m_CurrentBattle == i && isCurrentDungeon);
		}
	}

	public		void					SetUnlocked(bool unlocked, bool isCurrentDungeon)
	{
		m_DisabledObject.gameObject.SetActive(!unlocked);
		m_BattleModifierList.SetDesaturated(!unlocked || !isCurrentDungeon);
		// Turning the button component off stops the row from being selected while locked.
		m_SelectButton.enabled = unlocked;
	}
}
