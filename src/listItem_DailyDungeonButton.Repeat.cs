/*
 * One selectable daily dungeon tab, holding its dungeon data and a selection callback. Inititalize
 * stores both and sends button clicks to the callback. SetSelected is then called on each tab to
 * compare this tab against the chosen dungeon and against the dungeon the manager reports as
 * current, and to pick images and tint to match.
 */
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_DailyDungeonButton : MonoBehaviour
{
	public		GSDailyDungeon	GetDungeonData()
	{
		return m_Dungeon;
	}


	/// <summary>
	/// Each call adds another click listener to the button.
	/// </summary>
	public		void			Inititalize(GSDailyDungeon dungeon, System.Action<GSDailyDungeon> selectedAction)
	{
		m_Dungeon = dungeon;

		LocUtil.LocalizeAndAssignText(m_Text, dungeon.dungeonName);

		m_SelectedAction = selectedAction;

		m_Button.onClick.AddListener(OnClick);
	}


	private		void			OnClick()
	{
		m_SelectedAction(m_Dungeon);
	}


	public		void			SetSelected(GSDailyDungeon selectedDungeon)
	{
		// Dungeons are matched by id string, not by object reference.
		var isSelected = Str.Equals(m_Dungeon.id, selectedDungeon.id);
		m_SelectedImage.gameObject.SetActive(isSelected);
		m_ButtonImage.gameObject.SetActive(!isSelected);
		m_InactiveImage.SetBaseColor(isSelected ? ColorConstants.invalidRed : Color.white);

		// With no current dungeon an empty id is used, so no tab is marked active.
		var currentDungeon = Singleton<DailyDungeonManager>.Instance.GetCurrentDungeon(true);
		var activeDungeonID = currentDungeon == null ? Str.EMPTY : currentDungeon.id;

		var isActive = Str.Equals(m_Dungeon.id, activeDungeonID);
		m_ActiveImage.gameObject.SetActive(isActive);
		m_InactiveImage.gameObject.SetActive(!isActive);

		// Tabs that are neither the running dungeon nor the selected one are tinted grey.
		gameObject.SetTint((isActive || isSelected) ? Color.white : Color.grey);
	}
}
