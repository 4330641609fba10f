/*
 * Runs the intro tutorial's scripted special actions as Unity coroutines. SpecialAction reads a
 * step's specialAction string and picks one branch. Most branches set highlights, allowed buttons
 * or overlay pieces, yield frame by frame until the player's input or the game state meets that
 * branch's condition, then clear what they set. SkippableWait and TutorialAffinityBit are further
 * coroutines that hold until a click or a timeout. ClearTutorialIndicators destroys the glowTest
 * and indicatorTest objects and hides the general arrow, which several branches call once their
 * target is reached. SkipSideQuestTutorial records every side quest tutorial key and turns
 * isTutorial off.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public partial class IntroTutorialManager : MonoBehaviour
{
	/// <summary>
	/// Coroutine run once per tutorial step; it ends only when its branch's wait condition is met,
	/// so a caller that yields on it blocks the step until then. An empty specialAction, as judged
	/// by Core.Str.IsEmpty, ends it at once, and a value that matches no branch only logs an error.
	/// </summary>
	private IEnumerator SpecialAction(TutorialStep step)
	{
		if (Core.Str.IsEmpty(step.specialAction))
		{
			yield break;
		}

		Debug.LogWarning("[tutorial] starting special action: " + step.specialAction);

		// This gate runs before the dispatch below, so for these actions, and for any step whose
		// type is summon, the whole coroutine ends with nothing shown whenever the user holds no
		// items of category 4.
		if (step.specialAction == "enableSummonerMenu" || step.specialAction == "clickSummoner" || step.type == "summon" || step.specialAction == "dragKey")
		{
			//summoner menu is not unlocked yet, so don't look for it
			if (BlitzHelper.currentUser.GetItemCategoryCount(4) <= 0)
			{
				yield break;
			}
		}

		if (Core.Str.Equals(step.specialAction, "focusGradient"))
		{
			// Frames the overlay focus from the step's arrow anchor data, then blocks until the
			// overlay button is pressed.
			this.overlay.Focus(
				step.tipArrowData.arrowAnchorPos,
				step.tipArrowData.arrowAnchorMin,
				step.tipArrowData.arrowAnchorMax,
				step.tipArrowData.arrowAnchorPivot,
				step.tipArrowData.scale
			);

			// Cleared before the button is shown so a press left over from an earlier step cannot
			// end this wait on its first frame.
			this.overlay.overlayButtonPressed = false;
			this.overlay.overlayButton.gameObject.SetActive(true);

			while (!overlay.overlayButtonPressed)
			{
				yield return null;
			}

			this.overlay.overlayButton.gameObject.SetActive(false);
			this.overlay.HideFocus();
		}
		else if (step.specialAction.StartsWith("waitWave"))
		{
			//start waiting in the special action while the battle tutorial hits the wave threshold
			int wave = Convert.ToInt32(step.specialAction.Substring(step.specialAction.Length - 1, 1));
			// Only the final character of the action name is parsed, so waitWave3 waits for wave
			// 3; the step lasts until WaitForBattleWave's coroutine finishes.
			yield return this.WaitForBattleWave(wave);
		}
		else if (step.specialAction == "petTutorial_openPets")
		{
			// If the user already has a pet the pet steps are skipped, and the overlay's required
			// target is released so the tutorial is not left waiting on it.
			if (this.UserHasPet())
			{
				this.overlay.ClearUITutorialRequiredTarget();
				yield break;
			}

			UITutorialType[] allowRankupButtons = new UITutorialType[] { UITutorialType.HeroMenu_PetsButton };

			this.overlay.SetAllowedButtons(allowRankupButtons);

			// GameObject.Find returns only active objects; the loop polls every frame and yields
			// even after a hit, so at least one frame passes before the highlight appears.
			GameObject targetGo = null;
			while (targetGo == null)
			{
				targetGo = GameObject.Find("PetPreview01");
				yield return null;
			}

			this.CreateGlowAndArrowHighlight(
				true,
				targetGo,
				step.tipArrowData);

			UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_PetsButton);

			// This second poll is what ends the step: it waits for the pets submenu to appear,
			// which happens once the player opens it.
			GameObject targetGoPets = null;
			while (targetGoPets == null)
			{
				targetGoPets = GameObject.Find("Submenu_Pets");
				yield return null;
			}

			this.overlay.ClearUITutorialRequiredTarget();
		}
		else if (step.specialAction == "petTutorial_selectPet")
		{
			if (this.UserHasPet())
			{
				this.overlay.ClearUITutorialRequiredTarget();
				yield break;
			}

			// glowFocus is used as a scene object name; the highlight target is looked up once,
			// with no retry.
			this.CreateGlowAndArrowHighlight(
				true,
				GameObject.Find(step.glowFocus),
				step.tipArrowData);

			UITutorialType[] allowPetListButton = new UITutorialType[] { UITutorialType.Village_PetListItemButton };
			this.overlay.SetAllowedButtons(allowPetListButton);

			// The hero collection menu is fetched once with no wait, so it must already exist; the
			// step ends when it reports a pet selected.
			menu_HeroCollections heroCollection = VillageManager.Instance.GetMenu<menu_HeroCollections>();
			while (heroCollection.IsPetSelected() == false)
			{
				yield return null;
			}

			this.overlay.ClearUITutorialRequiredTarget();
		}
		else if (step.specialAction == "petTutorial_equipPet")
		{
			if (this.UserHasPet())
			{
				this.overlay.ClearUITutorialRequiredTarget();
				yield break;
			}

			// Both the pets submenu and the equip button background must exist before the equip
			// target from the submenu's petInfo is highlighted.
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

			this.CreateGlowAndArrowHighlight(
				true,
				targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip,
				step.tipArrowData);

			UITutorialType[] allowPetEquipButton = new UITutorialType[] { UITutorialType.Village_PetEquipButton };

			UIStateHelper_SetActiveForStep(UITutorialType.Village_PetEquipButton);

			this.overlay.SetAllowedButtons(allowPetEquipButton);

			// The step ends when UpgradeButtonBG becomes findable, taken here as the sign that the
			// pet is equipped; the highlight and required target are then cleared.
			GameObject targetGoPetUpgrade = null;
			while (targetGoPetUpgrade == null)
			{
				targetGoPetUpgrade = GameObject.Find("UpgradeButtonBG");
				yield return null;
			}

			ClearTutorialIndicators();
			this.overlay.ClearUITutorialRequiredTarget();
		}
		else if (step.specialAction == "petTutorial_upgradePet")
		{
			GameObject targetGoPets = null;
			// Unlike most polls this one is bounded: it counts down 2 seconds of frame time, about
			// 120 frames at 60 per second, and if the pets submenu still has not appeared the
			// coroutine ends with nothing highlighted and no upgrade wait.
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

			// The equip target is highlighted first; once UpgradeButtonBG exists the highlight
			// moves to the upgrade target and the allowed buttons switch to the upgrade button.
			this.CreateGlowAndArrowHighlight(
				true,
				targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip,
				step.tipArrowData);

			UITutorialType[] allowPetEquipButton = new UITutorialType[] { UITutorialType.Village_PetEquipButton };

			UIStateHelper_SetActiveForStep(UITutorialType.Village_PetUpgradeButton);

			this.overlay.SetAllowedButtons(allowPetEquipButton);

			GameObject targetGoPetUpgrade = null;
			while (targetGoPetUpgrade == null)
			{
				targetGoPetUpgrade = GameObject.Find("UpgradeButtonBG");
				yield return null;
			}

			this.CreateGlowAndArrowHighlight(
				true,
				targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetUpgrade,
				step.tipArrowData);

			UITutorialType[] allowPetUpgradeButton = new UITutorialType[] { UITutorialType.Village_PetUpgradeButton };

			this.overlay.SetAllowedButtons(allowPetUpgradeButton);

			// tutorialStepPetUpgraded is a member of this manager, so this wait ends only when
			// something outside this coroutine sets it to true.
			while (tutorialStepPetUpgraded == false)
			{
				yield return null;
			}

			this.overlay.SetAllowedButtons(null);
			ClearTutorialIndicators();
			this.overlay.ClearUITutorialRequiredTarget();

			// The upgrade button's tutorial state is switched off only after the upgrade has been
			// seen and the indicators cleared.
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_PetUpgradeButton, false, true);

			//leave a lil bit of glow time after the frame so it doesnt look robbed
			yield return new WaitForSeconds(1f);
		}
		else if (step.specialAction == "closeHeroMenu")
		{
			// TryGetMenu is checked for null before closing; the half-second wait runs whether or
			// not a menu was closed.
			if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
			{
				VillageManager.TryGetMenu<menu_HeroCollections>().CloseMenu();
			}
			yield return new WaitForSeconds(0.5f);
		}
		else if (step.specialAction == "dragHero_MapFourthSlot")
		{
			//if the user doesnt have 4 units, there isnt much point in locking the 4th slot
			if(BlitzHelper.currentUser.units.Count >= 4)
			{
				subMenu_HeroPicker heroPicker = null;

				// Fight selection is disabled while the player is steered to fill the fourth slot.
				Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false, false);

				while (heroPicker == null)
				{
					heroPicker = GameObject.FindObjectOfType<subMenu_HeroPicker>();
					yield return null;
				}

				// Locks the picker to the fourth slot and turns on easier panel dragging and the
				// drag hint; the last two are turned off again once the picker reports the fourth
				// slot filled.
				heroPicker.SetTutorialLock_FourthSlot();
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
			// Fight selection stays disabled until the picker reports the tutorial slot done, and
			// is enabled again below.
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false, false);

			while (heroPicker == null)
			{
				heroPicker = GameObject.FindObjectOfType<subMenu_HeroPicker>();
				yield return null;
			}

			Debug.Log("Setting Tutorial Characters in Hero Picker");

			// Every unit is scanned; a unit of class 86 and one of class 183 are each passed to
			// SetTutorialHeroesSavedUnit, with 1 and 2 as the second argument respectively.
			foreach (Character cha in BlitzHelper.currentUser.units.Values)
			{
				if (cha.classID == 86)  // TIM
				{
					GameUtil.SetTutorialHeroesSavedUnit(1, 1, Core.Str.EMPTY, cha.unitID);
				}
				if (cha.classID == 183) // NAT
				{
					GameUtil.SetTutorialHeroesSavedUnit(1, 2, Core.Str.EMPTY, cha.unitID);
				}
			}

			heroPicker.SetTutorialLock();
			easyHeroPanelDrag = true;

			overlay.dragHero_Map.SetActive(true);

			while (!heroPicker.tutorialSlotDone)
			{
				yield return null;
			}
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, true, true);

			easyHeroPanelDrag = false;
			overlay.dragHero_Map.SetActive(false);

			// After the slot is done the picker gets its fight lock, and the step does not end
			// until the game state becomes Battle.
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
				heroPicker = GameObject.FindObjectOfType<submenu_sideQuestTeamSelect>();
				yield return null;
			}

			overlay.dragHero_SideQuest.SetActive(true);
			// The loop ends when slot index 1 of the picker's selection is no longer INVALID_ID;
			// meanwhile the drag hint is hidden while the left button is held and shown when it is
			// released, so it does not cover a drag in progress.
			while (heroPicker.m_SelectedUnits[1] == submenu_sideQuestTeamSelect.INVALID_ID)
			{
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
			// All menus are closed first, then the step waits until the heroes button exists and
			// is active and no PvP menu is open before pointing at it.
			VillageManager.Instance.CloseAllMenus();
			while (VillageManager.Instance.m_ButtonHeroes == null
				|| !VillageManager.Instance.m_ButtonHeroes.IsActive()
				|| VillageManager.TryGetMenu<menu_Pvp>() != null)
			{
				yield return null;
			}

			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);

			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonShop, false, false);

			// The intro camera is destroyed here, once the heroes button has become the target.
			if (this.introTutorialCamera != null)
			{
				UnityEngine.Object.Destroy(this.introTutorialCamera.gameObject);
			}
			while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid))
			{
				yield return null;
			}

			// When the hero grid opens it is closed and replaced by the hero collection menu, set
			// up on the user's class 86 unit.
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
			VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, menu =>
			{
				menu.Setup(true, BlitzHelper.currentUser.GetUnitByClassID(86).unitID);
			});
		}
		else if (step.specialAction == "clickSilverKey")
		{
			// Waits for the shop, then for its buy confirm menu, to exist; neither poll has a
			// timeout.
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

			// The buy button gets a fixed arrow layout instead of the step's tipArrowData.
			this.CreateGlowAndArrowHighlight(
				true,
				buyButton.gameObject,
				new TipArrowData(
					new Vector2(0.5f, 0.5f),
					new Vector2(0.5f, 0.5f),
					new Vector2(0.5f, 0.5f),
					new Vector2(2f, -20f),
					Vector2.zero,
					null
				)
			);

			while (!buyConfirmRef.tutorialButtonPressed)
			{
				yield return null;
			}

			// Indicators go away on the button press, but the shop closes only after it reports
			// the key bought and a further 1.2 seconds pass.
			ClearTutorialIndicators();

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
			//if we are somehow back at home screen, exit early
			if (VillageManager.Instance.AtVillageHome())
			{
				yield break;
			}
			// backClicked is captured by the local handler; subscribing it to
			// SpecialActionComplete lets the overlay's back action end the loop below by setting
			// it.
			this.overlay.specialActionBack.SetActive(true);
			bool backClicked = false;
			IntroTutorialOverlay.OnSpecialActionComplete onBackClicked = () =>
			{
				backClicked = true;
			};

			//hijack the overlay callback - we know this was not set for any other reason, because it wasnt used
			//until now. setting this as a strict listener is the only way I could get the neccessary behavior
			this.overlay.SpecialActionComplete += onBackClicked;

			while (!backClicked)
			{
				yield return null;
			}

			// Both hero menus are closed after the click, and the handler is then removed so later
			// SpecialActionComplete calls do not reach it.
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);

			//unregister
			this.overlay.SpecialActionComplete -= onBackClicked;
		}
		else if (step.specialAction == "clickSkill")
		{
			menu_HeroCollections heromenuRef = null;
			while (heromenuRef == null)
			{
				heromenuRef = VillageManager.TryGetMenu<menu_HeroCollections>();
				yield return null;
			}

			// The skills button is made active, glowing and labelled with the step's arrow text
			// until the skill menu opens, then the glow and label are turned off.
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
		else if (step.specialAction == "clickXP")
		{
			// Unlike clickSkill, the menu is fetched once with no wait, so the hero collection
			// must already be open when this step starts.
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
		else if (step.specialAction == "applyXP")
		{
			//to handle skipping where a silver key xp pack was not given, there's a special determinate case
			if (BlitzHelper.currentUser.GetItemCategoryCount(9) <= 0)
			{
				yield break;
			}

			// The sum of every unit's displayExp is the baseline; the do-while recomputes it each
			// frame after at least one yield and stops at the first frame the total differs, e.g.
			// a baseline of 1200 becoming 1450 once an item is used.
			int startingTotalHeroXP = 0;

			foreach(KeyValuePair<int, Character> rank in BlitzHelper.currentUser.units)
			{
				startingTotalHeroXP += rank.Value.displayExp;
			}

			UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_UseExpButton);
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, true);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, true, step.tipArrowData.arrowText);

			int currentTotalHeroXP = 0;

			do
			{
				currentTotalHeroXP = 0;

				foreach (KeyValuePair<int, Character> rank in BlitzHelper.currentUser.units)
				{
					currentTotalHeroXP += rank.Value.displayExp;
				}

				yield return null;

			} while (currentTotalHeroXP == startingTotalHeroXP);

			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, false);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, false, null);

			//leave a lil bit of glow time after the frame so it doesnt look robbed
			yield return new WaitForSeconds(4.0f);
		}
		else if (step.specialAction == "closeXpMenu")
		{
			// Closes the hero collection menu without waiting for anything.
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
		}
		else if (step.specialAction == "clickSummoner")
		{
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonSummon);

			// The portal's tutorial effect is shown only if a SummonPortalBehaviour exists in the
			// scene.
			if (GameObject.FindObjectOfType<SummonPortalBehaviour>() != null)
			{
				GameObject.FindObjectOfType<SummonPortalBehaviour>().TutorialShowFx();
			}

			this.CreateGlowAndArrowHighlight(
				true,
				VillageManager.Instance.m_ButtonSummon.gameObject,
				step.tipArrowData);

			// The step ends when the summoner menu can be found, meaning the player has opened it.
			while (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
			{
				yield return null;
			}

			Debug.LogWarning("summoner clicked");
		}
		else if (step.specialAction == "clickTower")
		{
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonTower);

			this.CreateGlowAndArrowHighlight(
				true,
				VillageManager.Instance.m_ButtonTower.gameObject,
				step.tipArrowData);

			// Same pattern as clickSummoner: highlight the tower button and wait until the tower
			// menu can be found.
			while (VillageManager.TryGetMenu<menu_Tower>() == null)
			{
				yield return null;
			}

			Debug.LogWarning("tower clicked");
		}
		else if (step.specialAction == "showPotion")
		{
			this.overlay.potion.SetActive(true);
		}
		else if (step.specialAction == "givePotion")
		{
			// Sends a request adding one of item 453 and hides the potion that showPotion
			// displayed, without waiting for a reply.
			ServerManager.Instance.SendMSG_addItem(453, 1, false, null);
			this.overlay.potion.SetActive(false);
		}
		else if (step.specialAction == "forceMapLocationCaer1")
		{
			BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 1);  //caer thraddyr island
			BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);  //first mission of caer
		}
		else if (step.specialAction == "realClickMap")
		{
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
			// Points at the world button and waits until the map menu can be found.
			menu_Map mmap = null;
			while (mmap == null)
			{
				mmap = VillageManager.TryGetMenu<menu_Map>();
				yield return null;
			}
		}
		else if (step.specialAction == "realClickQuests")
		{
			//cheat and mark this goal complete on server so we can call setupfortutorial.
			bool goalCompleteResponse = false;
			// The first active quest whose questID is 1 gets progress 1 locally, and its ID is
			// sent to the server with progress 1f; if no quest matches, ID 0 is sent.
			int activeGoalID = 0;
			for (int ii = 0; ii < BlitzHelper.currentUser.activeQuests.Length; ++ii)
			{
				if (BlitzHelper.currentUser.activeQuests[ii].questID == 1)
				{
					BlitzHelper.currentUser.activeQuests[ii].progress = 1;
					activeGoalID = BlitzHelper.currentUser.activeQuests[ii].ID;
					break;
				}
			}

			ServerManager.Instance.SendMSG_setDailyGoalProgress(new ServerManager.GoalProgressObj[] { new ServerManager.GoalProgressObj(activeGoalID, 1f) },
				(ServerObjects.ServerObj_Response resp) =>
				{
					goalCompleteResponse = true;
				});


			// Only the arrival of a response ends this wait; its content is not inspected.
			while (!goalCompleteResponse)
			{
				yield return null;
			}

			//pointer over goals
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonGoals);

			// The pointer text is the localized goals string upper-cased, placed at a fixed
			// offset.
			PointText(I2.Loc.ScriptLocalization.Tutorial_GOALS_OpenTheGoalsMenu.ToUpper(), new Vector2(-235f, -11f));
			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, true);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, true, "Tutorial_GOALS_OpenTheGoalsMenu");
			
			//start tracking new goals and achievements
			menu_DailyGoalsAndAchievements dqMenu = null;
			while (dqMenu == null)
			{
				dqMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
				yield return null;
			}

			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, false);
			Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, false, null);

			// The freshly found menu gets one end-of-frame wait before SetupForTutorial is called
			// on it.
			yield return new WaitForEndOfFrame();
			dqMenu.SetupForTutorial();

			// The collect button is enabled and made to glow while the goals button is disabled;
			// if present, the goals tutorial state handler is set to the goals button type.
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonCollectTutorialGoal, true, true);

			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonCollectTutorialGoal, true);
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonGoals, false, false);

			if (VillageManager.Instance != null && VillageManager.Instance.m_GoalsTutorialStateHandler != null)
			{
				VillageManager.Instance.m_GoalsTutorialStateHandler.SetUIType(UITutorialType.Village_ButtonGoals);
			}

			yield return new WaitForEndOfFrame();
		}
		else if (step.specialAction == "realClickStore")
		{
			this.CreateGlowAndArrowHighlight(
				true,
				VillageManager.Instance.m_ButtonStore.gameObject,
				step.tipArrowData);

			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonShop);
			while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Shop))
			{
				yield return null;
			}

			yield return new WaitForEndOfFrame();  // Wait 1 frame (Menu initialize).

			menu_Shop aShop = null;
			while (aShop == null)
			{
				aShop = VillageManager.TryGetMenu<menu_Shop>();
				yield return null;
			}

			// The shop is switched to the keys category and flagged as being in the tutorial.
			aShop.SetMenuState(menu_Shop.StoreCategory.keys, false, LocalUser.UserResoureType.none);

			// On Tutorial
			aShop.IsTutorial = true;
		}
		else if (step.specialAction == "waitForMapUnlock")
		{
			// Waits only if the map is already open, first for its carousel to be ready and then
			// for any island unlock sequence to finish; otherwise the step ends at once.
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
		else if (step.specialAction == "selectMission")
		{
			Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapMissionSelect, true, true);
			UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
			// missionSelected is reset before and after the wait, so a value left from an earlier
			// step cannot end it and the next step starts from false.
			missionSelected = false;

			// fixed hero team for the tutorial: Tim + Nat
			int timUnitID = BlitzHelper.currentUser.GetUnitByClassID(86).unitID;
			int natUnitID = BlitzHelper.currentUser.GetUnitByClassID(183).unitID;
			// The class 86 and class 183 unit IDs are stored under the keys SelectUnitIDInSlot1
			// and SelectUnitIDInSlot2.
			PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 1), timUnitID);
			PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 2), natUnitID);

			menu_Map menuMapRef = null;
			while (menuMapRef == null)
			{
				menuMapRef = VillageManager.TryGetMenu<menu_Map>();
				yield return null;
			}

			// A forceMissionIndex of 0 or below leaves the mission choice free; a positive index
			// selects that mission and locks the selection until a mission is picked, after which
			// it is unlocked.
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
		else if (step.specialAction == "collectReaverQuest")
		{
			// Waits for the daily goals submenu to exist, then for the static collecting flag to
			// clear, before turning off the collect button glow.
			submenu_DailyGoals dqMenu = null;
			while (dqMenu == null)
			{
				dqMenu = FindObjectOfType<submenu_DailyGoals>();
				yield return null;
			}

			while (menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal)
			{
				yield return null;
			}

			Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonCollectTutorialGoal, false);
		}
		else if (step.specialAction == "leaveDailyQuests")
		{
			menu_DailyGoalsAndAchievements dqMenu = null;
			// A 3-second bound on frame time: if the menu never appears the loop breaks, the
			// 1-second wait still runs, and nothing is closed.
			float timeouttest = 3f;
			while (dqMenu == null)
			{
				dqMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
				timeouttest -= Time.deltaTime;
				if (timeouttest < 0)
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
			Debug.LogError(string.Format("IntroTutorialManager.SpecialAction: Unknown special action {0}.",step.specialAction));
		}
	}

	/// <summary>
	/// Holds for up to durationSeconds of real time, unaffected by Time.timeScale. After the
	/// unskippable part, a held button must be released and then pressed again to continue early.
	/// Example: durationSeconds 5 and nonSkipableDuration 1 give one second with no skip, then any
	/// fresh click before 5 seconds ends it, otherwise it ends at 5.
	/// </summary>
	private IEnumerator SkippableWait(float durationSeconds, float nonSkipableDuration = 0f)
	{
		// The start time is taken before the unskippable wait, so that wait counts against
		// durationSeconds; with nonSkipableDuration 5 or more and durationSeconds 5, both loops
		// exit straight after it.
		float time = Time.realtimeSinceStartup;

		if (nonSkipableDuration > 0f)
		{
			yield return new WaitForSecondsRealtime(nonSkipableDuration);
		}

		while (Input.GetMouseButton(0) && //we have to release the button within the window to continue
			Time.realtimeSinceStartup - time < durationSeconds)
		{
			yield return null;
		}

		while (!Input.GetMouseButtonDown(0) && //now we have to click within the window to continue
			Time.realtimeSinceStartup - time < durationSeconds)
		{
			yield return null;
		}

		//if neither of these are hit, we fall through and continue
	}

	/// <summary>
	/// Takes the first battle character of targetClass and, if it has a UI handler, focuses the
	/// overlay on its affinity anchor and shows the property dialog for strongOrWeak until a left
	/// button release, then hides both. With no match or no handler it returns at once with nothing
	/// shown.
	/// </summary>
	private IEnumerator TutorialAffinityBit(bool strongOrWeak, int targetClass)
	{
		BattleCharacter targetCharacter = BattleManager.GetAllCurrentCharacters().Find(x =>
		{
			return x.character.classID == targetClass;
		});

		if (targetCharacter != null && targetCharacter.currentUIHandler != null)
		{
			this.overlay.specialActionPropertyDialog.SetActive(true);

			Vector2 anchoredPostion = targetCharacter.currentUIHandler.GetTutorialAffinityAnchor();
			this.overlay.Focus(
			anchoredPostion,
			new Vector2(0f,0f),
			new Vector2(0f,0f),
			new Vector2(0.5f,0.5f),
			new Vector3(0.5f,0.5f,1f)
			);

			this.overlay.ShowSpecialActionPropertyDialog(strongOrWeak, anchoredPostion);

			while(!Input.GetMouseButtonUp(0))
			{
				yield return null;
			}

			this.overlay.specialActionPropertyDialog.SetActive(false);
			this.overlay.HideFocus();
		}

	}

	/// <summary>
	/// Each destroy is guarded, so this can be called when neither glowTest nor indicatorTest is
	/// set; the general arrow is hidden in every case.
	/// </summary>
	private void ClearTutorialIndicators()
	{
		if (glowTest != null)
		{
			Destroy(glowTest);
		}
		if (indicatorTest != null)
		{
			Destroy(indicatorTest);
		}

		this.overlay.arrowGeneral.gameObject.SetActive(false);
	}

	/// <summary>
	/// Marks all six side quest tutorial parts, in part order, through AddTutorialKey before
	/// turning isTutorial off.
	/// </summary>
	private void SkipSideQuestTutorial()
	{
		Debug.Log("IntroTutorialManager.SkipSideQuestTutorial: User is not in a state where they can successfully complete the side quest tutorial. Skipping it.");

		IntroTutorialManager.ConditionalTutType[] keys = new IntroTutorialManager.ConditionalTutType[]
				{
					IntroTutorialManager.ConditionalTutType.SIDEQUEST_PART1START,
					IntroTutorialManager.ConditionalTutType.SIDEQUEST_PART1SPEEDUP,
					IntroTutorialManager.ConditionalTutType.SIDEQUEST_PART1COLLECT,
					IntroTutorialManager.ConditionalTutType.SIDEQUEST_PART1END,
					IntroTutorialManager.ConditionalTutType.SIDEQUEST_PART2START,
					IntroTutorialManager.ConditionalTutType.SIDEQUEST_PART2END
				};

		for (int i = 0; i < keys.Length; ++i)
		{
			AddTutorialKey(keys[i]);
		}

		//done for now, set false so we don't get stuck in a tut state later
		isTutorial = false;
	}
}
