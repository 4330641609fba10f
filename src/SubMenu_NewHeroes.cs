/*
 * Builds and shows a panel of newly available heroes. CheckIfMenuShouldOpen clears the hero alert
 * and walks today's schedulable character events. It adds a list item for each New or LimitedTime
 * hero that the user does not own and has not yet seen. It then marks every event as seen, so
 * later calls do not show them again. The static helpers keep per-id seen flags in PlayerPrefs as
 * integers, and Update closes the info tooltip on a left click.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public partial class SubMenu_NewHeroes : MonoBehaviour 
{
	public static string s_STATUSPROPERTY = "Character_Status_Prefs_";
    public static int s_STATICNOTIFICATIONINT = 454656;
    private static string s_StaticID = "GSCharacterStatus_PlayerPrefs_Status_ID_";
    
	public bool CheckIfMenuShouldOpen()
    {
        AlertManager.Unnotify(s_STATICNOTIFICATIONINT, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);
        bool shouldOpenSubMenu = false;
        List<CharacterEvent> characterList = GSSchedule.GetSchedulablesForCurrentDate<CharacterEvent>();
        for ( int i = 0; i < characterList.Count; i++ )
        {
            if(characterList[i].CurrentState == HeroState.New || characterList[i].CurrentState == HeroState.LimitedTime)
            {
                // A hero is listed only if the user has no unit of that class and its status has
                // not been seen before.
                if ((BlitzHelper.currentUser.GetUnitByClassID(characterList[i].ClassID) == null) && GSCharacterEvent.HasPlayerSeenThisStatus(characterList[i].id) == false )
                {
                    AddHeroToList(characterList[i]);
                    shouldOpenSubMenu = true;
                }
            }
            // This sits outside the checks, so events that were skipped (wrong state, already
            // owned) are also marked seen.
            GSCharacterEvent.PlayerHasSeenStatus(characterList[i].id);
        }

        // The tutorial still hides the panel even after items were added and the events were
        // marked seen.
        if(IntroTutorialManager.isTutorial)
        {
            shouldOpenSubMenu = false;
        }

		gameObject.SetActive(shouldOpenSubMenu);

        if (shouldOpenSubMenu)
        {
            // The scroll is reset to the left edge and stopped, but only when the content is wider
            // than the viewport and can actually scroll.
            Rect visible = m_ScrollRect.viewport.rect;
            if (visible.width < m_ScrollRect.content.rect.width)
            {
                m_ScrollRect.horizontalNormalizedPosition = 0;
                m_ScrollRect.velocity = new Vector2(0, 0);
            }
        }

        return shouldOpenSubMenu;
    }

    public void AddHeroToList(CharacterEvent chara)
    {
        GSCharacter character = GSStaticData<GSCharacter>.ByID(chara.CharacterID);
        GameObject listItem = Object.Instantiate(m_ItemPrefab);
        listItem_Character item = listItem.GetComponent<listItem_Character>();
        // The event's state is written onto the looked-up character before Setup, so the item can
        // show New or LimitedTime.
        character.heroState = chara.CurrentState;
        item.Setup(character, true, m_HeroGrid.LockedUnitSelected, true);
        item.transform.SetParent(m_ScrollBox, false);
    }

	public void CloseSubMenu()
    {
		gameObject.SetActive(false);
    }

    public void OpenInfoTooltip()
    {
        ZoopAnimation.StartZoop(m_NewHeroTooltip, true, null);
    }

    public void Update()
    {
        if (Input.GetMouseButtonDown(0) && m_NewHeroTooltip.activeSelf)
        {
            ZoopAnimation.StartZoop(m_NewHeroTooltip, false, null);
        }
    }

    public static bool HasPlayerSeenCharacter(string id)
    {
        // A missing key reads as 0, and any nonzero value counts as seen.
        int seen = PlayerPrefs.GetInt(s_StaticID + id, 0);
        if (seen != 0)
        {
            return true;
        }
        return false;
    }

    public static void PlayerHasSeenCharacter(string id)
    {
        PlayerPrefs.SetInt(s_StaticID + id, 1);
    }
}
