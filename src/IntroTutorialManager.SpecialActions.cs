/*
 * Runs the intro tutorial's special actions as Unity coroutines, each of which does nothing until
 * a caller iterates it. SpecialAction matches the step's specialAction string to one branch. Most
 * branches mark or highlight a UI element, limit which buttons the overlay lets through, and then
 * poll once per frame. The poll ends when the player has done the expected thing or a menu or game
 * state appears, and the branch then removes its highlights. Branches share the overlay and
 * manager fields such as easyHeroPanelDrag, missionSelected and tutorialStepPetUpgraded.
 * SkippableWait and TutorialAffinityBit are smaller pauses that end on a click, and
 * ClearTutorialIndicators removes the glow, indicator and arrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class IntroTutorialManager : MonoBehaviour
{
	/// <summary>
	/// Each branch returns only when its condition is met. Many loops have no timeout, so the
	/// tutorial waits as long as the player takes. An action string that matches no branch is
	/// logged as an error and the coroutine ends at once.
	/// </summary>
	private IEnumerator SpecialAction(TutorialStep step)
	{
        // A step with no special action finishes immediately without logging.
        if (Core.Str.IsEmpty(step.specialAction))
		{
			yield break;
		}
		Debug.LogWarning("[tutorial] starting special action: " + step.specialAction);
        
        // These summon-related actions, and any step of type "summon", are skipped entirely while
        // the user holds no items of category 4. The check runs before dispatch, so no highlight
        // is ever shown for them in that case.
        if (step.specialAction == "enableSummonerMenu" || step.specialAction == "clickSummoner" || step.type == "summon" || step.specialAction == "dragKey")
        {
            if (BlitzHelper.currentUser.GetItemCategoryCount(4) <= 0)
            {
                yield break;
            }
        }

        if (Core.Str.Equals(step.specialAction, "focusGradient"))
		{
            // The focus region is placed from the step's tip-arrow anchor data, and the step ends
            // only when the overlay button is tapped.
            overlay.Focus(step.tipArrowData.arrowAnchorPos, step.tipArrowData.arrowAnchorMin, step.tipArrowData.arrowAnchorMax, step.tipArrowData.arrowAnchorPivot, step.tipArrowData.scale);
			// The pressed flag is cleared before the button is shown, so a press left over from an
			// earlier step cannot end this wait at once.
			overlay.overlayButtonPressed = false;
			overlay.overlayButton.gameObject.SetActive(true);
			while (!overlay.overlayButtonPressed)
			{
				yield return null;
			}
			overlay.overlayButton.gameObject.SetActive(false);
			overlay.HideFocus();
		}
		else if (step.specialAction.StartsWith("waitWave"))
		{
			// Only the final character is read as the wave number, so "waitWave3" waits for wave
			// 3. Multi-digit waves cannot be expressed this way.
			int wave = Convert.ToInt32(step.specialAction.Substring(step.specialAction.Length - 1, 1));
			yield return WaitForBattleWave(wave);
		}
		else if (step.specialAction == "petTutorial_openPets")
		{
			// The three pet steps before upgrading are skipped when the user already has a pet.
			// The required target is still cleared so the overlay does not keep blocking input.
			if (UserHasPet())
			{
				overlay.ClearUITutorialRequiredTarget();
				yield break;
			}
			UITutorialType[] allowRankupButtons = new UITutorialType[]
			{
				UITutorialType.HeroMenu_PetsButton
			};
			overlay.SetAllowedButtons(allowRankupButtons);
			GameObject targetGo = null;
			// The loop yields after every lookup, so even when the preview exists at once,
			// highlighting happens one frame later.
			while (targetGo == null)
			{
				targetGo = GameObject.Find("PetPreview01");
				yield return null;
			}
			CreateGlowAndArrowHighlight(true, targetGo, step.tipArrowData);
			UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_PetsButton);
			GameObject targetGoPets = null;
			// The step completes once the pets submenu is in the scene, which means the player has
			// opened it.
			while (targetGoPets == null)
			{
				targetGoPets = GameObject.Find("Submenu_Pets");
				yield return null;
			}
			overlay.ClearUITutorialRequiredTarget();
		}
		else if (step.specialAction == "petTutorial_selectPet")
		{
			if (UserHasPet())
			{
				overlay.ClearUITutorialRequiredTarget();
				yield break;
			}
			CreateGlowAndArrowHighlight(true, GameObject.Find(step.glowFocus), step.tipArrowData);
			UITutorialType[] allowPetListButton = new UITutorialType[]
			{
				UITutorialType.Village_PetListItemButton
			};
			overlay.SetAllowedButtons(allowPetListButton);
			menu_HeroCollections heroCollection = VillageManager.Instance.GetMenu<menu_HeroCollections>();
			// The wait uses the hero collection menu's own selection state, so the menu must
			// already be open when this step starts.
			while (!heroCollection.IsPetSelected())
			{
				yield return null;
			}
			overlay.ClearUITutorialRequiredTarget();
		}
		else if (step.specialAction == "petTutorial_equipPet")
		{
			if (UserHasPet())
			{
				overlay.ClearUITutorialRequiredTarget();
				yield break;
			}
			// Both the pets submenu and its equip button must exist before the highlight can
			// target the equip control through the submenu's pet info.
			GameObject targetGoPets = null;
			while (targetGoPets == null)
			{
				targetGoPets = GameObject.Find("Submenu_Pets");
				yield return null;
			}
			GameObject targetGoPetEquip = null;
			while (targetGoPetEquip == null)
			{
				targetGoPetEquip = GameObject.Find("EquipButtonBG");
				yield return null;
			}
			CreateGlowAndArrowHighlight(true, targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip, step.tipArrowData);
			UITutorialType[] allowPetEquipButton = new UITutorialType[]
			{
				UITutorialType.Village_PetEquipButton
			};
			UIStateHelper_SetActiveForStep(UITutorialType.Village_PetEquipButton);
			overlay.SetAllowedButtons(allowPetEquipButton);
			// The upgrade button appearing is taken as the sign that the pet was equipped, because
			// it is only looked for after the equip highlight.
			GameObject targetGoPetUpgrade = null;
			while (targetGoPetUpgrade == null)
			{
				targetGoPetUpgrade = GameObject.Find("UpgradeButtonBG");
				yield return null;
			}
			ClearTutorialIndicators();
			overlay.ClearUITutorialRequiredTarget();
		}
		else if (step.specialAction == "petTutorial_upgradePet")
		{
			GameObject targetGoPets = null;
			// Unlike the other pet steps, this one gives up after about two seconds of frame time
			// if the pets submenu never appears, and it skips the upgrade prompt.
			float safety = 2f;
			while (targetGoPets == null)
			{
				targetGoPets = GameObject.Find("Submenu_Pets");
				safety -= Time.deltaTime;
				if (safety < 0f)
				{
					yield break;
				}
				yield return null;
			}
			CreateGlowAndArrowHighlight(true, targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip, step.tipArrowData);
			UITutorialType[] allowPetEquipButton = new UITutorialType[]
			{
				UITutorialType.Village_PetEquipButton
			};
			UIStateHelper_SetActiveForStep(UITutorialType.Village_PetUpgradeButton);
			overlay.SetAllowedButtons(allowPetEquipButton);
			GameObject targetGoPetUpgrade = null;
			while (targetGoPetUpgrade == null)
			{
				targetGoPetUpgrade = GameObject.Find("UpgradeButtonBG");
				yield return null;
			}
			CreateGlowAndArrowHighlight(true, targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetUpgrade, step.tipArrowData);
			UITutorialType[] allowPetUpgradeButton = new UITutorialType[]
			{
				UITutorialType.Village_PetUpgradeButton
			};
			overlay.SetAllowedButtons(allowPetUpgradeButton);
			// tutorialStepPetUpgraded is a manager field and is the only thing that ends this
			// wait.
			while (!tutorialStepPetUpgraded)
			{
				yield return null;
			}
			// Passing null releases the button restriction set above before the upgrade button's
			// tutorial state is switched off.
			overlay.SetAllowedButtons(null);
			ClearTutorialIndicators();
			overlay.ClearUITutorialRequiredTarget();
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_PetUpgradeButton, false, true);
			yield return new WaitForSeconds(1f);
		}
		else if (step.specialAction == "closeHeroMenu")
		{
			if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
			{
				VillageManager.TryGetMenu<menu_HeroCollections>().CloseMenu();
			}
			yield return new WaitForSeconds(0.5f);
		}
		else if (step.specialAction == "dragHero_MapFourthSlot")
		{
			// Runs only when the user has at least four units. With fewer, the step ends without
			// doing anything.
			if (BlitzHelper.currentUser.units.Count >= 4)
			{
				subMenu_HeroPicker heroPicker = null;
				// The fight button is disabled while the player is guided to drag a hero, so a
				// fight cannot start early.
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false, false);
				while (heroPicker == null)
				{
					heroPicker = FindObjectOfType<subMenu_HeroPicker>();
					yield return null;
				}
				heroPicker.SetTutorialLock_FourthSlot();
				// easyHeroPanelDrag stays true only while the drag hint is shown and is reset once
				// the picker reports the slot filled.
				easyHeroPanelDrag = true;
				overlay.dragHero_MapFourthSlot.SetActive(true);
				while (!heroPicker.tutorialFourthSlotDone)
				{
					yield return null;
				}
				easyHeroPanelDrag = false;
				overlay.dragHero_MapFourthSlot.SetActive(false);
			}
		}
		else if (step.specialAction == "dragHero_Map")
		{
			subMenu_HeroPicker heroPicker = null;
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false, false);
			while (heroPicker == null)
			{
				heroPicker = FindObjectOfType<subMenu_HeroPicker>();
				yield return null;
			}
			Debug.Log("Setting Tutorial Characters in Hero Picker");
			// For each unit whose class ID is 86 or 183, its unit ID is saved into slots 1 and 2
			// of the tutorial team before the picker is locked.
			foreach (Character character in BlitzHelper.currentUser.units.Values)
			{
				if (character.classID == 86)
				{
					GameUtil.SetTutorialHeroesSavedUnit(1, 1, Core.Str.EMPTY, character.unitID);
				}
				if (character.classID == 183)
				{
					GameUtil.SetTutorialHeroesSavedUnit(1, 2, Core.Str.EMPTY, character.unitID);
				}
			}
			heroPicker.SetTutorialLock();
			easyHeroPanelDrag = true;
			overlay.dragHero_Map.SetActive(true);
			while (!heroPicker.tutorialSlotDone)
			{
				yield return null;
			}
			// After the drag the fight button is enabled again and the picker is locked for
			// fighting. The step then lasts until the game state is Battle.
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, true, true);
			easyHeroPanelDrag = false;
			overlay.dragHero_Map.SetActive(false);
			heroPicker.SetTutorialFightLock();
			while (GameStateManager.GetGameState() != GameState.Battle)
			{
				yield return null;
			}
		}
		else if (step.specialAction == "dragHero_SideQuest")
		{
			submenu_sideQuestTeamSelect heroPicker = null;
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, false, false);
			while (heroPicker == null)
			{
				heroPicker = FindObjectOfType<submenu_sideQuestTeamSelect>();
				yield return null;
			}
			overlay.dragHero_SideQuest.SetActive(true);
			// Index 1 of the picker's selected units is checked, so the step ends once that slot
			// holds a valid ID.
			while (heroPicker.m_SelectedUnits[1] == submenu_sideQuestTeamSelect.INVALID_ID)
			{
				// The drag hint is hidden while the left mouse button is held, so it does not
				// cover the hero being dragged. It reappears when the button is released.
				overlay.dragHero_SideQuest.SetActive(!Input.GetMouseButton(0));
				yield return null;
			}
			overlay.dragHero_SideQuest.SetActive(false);
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, true, true);
		}
		else if (step.specialAction == "waitForBattleStart")
		{
			while (GameStateManager.GetGameState() != GameState.Battle)
			{
				yield return null;
			}
		}
		else if (step.specialAction == "clickMap")
		{
			while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
			{
				yield return null;
			}
		}
		else if (step.specialAction == "clickHeroButton")
		{
			VillageManager.Instance.CloseAllMenus();
			// Waits until the heroes button exists and is active in the hierarchy and no PvP menu
			// is open. Only then can the player be pointed at it.
			while (VillageManager.Instance.m_ButtonHeroes == null || (!VillageManager.Instance.m_ButtonHeroes.gameObject.activeInHierarchy || (VillageManager.TryGetMenu<menu_Pvp>() != null)))
			{
				yield return null;
			}
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonShop, false, false);
			if (introTutorialCamera != null)
			{
				// The intro camera is destroyed here once the village heroes button is usable.
				UnityEngine.Object.Destroy(introTutorialCamera.gameObject);
			}
			while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid))
			{
				yield return null;
			}
			// When the hero grid opens it is closed at once, and the hero collection menu is
			// opened in its place. The collection is set up on the user's unit with class ID 86,
			// which is looked up when the menu opens.
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
			VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, delegate(menu_HeroCollections menu)
			{
				menu.Setup(true, BlitzHelper.currentUser.GetUnitByClassID(86).unitID);
			});
		}
		else if (step.specialAction == "clickSilverKey")
		{
			// Both loops poll each frame, first for the shop and then for its confirm dialog,
			// because the dialog can appear after the shop.
			menu_Shop aShop = null;
			while (aShop == null)
			{
				aShop = VillageManager.TryGetMenu<menu_Shop>();
				yield return null;
			}
			menu_ShopBuyConfirm buyConfirmRef = null;
			while (buyConfirmRef == null)
			{
				buyConfirmRef = aShop.GetConfirmMenu();
				yield return null;
			}
			buyConfirmRef.SetupTutorialState();
			Button buyButton = buyConfirmRef.GetBuyButton();
			// The arrow for the buy button uses fixed centre anchors and offset values instead of
			// the step's tip-arrow data.
			CreateGlowAndArrowHighlight(true, buyButton.gameObject, new TipArrowData(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(2f, -20f), default(Vector2)));
			while (!buyConfirmRef.tutorialButtonPressed)
			{
				yield return null;
			}
			ClearTutorialIndicators();
			// Highlights are cleared as soon as the button is pressed. The shop is closed only
			// after it reports the key bought and a further 1.2 seconds pass.
			while (!aShop.TutorialKeyBought)
			{
				yield return null;
			}
			yield return new WaitForSeconds(1.2f);
			aShop.CloseMenu();
		}
        else if (step.specialAction == "clickHero")
        {
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);
            while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroCollection))
            {
                yield return null;
            }
        }
		else if (step.specialAction == "clickBack")
		{
			// Nothing to go back from when the village home is already showing.
			if (VillageManager.Instance.AtVillageHome())
			{
				yield break;
			}
			overlay.specialActionBack.SetActive(true);
			bool backClicked = false;
			// The local flag is captured by this handler, and the handler is removed after the
			// wait so later overlay events do not reach a finished step.
			IntroTutorialOverlay.OnSpecialActionComplete onBackClicked = delegate()
			{
				backClicked = true;
			};
			overlay.SpecialActionComplete += onBackClicked;
			while (!backClicked)
			{
				yield return null;
			}
			// Both hero menus are closed after the back click, whichever of them is open.
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
			overlay.SpecialActionComplete -= onBackClicked;
		}
		else if ("clickSkill" == step.specialAction)
		{
			menu_HeroCollections heromenuRef = null;
			while (heromenuRef == null)
			{
				heromenuRef = VillageManager.TryGetMenu<menu_HeroCollections>();
				yield return null;
			}
			UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_SkillsButton);
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_SkillsButton, true);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_SkillsButton, true, step.tipArrowData.arrowText);
			while (!heromenuRef.IsSkillMenuOpen())
			{
				yield return null;
			}
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_SkillsButton, false);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_SkillsButton, false, null);
		}
		else if ("clickXP" == step.specialAction)
		{
			menu_HeroCollections heroCollection = VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection);
			UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_ExpMenuButton);
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_ExpMenuButton, true);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_ExpMenuButton, true, step.tipArrowData.arrowText);
			while (!heroCollection.IsXPItemMenuOpen())
			{
				yield return null;
			}
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_ExpMenuButton, false);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_ExpMenuButton, false, null);
		}
		else if ("applyXP" == step.specialAction)
		{
            // Category 9 items are counted before any prompt is shown.
            if (BlitzHelper.currentUser.GetItemCategoryCount(9) <= 0)
            {
                // user currently doesn't have an xp item, just skip this step, they can use an item later
                yield break;
            }

            // The total of displayExp over all units is the baseline. Any change to it in either
            // direction counts as the player having used the item.
            int startingTotalHeroXP = 0;
			foreach (KeyValuePair<int, Character> i in BlitzHelper.currentUser.units)
			{
				startingTotalHeroXP += i.Value.displayExp;
			}
			UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_UseExpButton);
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, true);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, true, step.tipArrowData.arrowText);
			int currentTotalHeroXP = 0;
			// The total is recomputed once per frame, so the step ends on the first frame in which
			// it differs from the baseline.
			do
			{
				currentTotalHeroXP = 0;
				foreach (KeyValuePair<int, Character> j in BlitzHelper.currentUser.units)
				{
					currentTotalHeroXP += j.Value.displayExp;
				}
				yield return null;
			}
			while (currentTotalHeroXP == startingTotalHeroXP);
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, false);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, false, null);
			// The four-second pause gives the XP change time to show before the next step.
			yield return new WaitForSeconds(4f);
		}
		else if ("closeXpMenu" == step.specialAction)
		{
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
		}
		else if ("clickSummoner" == step.specialAction)
		{
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonSummon);
			// The portal effect is only triggered when a SummonPortalBehaviour exists in the
			// scene. The step itself waits for the summoner menu either way.
			if (FindObjectOfType<SummonPortalBehaviour>() != null)
			{
				FindObjectOfType<SummonPortalBehaviour>().TutorialShowFx();
			}
			CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonSummon.gameObject, step.tipArrowData);
			while (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
			{
				yield return null;
			}
			Debug.LogWarning("summoner clicked");
		}
		else if ("clickTower" == step.specialAction)
		{
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonTower);
			CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonTower.gameObject, step.tipArrowData);
			while (VillageManager.TryGetMenu<menu_Tower>() == null)
			{
				yield return null;
			}
			Debug.LogWarning("tower clicked");
		}
		else if ("showPotion" == step.specialAction)
		{
			overlay.potion.SetActive(true);
		}
		else if ("givePotion" == step.specialAction)
		{
			// Sends a server request to add one of item 453 and hides the potion shown by the
			// showPotion step. No reply is waited for.
			ServerManager.Instance.SendMSG_addItem(453, 1, false, null);
			overlay.potion.SetActive(false);
		}
		else if ("forceMapLocationCaer1" == step.specialAction)
		{
			// Stored preferences choose location 1 and mission 0, so the map opens on them the
			// next time it reads these keys.
			BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 1);
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);
		}
		else if ("realClickMap" == step.specialAction)
		{
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
			menu_Map mmap = null;
			while (mmap == null)
			{
				mmap = VillageManager.TryGetMenu<menu_Map>();
				yield return null;
			}
		}
		else if ("realClickQuests" == step.specialAction)
		{
			bool goalCompleteResponse = false;
			int activeGoalID = 0;
			// Finds the active quest with questID 1, sets its local progress to complete and keeps
			// its ID to report. If none matches, the ID reported stays 0.
			for (int g = 0; g < BlitzHelper.currentUser.activeQuests.Length; g++)
			{
				if (BlitzHelper.currentUser.activeQuests[g].questID == 1)
				{
					BlitzHelper.currentUser.activeQuests[g].progress = 1f;
					activeGoalID = BlitzHelper.currentUser.activeQuests[g].ID;
					break;
				}
			}
			ServerManager.Instance.SendMSG_setDailyGoalProgress(new ServerManager.GoalProgressObj[]
			{
				new ServerManager.GoalProgressObj(activeGoalID, 1f)
			}, delegate(ServerObjects.ServerObj_Response resp)
			{
				goalCompleteResponse = true;
			});
			// The callback sets the flag whatever the server's response holds, so the step moves
			// on after any reply.
			while (!goalCompleteResponse)
			{
				yield return null;
			}
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonGoals);
			PointText(I2.Loc.ScriptLocalization.Tutorial_GOALS_OpenTheGoalsMenu.ToUpper(), new Vector2(-235f, -11f));
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, true);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, true, "Tutorial_GOALS_OpenTheGoalsMenu");
			menu_DailyGoalsAndAchievements dqMenu = null;
			while (dqMenu == null)
			{
				dqMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
				yield return null;
			}
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, false);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, false, null);
			// Waiting for the end of the frame after the goals menu appears gives it a frame
			// before SetupForTutorial runs.
			yield return new WaitForEndOfFrame();
			dqMenu.SetupForTutorial();
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonCollectTutorialGoal, true, true);
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonCollectTutorialGoal, true);
			// The goals button is disabled once its menu is open, and only the collect button
			// stays enabled and glowing.
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonGoals, false, false);
			if (VillageManager.Instance != null && VillageManager.Instance.m_GoalsTutorialStateHandler != null)
			{
				VillageManager.Instance.m_GoalsTutorialStateHandler.SetUIType(UITutorialType.Village_ButtonGoals);
			}
			yield return new WaitForEndOfFrame();
		}
		else if ("realClickStore" == step.specialAction)
		{
			CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonStore.gameObject, step.tipArrowData);
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonShop);
			while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Shop))
			{
				yield return null;
			}
			// The shop is reported open before its menu object is fetched, so the step waits one
			// more frame and then polls for it. Only then does it switch the shop to the keys
			// category in tutorial mode.
			yield return new WaitForEndOfFrame();
			menu_Shop aShop = null;
			while (aShop == null)
			{
				aShop = VillageManager.TryGetMenu<menu_Shop>();
				yield return null;
			}
			aShop.SetMenuState(menu_Shop.StoreCategory.keys, false, LocalUser.UserResoureType.none);
			aShop.IsTutorial = true;
		}
		else if ("waitForMapUnlock" == step.specialAction)
		{
			// Skipped unless the map is open. When it is open, the step waits first for the
			// carousel and then for any island unlock sequence to finish.
			if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
			{
				menu_Map mapMenu = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);
				while (!mapMenu.m_CarouselReady)
				{
					yield return null;
				}
				while (menu_Map.s_PlayingIslandUnlockSequence)
				{
					yield return null;
				}
			}
		}
		else if ("selectMission" == step.specialAction)
		{
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapMissionSelect, true, true);
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
			// missionSelected is cleared before and after the wait, so a value left by an earlier
			// step cannot end it and the next step starts clear.
			missionSelected = false;
			int timUnitID = BlitzHelper.currentUser.GetUnitByClassID(86).unitID;
			int natUnitID = BlitzHelper.currentUser.GetUnitByClassID(183).unitID;
			// The units with class IDs 86 and 183 are written into team slots 1 and 2 before the
			// map is opened.
			PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 1), timUnitID);
			PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 2), natUnitID);
			menu_Map menuMapRef = null;
			while (menuMapRef == null)
			{
				menuMapRef = VillageManager.TryGetMenu<menu_Map>();
				yield return null;
			}
			// A forceMissionIndex above zero chooses that mission and locks selection. Zero or
			// less leaves the player free to choose.
			if (step.forceMissionIndex > 0)
			{
				menuMapRef.TutorialSetMission(step.forceMissionIndex);
				menuMapRef.TutorialLockMissionSelection();
			}
			while (!missionSelected)
			{
				yield return null;
			}
			menuMapRef.TutorialUnlockMissionSelection();
			missionSelected = false;
		}
		else if ("collectReaverQuest" == step.specialAction)
		{
			submenu_DailyGoals dqMenu = null;
			while (dqMenu == null)
			{
				dqMenu = FindObjectOfType<submenu_DailyGoals>();
				yield return null;
			}
			// The step ends when the goals menu stops collecting the tutorial goal, once the daily
			// goals submenu exists.
			while (menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal)
			{
				yield return null;
			}
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonCollectTutorialGoal, false);
		}
		else if ("leaveDailyQuests" == step.specialAction)
		{
			menu_DailyGoalsAndAchievements dqMenu = null;
			// Searches for the goals menu for about three seconds of frame time and then gives up.
			// It then waits one more second and closes the menu only if it was found.
			float timeouttest = 3f;
			while (dqMenu == null)
			{
				dqMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
				timeouttest -= Time.deltaTime;
				if (timeouttest < 0f)
				{
					break;
				}
				yield return null;
			}
			yield return new WaitForSeconds(1f);
			if (dqMenu != null)
			{
				dqMenu.CloseMenu();
			}
		}
		else
		{
			Debug.LogError(string.Format("IntroTutorialManager.SpecialAction: Unknown special action {0}.", step.specialAction));
		}
	}

	/// <summary>
	/// The duration is measured in real time from the call, so timeScale does not affect it and the
	/// unskippable part counts toward it. With durationSeconds 5 and nonSkipableDuration 1, clicks
	/// in the first second are ignored, a new click between 1 and 5 seconds ends the wait, and
	/// otherwise it ends at 5 seconds.
	/// </summary>
	private IEnumerator SkippableWait(float durationSeconds, float nonSkipableDuration = 0f)
	{
		float time = Time.realtimeSinceStartup;
		if (nonSkipableDuration > 0f)
		{
			yield return new WaitForSecondsRealtime(nonSkipableDuration);
		}
		// First waits for any press that is still held to be released, so the click that started
		// the wait cannot skip it. Only a fresh press after that counts.
		while (Input.GetMouseButton(0) && Time.realtimeSinceStartup - time < durationSeconds)
		{
			yield return null;
		}
		while (!Input.GetMouseButtonDown(0) && Time.realtimeSinceStartup - time < durationSeconds)
		{
			yield return null;
		}
		yield break;
	}

    private IEnumerator TutorialAffinityBit(bool strongOrWeak, int targetClass)
    {
        // Uses the first current battle character whose class ID matches targetClass. If none
        // matches, or it has no UI handler, the coroutine ends without showing anything.
        BattleCharacter targetCharacter = BattleManager.GetAllCurrentCharacters().Find(x => x.character.classID == targetClass);
        if (targetCharacter != null && targetCharacter.currentUIHandler != null)
        {
            overlay.specialActionPropertyDialog.SetActive(true);
            Vector2 anchoredPostion = targetCharacter.currentUIHandler.GetTutorialAffinityAnchor();
            // The focus and the property dialog are placed at the character's affinity anchor. The
            // flag tells the dialog whether to show the strong or the weak case.
            overlay.Focus(anchoredPostion, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0.5f, 0.5f), new Vector3(0.5f, 0.5f, 1f));
            overlay.ShowSpecialActionPropertyDialog(strongOrWeak, anchoredPostion);
            // Closes on mouse-button release, not press, so the same touch that ends the dialog
            // has finished before the next step reads input.
            while (!Input.GetMouseButtonUp(0))
            {
                yield return null;
            }

            overlay.specialActionPropertyDialog.SetActive(false);
            overlay.HideFocus();
        }
        yield break;
    }

    /// <summary>
    /// Each object is destroyed only if it is set. The general arrow is hidden either way, so this
    /// is also used after steps that showed only the arrow.
    /// </summary>
    private void ClearTutorialIndicators()
	{
		if (this.glowTest != null)
		{
			UnityEngine.Object.Destroy(this.glowTest);
		}
		if (this.indicatorTest != null)
		{
			UnityEngine.Object.Destroy(this.indicatorTest);
		}
		this.overlay.arrowGeneral.gameObject.SetActive(false);
	}
}
