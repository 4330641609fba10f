/*
 * Shows one floor of a daily dungeon with a row of battle items, its modifiers and its lock,
 * selection and new markers. Initialize hooks the select button and hides the battle template.
 * ShowFloor binds a floor and fills battle items from a pooled list. OnClickSelectButton reads the
 * floor stored by ShowFloor and reports it with its current battle to the callback.
 */
using DB;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class listItem_DailyDungeonFloor : MonoBehaviour
{
    [SerializeField] private Text m_FloorText;
    [SerializeField] private Button m_SelectButton;
    [SerializeField] private listItem_DailyDungeonBattle m_SourceBattleListItem;
    [SerializeField] private listItem_DailyDungeonBattle m_FinalBattleListItem;
    [SerializeField] private BattleModifierList m_BattleModifierList;
    [SerializeField] private GameObject m_SelectedObject;
    [SerializeField] private GameObject m_DisabledObject;
    [SerializeField] private GameObject m_UnlockObject;
    [SerializeField] private GameObject m_ModifiersLabel;

    private GSDailyDungeonFloor m_Floor;
    private Action<GSDailyDungeonFloor, GSDailyDungeonBattle> m_SelectAction;
    private int m_CurrentBattle;
    private List<listItem_DailyDungeonBattle> m_BattleListItems = new List<listItem_DailyDungeonBattle>();

    public void Initialize(Action<GSDailyDungeonFloor, GSDailyDungeonBattle> onSelected)
    {
        m_SelectButton.onClick.AddListener(OnClickSelectButton);
        m_SelectAction = onSelected;
        m_SourceBattleListItem.gameObject.SetActive(false);
        m_SelectedObject.gameObject.SetActive(false);
    }

    public void ShowFloor(int index, GSDailyDungeonFloor floor, int currentFloor, int currentBattle, bool isCurrentDungeon, bool collectingRewards)
    {
        m_Floor = floor;
        List<GSDailyDungeonBattle> battles = m_Floor.GetBattles();

        // Current battle index is the last battle on a cleared floor, the player's battle on the
        // current floor, and 0 on a floor not yet reached. A cleared floor with five battles gives
        // 4.
        m_CurrentBattle = floor.floorIndex < currentFloor ? battles.Count - 1 : floor.floorIndex == currentFloor ? currentBattle : 0;

        m_FloorText.text = LocUtil.Localize("TXT_SCRIPTS_DraftDungeon_FloorNumber", index + 1);
        UIDesaturater.SetDesaturated(m_FloorText.gameObject, !isCurrentDungeon);
        // The dedicated final-battle item is taken out of the pool on every call. It is
        // re-inserted only at the last slot of the current floor, so other floors use plain clones
        // there.
        m_FinalBattleListItem.gameObject.SetActive(false);
        if (m_BattleListItems.Contains(m_FinalBattleListItem))
        {
            m_BattleListItems.Remove(m_FinalBattleListItem);
        }

        // Runs over the longer of the battle list and the pool: it reuses pooled items, clones the
        // template when the pool runs short and hides the surplus.
        for(int i = 0; i < battles.Count || i < m_BattleListItems.Count; ++i)
        {
            // Hide extraneous items
            if(i >= battles.Count)
            {
                m_BattleListItems[i].gameObject.SetActive(false);
            }
            else
            {
                // Add final floor battle item
                if (floor.floorIndex == currentFloor && i == battles.Count - 1)
                {
                    m_BattleListItems.Insert(i, m_FinalBattleListItem);
                }
                // If we need to create a new battle item
                else if (i >= m_BattleListItems.Count)
                {
                    listItem_DailyDungeonBattle instance = GameObject.Instantiate<listItem_DailyDungeonBattle>(m_SourceBattleListItem);
                    instance.transform.SetParent(m_SourceBattleListItem.transform.parent, false);
                    m_BattleListItems.Add(instance);
                }

                // Show battle instance
                m_BattleListItems[i].gameObject.SetActive(true);
                // Moving each shown item to the end of its parent keeps the visual order equal to
                // battle order, including the reinserted final item.
                m_BattleListItems[i].transform.SetAsLastSibling();
                m_BattleListItems[i].Initialize(m_Floor, battles[i], currentFloor, m_CurrentBattle, isCurrentDungeon);
            }
        }

        // Modifiers are read from the current battle only.
        bool hasModifiers = m_BattleModifierList.ShowModifiers(battles[m_CurrentBattle].battleID);
        m_ModifiersLabel.SetActive(hasModifiers);
        m_BattleModifierList.SetDesaturated(!isCurrentDungeon);
        // The new-floor marker is suppressed while rewards are being collected.
        m_UnlockObject.gameObject.SetActive(!collectingRewards && Singleton<DailyDungeonManager>.Instance.IsFloorNew(floor.id));
    }

    public void OnClickSelectButton()
    {
        List<GSDailyDungeonBattle> battles = m_Floor.GetBattles();
        // The index is clamped to the last battle of the floor.
        m_SelectAction(m_Floor, battles[Mathf.Min(m_CurrentBattle, battles.Count - 1)]);
    }

    public void SetSelected(bool selected, bool isCurrentDungeon)
    {
        m_SelectedObject.gameObject.SetActive(selected);

        for(int i = 0; i < m_BattleListItems.Count; i++)
        {
            // Highlights only the current battle's item, and only when the floor is selected on
            // the current dungeon.
            m_BattleListItems[i].SetSelected(selected && m_CurrentBattle == i && isCurrentDungeon);
        }
    }

    public void SetUnlocked(bool unlocked, bool isCurrentDungeon)
    {
        m_DisabledObject.gameObject.SetActive(!unlocked);
        m_BattleModifierList.SetDesaturated(!unlocked || !isCurrentDungeon);
        // Disabling the Button component blocks clicks while the floor is locked.
        m_SelectButton.enabled = unlocked;
    }
}
