/*
 * Two tutorial coroutines. One spotlights a character's affinity anchor and shows a strong-or-weak
 * dialog until a click. The other holds the tutorial start UI state for four seconds, with the
 * static isTutorial flag raised, and then restores the end state.
 */
using System.Collections;
using UnityEngine;

public partial class IntroTutorialManager : MonoBehaviour
{
	private IEnumerator ShowStrongOrWeakPropertyDialog(int targetClass, bool strongOrWeak)
	{
		BattleCharacter sccA = BattleManager.GetAllCurrentCharacters().Find((BattleCharacter x) => x.character.classID == targetClass);
		// If no character has the class, or it has no UI handler, the coroutine ends without
		// showing anything.
		if (sccA != null && sccA.currentUIHandler != null)
		{
			this.overlay.specialActionPropertyDialog.SetActive(true);
			Vector2 specialActionRect_Anchor = sccA.currentUIHandler.GetTutorialAffinityAnchor();
			this.overlay.Focus(specialActionRect_Anchor, default(Vector2), default(Vector2), new Vector2(0.5f, 0.5f), new Vector3(0.5f, 0.5f, 1f), null);
			this.overlay.ShowSpecialActionPropertyDialog(strongOrWeak, specialActionRect_Anchor);
			// Polls once per frame until the left mouse button is released.
			while (!Input.GetMouseButtonUp(0))
			{
				yield return null;
			}
			this.overlay.specialActionPropertyDialog.SetActive(false);
			this.overlay.HideFocus();
		}
	}

	private IEnumerator GraphicalClutchFix()
	{
		IntroTutorialManager.isTutorial = true;
		this.UIStateHelper_SetAllTutorialStartState();
		yield return new WaitForSeconds(4f);
		this.UIStateHelper_SetAllTutorialEndState();
		IntroTutorialManager.isTutorial = false;
		yield return null;
	}
}
