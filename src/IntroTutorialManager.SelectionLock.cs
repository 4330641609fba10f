using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class IntroTutorialManager : MonoBehaviour {

	static bool blockCharacterSelection = false;
	
	/// <summary>
	/// -10 is the no-lock value. It is only replaced by a positive class ID, and it is restored
	/// once the tap is accepted.
	/// </summary>
	static int lockSelectionClassID = -10;

	IEnumerator ClearOnFirstTap(Vector2 pos, string txt, int forceSelectClassID, int lockClassID) {
		bool firstTap = false;

		// Tap any highlighted area 
		overlay.tapToAttack.SetActive(true);
		overlay.tapToAttack.GetComponent<RectTransform>().anchoredPosition = pos;
		ZoopAnimation.StartZoop(overlay.zoopTapToAttack.gameObject, true);
		overlay.zoopTapToAttack.gameObject.GetComponentInChildren<Text>().text = txt;

		firstTap = false;

		if (forceSelectClassID > 0) {
			BattleCharacter bc = null;
			foreach (BattleCharacter v in BattleManager.Instance().characterManager.heroes.Values) {
				if (v.character.classID == forceSelectClassID) {
					bc = v;
					break;
				}
			}
			if (bc == null) {
				// Enemies are searched only when no hero has the class.
				foreach (Dictionary<int, BattleCharacter> subEnemies in BattleManager.Instance().characterManager.enemies.Values) {
					List<BattleCharacter> bcList = subEnemies.Values.ToList();
					foreach (BattleCharacter v in bcList) {

						if (v.character.classID == forceSelectClassID) {
							bc = v;
							break;
						}
					}
				}
			}

			if (bc != null) {
				blockCharacterSelection = false;
				// The click is only sent during an active turn and when bc is not already the
				// target.
				if (BattleManager.Instance().characterTurnManager.activeCharacter != null && BattleManager.Instance().skillManager.m_TargetedCharacter != bc) {
					BattleManager.Instance().charClicked(bc);
				}
			}
		}

		// We set this ID globally so that the player isn't able to select any other
		// character until the ID is set during the next tutorial
		if (lockClassID > 0) {
			lockSelectionClassID = lockClassID;
		}

		BattleManager.characterTapped onCharacterTapped = delegate (BattleCharacter target) {
			// With a lock, only a tap on a character of the locked class ends the wait; with the
			// no-lock value, a tap on any character does.
			if (lockSelectionClassID <= 0 || target.character.classID == lockSelectionClassID) {
				firstTap = true;
			}
		};
		BattleManager.onCharacterTapped += onCharacterTapped;
		blockCharacterSelection = false;

		// Wait for next frame to see if the tap was on the locked character
		yield return new WaitForEndOfFrame();

		while (!firstTap) {
			// If the first tap was on someone different or anywhere else on the screen
			if (Input.GetMouseButtonUp(0)) {
				overlay.HideFocus();
			}
			yield return null;
		}

		// After the player taps the first time, this clears out the tutorial overlay
		BattleManager.onCharacterTapped -= onCharacterTapped;
		overlay.tapToAttack.SetActive(false);
		lockSelectionClassID = -10;

	}

	IEnumerator ShowAoEInstruction(string txtHead, string txtBody, int skillIndex) {
		ZoopAnimation.StartZoop(overlay.zoopUseAoe.gameObject, true);
		overlay.zoopUseAoeTextHead.text = txtHead;
		overlay.zoopUseAoeTextBody.text = txtBody;

		// Character taps stay blocked until a skill is chosen.
		blockCharacterSelection = true;
		BattleUIManager.Instance ().skillSelectionPanel.tutorialSkillSelected = false;

		// The other skill button is disabled and greyed out while waiting for the selection

		GameObject iconGo = BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[skillIndex].mIconMask.gameObject;
		CreateGlowAndArrowHighlight(true, iconGo);

		
		while (BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected == false) {
			// The other button is index 0 when skillIndex is 1, and index 1 otherwise. It is
			// disabled and greyed again every frame until the tutorial skill is picked.
			if (BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[skillIndex == 1?0:1] != null) {
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[skillIndex == 1?0:1].interactable = false;
				BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[skillIndex == 1?0:1].GetComponentInChildren<UIDesaturater>().SetGreyscaled(true);
				BattleUIManager.Instance().skillSelectionPanel.mSelectionIndicator.gameObject.SetActive(false);
			}
			// The prompt is re-shown each frame in case something else hid it.
			if (overlay.zoopUseAoe.gameObject.activeInHierarchy == false) {
				overlay.zoopUseAoe.gameObject.SetActive (true);
			}
			yield return null;
		}
		blockCharacterSelection = false;
		
		overlay.zoopUseAoe.gameObject.SetActive(false);
		ClearTutorialIndicators();
	}

	// Wait until we've returned to the next wave before moving on to the remaining tutorial scripts
	IEnumerator WaitTilReturnNextWave(int targetWave)
	{
		// currentWave counts from zero and targetWave from one. For example, targetWave 3 waits
		// until currentWave is 2.
		while (BattleManager.Instance() == null || BattleManager.Instance().currentWave + 1 != targetWave)
		{
			yield return null;
		}
		// Reaching the wave number is not enough; the scripts also wait until the wave transition
		// has finished.
		while (BattleManager.GetCurrentState() == BattleManager.BattleState.TRANSITION)
		{
			yield return null;
		}
	}
}
