/*
 * Acts as the selector button for one daily dungeon. Inititalize stores the dungeon and the
 * selection callback, and a click passes that dungeon to the callback. SetSelected restyles the
 * button by comparing ids with the chosen dungeon and with the dungeon the manager reports as
 * current.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class listItem_DailyDungeonButton : MonoBehaviour
{
    [SerializeField] private Button m_Button;
    [SerializeField] private Text m_Text;
    [SerializeField] private Image m_SelectedImage;
    [SerializeField] private Image m_ButtonImage;
    [SerializeField] private Image m_ActiveImage;
    [SerializeField] private Image m_InactiveImage;

    private GSDailyDungeon m_Dungeon;
    private Action<GSDailyDungeon> m_SelectedAction;

    public GSDailyDungeon GetDungeonData()
    {
        return m_Dungeon;
    }

    public void Inititalize(GSDailyDungeon dungeon, Action<GSDailyDungeon> selectedAction)
    {
        m_Dungeon = dungeon;
        LocUtil.LocalizeAndAssignText(m_Text, dungeon.dungeonName);
        m_SelectedAction = selectedAction;
        m_Button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        m_SelectedAction(m_Dungeon);
    }

    public void SetSelected(GSDailyDungeon selectedDungeon)
    {
        // Selection and activity are independent, so a button can be selected but inactive. With
        // no current dungeon, the id is compared with an empty string, so no button shows as
        // active. Buttons that are active or selected keep a white tint; the rest are greyed.
        bool isSelected = Core.Str.Equals(m_Dungeon.id, selectedDungeon.id);
        m_SelectedImage.gameObject.SetActive(isSelected);
        m_ButtonImage.gameObject.SetActive(!isSelected);
        UITintable.SetBaseColor(m_InactiveImage, isSelected ? ColorConstants.invalidRed : Color.white);

        GSDailyDungeon currentDungeon = Singleton<DailyDungeonManager>.Instance.GetCurrentDungeon(true);
        string currentId = currentDungeon != null ? currentDungeon.id : Core.Str.EMPTY;

        bool isActive = Core.Str.Equals(m_Dungeon.id, currentId);
        m_ActiveImage.gameObject.SetActive(isActive);
        m_InactiveImage.gameObject.SetActive(!isActive);

        UITintable.SetTint(this.gameObject, isActive || isSelected ? Color.white : Color.grey);
    }
}
