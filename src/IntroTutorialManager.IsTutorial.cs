/*
 * Runs two intro-tutorial coroutines: one spotlights a battle character's affinity anchor with a
 * dialog until the left mouse button is released, and the other holds tutorial UI state and a
 * shared flag for four seconds.
 */
using System.Collections;
using System.Collections.Generic;

using ServerObjects;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;
using static Batman_Raptor_UIStateEvent;
using static ControlmapSet;

public partial class IntroTutorialManager : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every instance; it is true only during TutorialUIStateRoutine's
    /// four-second wait.
    /// </summary>
    public static bool isTutorial = false;

    private IEnumerator ShowAffinityTutorial(int targetClass, bool strongOrWeak)
    {
        BattleCharacter character = BattleManager.GetAllCurrentCharacters().Find(x => x.character.classID == targetClass);
        // If no character has that class, or it has no UI handler, the coroutine ends without
        // touching the overlay.
        if (character == null || character.currentUIHandler == null)
        {
            yield break;
        }

        overlay.specialActionPropertyDialog.SetActive(true);
        var anchor = character.currentUIHandler.GetTutorialAffinityAnchor();
        overlay.Focus(anchor, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0.5f, 0.5f), new Vector3(0.5f, 0.5f, 1f), null);
        overlay.ShowSpecialActionPropertyDialog(strongOrWeak, anchor);

        // GetMouseButtonUp is true only in the frame of release, so the coroutine polls once per
        // frame until then.
        while (!Input.GetMouseButtonUp(0))
        {
            yield return null;
        }

        overlay.specialActionPropertyDialog.SetActive(false);
        overlay.HideFocus();
    }

    private IEnumerator TutorialUIStateRoutine()
    {
        isTutorial = true;
        this.UIStateHelper_SetAllTutorialStartState();
        yield return new WaitForSeconds(4f);
        this.UIStateHelper_SetAllTutorialEndState();
        isTutorial = false;
        yield return null;
    }
}
