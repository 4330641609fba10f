/*
 * Runs the special action attached to one tutorial step as a Unity coroutine, choosing the branch
 * by comparing step.specialAction against fixed strings. Most branches follow the same pattern:
 * restrict or highlight UI through the overlay and UITutorialStateManager, poll once per frame
 * (yield return null) until some menu, flag or game state appears, then remove the highlight. Only
 * two waits have timeouts, in "petTutorial_upgradePet" and "leaveDailyQuests"; every other poll
 * loop waits as long as its condition stays false. Shared state includes the static
 * easyHeroPanelDrag flag and the missionSelected and tutorialStepPetUpgraded fields, which the
 * branches read as completion signals.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class IntroTutorialManager : MonoBehaviour
{
    /// <summary>
    /// The step is finished when this enumerator completes, so every early yield break ends the
    /// step at once rather than skipping to another branch.
    /// </summary>
    private IEnumerator AutomateIntroStep(TutorialStep step)
    {
        // A step with an empty specialAction does nothing here and falls through to the final
        // yield break in the same frame.
        if (!Core.Str.IsEmpty(step.specialAction))
        {
            Debug.LogWarning("[tutorial] starting special action: " + step.specialAction);
            // Key gate: when the user holds no KEY-category items, the summoner and key-drag
            // actions end immediately. A step whose type is "summon" is also skipped, but only
            // when it has a non-empty specialAction, because this check sits inside that block.
            if ((step.specialAction == "enableSummonerMenu" || step.specialAction == "clickSummoner" || step.type == "summon" || step.specialAction == "dragKey") && (BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.KEY) <= 0))
            {
                yield break;
            }
            // Focuses the overlay on the anchor, pivot and scale from tipArrowData, then blocks
            // until the player presses the full-screen overlay button.
            if (Core.Str.Equals(step.specialAction, "focusGradient"))
            {
                this.overlay.Focus(step.tipArrowData.arrowAnchorPos, step.tipArrowData.arrowAnchorMin, step.tipArrowData.arrowAnchorMax,
                    step.tipArrowData.arrowAnchorPivot, step.tipArrowData.scale);
                // The pressed flag is cleared before the button is shown; a leftover true from an
                // earlier press would end the wait without any input.
                this.overlay.overlayButtonPressed = false;
                this.overlay.overlayButton.gameObject.SetActive(true);
                while (!this.overlay.overlayButtonPressed)
                {
                    yield return null;
                }
                this.overlay.overlayButton.gameObject.SetActive(false);
                this.overlay.HideFocus();
            }
            else if (step.specialAction.StartsWith("waitWave"))
            {
                // The wave number is only the last character of the action, so "waitWave3" gives
                // 3, while "waitWave12" gives 2. A non-digit final character makes Convert.ToInt32
                // throw.
                int wave = Convert.ToInt32(step.specialAction.Substring(step.specialAction.Length - 1, 1));
                // Yielding the nested enumerator makes this step resume only after
                // WaitForBattleWave has finished.
                yield return this.WaitForBattleWave(wave);
            }
            else if (step.specialAction == "petTutorial_openPets")
            {
                // A player who already owns a pet skips the pet steps, but the overlay's required
                // target is still cleared so it does not stay set for the skipped step.
                if (this.UserHasPet())
                {
                    this.overlay.ClearUITutorialRequiredTarget();
                    yield break;
                }

                // Only the pets button is allowed while the preview is looked up by name;
                // GameObject.Find sees only active objects, so the loop keeps polling until the
                // preview is active.
                this.overlay.SetAllowedButtons(new UITutorialType[] { UITutorialType.HeroMenu_PetsButton });
                GameObject petPreview = null;
                while (petPreview == null)
                {
                    petPreview = GameObject.Find("PetPreview01");
                    yield return null;
                }
                this.CreateGlowAndArrowHighlight(true, petPreview, step.tipArrowData);
                this.UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_PetsButton);
                // The pets submenu appearing by name is the signal that the player pressed the
                // pets button; there is no direct click callback.
                GameObject goSubmenu_Pets = null;
                while (goSubmenu_Pets == null)
                {
                    goSubmenu_Pets = GameObject.Find("Submenu_Pets");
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

                this.CreateGlowAndArrowHighlight(true, GameObject.Find(step.glowFocus), step.tipArrowData);
                this.overlay.SetAllowedButtons(new UITutorialType[] { UITutorialType.Village_PetListItemButton });
                // The hero menu is fetched once, before the wait, so this step expects that menu
                // to be open already.
                menu_HeroCollections heroMenu = VillageManager.Instance.GetMenu<menu_HeroCollections>();
                while (!heroMenu.IsPetSelected())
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

                // Both the pets submenu and its equip button background must exist before the
                // equip target can be read from submenu_Pets.petInfo.
                GameObject goSubmenu_Pets = null;
                while (goSubmenu_Pets == null)
                {
                    goSubmenu_Pets = GameObject.Find("Submenu_Pets");
                    yield return null;
                }
                GameObject goEquipButtonBG = null;
                while (goEquipButtonBG == null)
                {
                    goEquipButtonBG = GameObject.Find("EquipButtonBG");
                    yield return null;
                }
                this.CreateGlowAndArrowHighlight(true, goSubmenu_Pets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip, step.tipArrowData);
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_PetEquipButton);
                this.overlay.SetAllowedButtons(new UITutorialType[] { UITutorialType.Village_PetEquipButton });
                // Equipping is detected indirectly: the step counts as done once an object named
                // "UpgradeButtonBG" can be found.
                GameObject goUpgradeButtonBG = null;
                while (goUpgradeButtonBG == null)
                {
                    goUpgradeButtonBG = GameObject.Find("UpgradeButtonBG");
                    yield return null;
                }
                this.ClearTutorialIndicators();
                this.overlay.ClearUITutorialRequiredTarget();
            }
            else if (step.specialAction == "petTutorial_upgradePet")
            {
                GameObject goSubmenu_Pets = null;
                // Unlike the other pet steps, this one has no pet-ownership check. Instead it
                // gives up if the submenu is not found within about 2 seconds of frame time,
                // roughly 120 frames at 60 fps, and then ends without highlighting anything.
                float waitTimeInSeconds = 2f;
                while (goSubmenu_Pets == null)
                {
                    goSubmenu_Pets = GameObject.Find("Submenu_Pets");
                    waitTimeInSeconds -= Time.deltaTime;
                    if (waitTimeInSeconds < 0f)
                        yield break;
                    yield return null;
                }
                // Two phases. First the equip target is highlighted and only the equip button is
                // allowed. Once the upgrade button background exists, the highlight moves to the
                // upgrade target and only the upgrade button is allowed.
                this.CreateGlowAndArrowHighlight(true, goSubmenu_Pets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip, step.tipArrowData);
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_PetUpgradeButton);
                this.overlay.SetAllowedButtons(new UITutorialType[] { UITutorialType.Village_PetEquipButton });
                GameObject goUpgradeButtonBG = null;
                while (goUpgradeButtonBG == null)
                {
                    goUpgradeButtonBG = GameObject.Find("UpgradeButtonBG");
                    yield return null;
                }
                this.CreateGlowAndArrowHighlight(true, goSubmenu_Pets.GetComponent<submenu_Pets>().petInfo.tutorialTargetUpgrade, step.tipArrowData);
                this.overlay.SetAllowedButtons(new UITutorialType[] { UITutorialType.Village_PetUpgradeButton });
                // tutorialStepPetUpgraded is the only completion signal for the upgrade, and this
                // loop has no timeout.
                while (!tutorialStepPetUpgraded)
                {
                    yield return null;
                }
                this.overlay.SetAllowedButtons(null);
                this.ClearTutorialIndicators();
                this.overlay.ClearUITutorialRequiredTarget();
                // The upgrade button's tutorial state is disabled after the indicators are
                // cleared, followed by a one-second pause before the next step.
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_PetUpgradeButton, false, true);
                yield return new WaitForSeconds(1f);
            }
            else if (step.specialAction == "closeHeroMenu")
            {
                // Closes the hero collections menu if it is open. The half-second wait runs either
                // way.
                if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
                {
                    VillageManager.TryGetMenu<menu_HeroCollections>().CloseMenu();
                }
                yield return new WaitForSeconds(0.5f);
            }
            else if (step.specialAction == "dragHero_MapFourthSlot")
            {
                // This branch runs only when the user has at least 4 units; with fewer, the step
                // ends without doing anything.
                if (BlitzHelper.currentUser.units.Count >= 4)
                {
                    subMenu_HeroPicker heroPicker = null;
                    // The map's fight button is disabled before the hero picker is awaited, so a
                    // battle cannot be started halfway through the drag.
                    UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false, false);
                    while (heroPicker == null)
                    {
                        heroPicker = UnityEngine.Object.FindObjectOfType<subMenu_HeroPicker>();
                        yield return null;
                    }
                    heroPicker.SetTutorialLock_FourthSlot();
                    // easyHeroPanelDrag is static, so it applies to every reader for as long as
                    // the drag lasts. Each drag branch sets it to true before its wait and back to
                    // false after it.
                    IntroTutorialManager.easyHeroPanelDrag = true;
                    this.overlay.dragHero_MapFourthSlot.SetActive(true);
                    while (!heroPicker.tutorialFourthSlotDone)
                    {
                        yield return null;
                    }
                    IntroTutorialManager.easyHeroPanelDrag = false;
                    this.overlay.dragHero_MapFourthSlot.SetActive(false);
                }
            }
            else if (step.specialAction == "dragHero_Map")
            {
                subMenu_HeroPicker heroPicker = null;
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false, false);
                while (heroPicker == null)
                {
                    heroPicker = UnityEngine.Object.FindObjectOfType<subMenu_HeroPicker>();
                    yield return null;
                }
                Debug.Log("Setting Tutorial Characters in Hero Picker");

                // Records the unit IDs of class 86 and class 183 through GameUtil, passing 1 and 2
                // as the second argument respectively. If several units share a class, the last
                // one enumerated from the dictionary wins.
                foreach (Character unit in BlitzHelper.currentUser.units.Values)
                {
                    if (unit.classID == 86)
                        GameUtil.SetTutorialHeroesSavedUnit(1, 1, Core.Str.EMPTY, unit.unitID);
                    if (unit.classID == 183)
                        GameUtil.SetTutorialHeroesSavedUnit(1, 2, Core.Str.EMPTY, unit.unitID);
                }

                heroPicker.SetTutorialLock();
                IntroTutorialManager.easyHeroPanelDrag = true;
                this.overlay.dragHero_Map.SetActive(true);
                while (!heroPicker.tutorialSlotDone)
                {
                    yield return null;
                }
                // The fight button is re-enabled only after the slot drag is done, then the picker
                // is fight-locked. This step spans the transition into battle and ends only when
                // the game state becomes Battle.
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, true, true);
                IntroTutorialManager.easyHeroPanelDrag = false;
                this.overlay.dragHero_Map.SetActive(false);
                heroPicker.SetTutorialFightLock();
                while (GameStateManager.GetGameState() != GameState.Battle)
                {
                    yield return null;
                }
            }
            else if (step.specialAction == "dragHero_SideQuest")
            {
                submenu_sideQuestTeamSelect sideQuestSelect = null;
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, false, false);
                while (sideQuestSelect == null)
                {
                    sideQuestSelect = UnityEngine.Object.FindObjectOfType<submenu_sideQuestTeamSelect>();
                    yield return null;
                }
                this.overlay.dragHero_SideQuest.SetActive(true);
                // The step waits until index 1 of m_SelectedUnits holds a real unit ID instead of
                // INVALID_ID.
                while (sideQuestSelect.m_SelectedUnits[1] == submenu_sideQuestTeamSelect.INVALID_ID)
                {
                    // The drag hint hides while the left mouse button is held, so it does not
                    // cover the drag, and reappears when the button is released without a unit
                    // placed.
                    this.overlay.dragHero_SideQuest.SetActive(!Input.GetMouseButton(0));
                    yield return null;
                }
                this.overlay.dragHero_SideQuest.SetActive(false);
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, true, true);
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
                // Only waits for the map menu to open; this branch adds no highlight of its own.
                while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
                {
                    yield return null;
                }
            }
            else if (step.specialAction == "clickHeroButton")
            {
                // All menus are closed first. The wait then also requires that the heroes button
                // is active in the hierarchy and that no Pvp menu is open, before that button is
                // enabled for the step.
                VillageManager.Instance.CloseAllMenus();
                while (VillageManager.Instance.m_ButtonHeroes == null || !VillageManager.Instance.m_ButtonHeroes.gameObject.activeInHierarchy || VillageManager.TryGetMenu<menu_Pvp>() != null)
                {
                    yield return null;
                }
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);
                // The shop button is disabled while the heroes step runs, and the intro camera is
                // destroyed here if one still exists.
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonShop, false, false);
                if (this.introTutorialCamera != null)
                    UnityEngine.Object.Destroy(this.introTutorialCamera.gameObject);
                // When the hero grid opens it is closed straight away and replaced by the hero
                // collections menu, which the callback sets up for the unit of class 86.
                while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid))
                {
                    yield return null;
                }
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
                VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, (menu_HeroCollections menu) =>
                {
                    menu.Setup(true, BlitzHelper.currentUser.GetUnitByClassID(86).unitID);
                });
            }
            else if (step.specialAction == "clickSilverKey")
            {
                // Both the shop menu and its confirm menu are polled for, because the confirm menu
                // can only be read from an existing shop.
                menu_Shop shop = null;
                while (shop == null)
                {
                    shop = VillageManager.TryGetMenu<menu_Shop>();
                    yield return null;
                }
                menu_ShopBuyConfirm shopConfirm = null;
                while (shopConfirm == null)
                {
                    shopConfirm = shop.GetConfirmMenu();
                    yield return null;
                }
                shopConfirm.SetupTutorialState();
                Button shopBuyButton = shopConfirm.GetBuyButton();
                this.CreateGlowAndArrowHighlight(true, shopBuyButton.gameObject, new TipArrowData(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                    new Vector2(2f, -20f), default(Vector2), null));
                // Pressing the highlighted buy button only clears the indicators. The step then
                // waits separately for shop.TutorialKeyBought, pauses 1.2 seconds and closes the
                // shop.
                while (!shopConfirm.tutorialButtonPressed)
                {
                    yield return null;
                }
                this.ClearTutorialIndicators();
                while (!shop.TutorialKeyBought)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(1.2f);
                shop.CloseMenu();
            }
            else if (step.specialAction == "clickHero")
            {
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);
                while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroCollection))
                {
                    yield return null;
                }
            }
            else if (step.specialAction == "clickBack")
            {
                // Already at the village home means there is nothing to go back from, so the step
                // ends at once.
                if (VillageManager.Instance.AtVillageHome())
                    yield break;
                this.overlay.specialActionBack.SetActive(true);
                bool backClicked = false;
                // A local handler, captured by the lambda, sets backClicked when the overlay
                // raises SpecialActionComplete.
                IntroTutorialOverlay.OnSpecialActionComplete onBackClicked = delegate
                {
                    backClicked = true;
                };
                this.overlay.SpecialActionComplete += onBackClicked;
                while (!backClicked)
                {
                    yield return null;
                }
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
                // The handler is removed once both hero menus are closed, so later
                // SpecialActionComplete events do not reach this finished step.
                this.overlay.SpecialActionComplete -= onBackClicked;
            }
            else if (step.specialAction == "clickSkill")
            {
                // The hero collections menu is polled for before the skills button is highlighted,
                // because IsSkillMenuOpen is read from that instance.
                menu_HeroCollections heroMenu = null;
                while (heroMenu == null)
                {
                    heroMenu = VillageManager.TryGetMenu<menu_HeroCollections>();
                    yield return null;
                }
                this.UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_SkillsButton);
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.HeroMenu_SkillsButton, true);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.HeroMenu_SkillsButton, true, step.tipArrowData.arrowText);
                while (!heroMenu.IsSkillMenuOpen())
                {
                    yield return null;
                }
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.HeroMenu_SkillsButton, false);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.HeroMenu_SkillsButton, false);
            }
            else if (step.specialAction == "clickXP")
            {
                // The menu is fetched once with no wait, so this step requires the hero
                // collections menu to be open already, for example after "clickHero".
                menu_HeroCollections heroMenu = VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection);
                this.UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_ExpMenuButton);
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.HeroMenu_ExpMenuButton, true);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.HeroMenu_ExpMenuButton, true, step.tipArrowData.arrowText);
                while (!heroMenu.IsXPItemMenuOpen())
                {
                    yield return null;
                }
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.HeroMenu_ExpMenuButton, false);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.HeroMenu_ExpMenuButton, false);
            }
            else if (step.specialAction == "applyXP")
            {
                // With no XP-category items the player cannot apply XP, so the step is skipped.
                if (BlitzHelper.currentUser.GetItemCategoryCount(ItemCategory.XP) <= 0)
                {
                    yield break;
                }
                // Baseline: the sum of displayExp over all units before the button is highlighted.
                int xpCount = 0;
                foreach (KeyValuePair<int, Character> heroKvp in BlitzHelper.currentUser.units)
                {
                    xpCount += heroKvp.Value.displayExp;
                }
                this.UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_UseExpButton);
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, true);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, true, step.tipArrowData.arrowText);
                int xpCount2 = 0;
                // The step ends on any change in the total, up or down. For example, a baseline of
                // 120 that rises to 170 after an item is used ends the loop. The do-while form
                // always yields at least one frame.
                do
                {
                    xpCount2 = 0;
                    foreach (KeyValuePair<int, Character> heroKvp in BlitzHelper.currentUser.units)
                    {
                        xpCount2 += heroKvp.Value.displayExp;
                    }
                    yield return null;
                }
                while (xpCount2 == xpCount);
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, false);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, false);
                // A four-second pause follows the XP change before the step ends.
                yield return new WaitForSeconds(4f);
            }
            else if (step.specialAction == "closeXpMenu")
            {
                // Closes the whole hero collection menu, not only its XP submenu.
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
            }
            else if (step.specialAction == "clickSummoner")
            {
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonSummon);
                // The portal effect plays only if a SummonPortalBehaviour exists in the scene. The
                // step then waits for the summoner menu to be open.
                if (FindObjectOfType<SummonPortalBehaviour>() != null)
                {
                    FindObjectOfType<SummonPortalBehaviour>().TutorialShowFx();
                }
                this.CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonSummon.gameObject, step.tipArrowData);
                while (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
                {
                    yield return null;
                }
                Debug.LogWarning("summoner clicked");
            }
            else if (step.specialAction == "clickTower")
            {
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonTower);
                this.CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonTower.gameObject, step.tipArrowData);
                // Completes once a menu_Tower instance can be retrieved, meaning the tower menu is
                // open.
                while (VillageManager.TryGetMenu<menu_Tower>() == null)
                {
                    yield return null;
                }
                Debug.LogWarning("tower clicked");
            }
            else if (step.specialAction == "showPotion")
            {
                // Shows the potion and returns at once; "givePotion" is the step that hides it
                // again.
                this.overlay.potion.SetActive(true);
            }
            else if (step.specialAction == "givePotion")
            {
                // The add-item request is sent with no callback, and the potion is hidden in the
                // same frame without waiting for a reply.
                ServerManager.Instance.SendMSG_addItem(453, 1, false, null);
                this.overlay.potion.SetActive(false);
            }
            else if (step.specialAction == "forceMapLocationCaer1")
            {
                // Stores 1 under menu_Map's last-selected-location key and 0 under
                // MapMissionPicker's last-selected-mission key in BlitzPlayerPrefs.
                BlitzPlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 1);
                BlitzPlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);
            }
            else if (step.specialAction == "realClickMap")
            {
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
                menu_Map worldMenu = null;
                while (worldMenu == null)
                {
                    worldMenu = VillageManager.TryGetMenu<menu_Map>();
                    yield return null;
                }
            }
            else if (step.specialAction == "realClickQuests")
            {
                bool goalCompleteResponse = false;
                int goalID = 0;
                // Finds the active quest with questID 1, sets its progress to 1 locally and takes
                // its ID. If none matches, goalID stays 0 and that ID is still sent.
                for (int i = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++)
                {
                    if (BlitzHelper.currentUser.activeQuests[i].questID == 1)
                    {
                        BlitzHelper.currentUser.activeQuests[i].progress = 1f;
                        goalID = BlitzHelper.currentUser.activeQuests[i].ID;
                        break;
                    }
                }
                ServerManager.Instance.SendMSG_setDailyGoalProgress(new ServerManager.GoalProgressObj[] { new ServerManager.GoalProgressObj(goalID, 1f) }, delegate (ServerObjects.ServerObj_Response response)
                {
                    goalCompleteResponse = true;
                });
                // Only the response callback ends this wait; the response content is not checked.
                while (!goalCompleteResponse)
                {
                    yield return null;
                }
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonGoals);
                // The arrow text comes from the localized goals string in upper case, while
                // SetIndicated receives that string's key instead.
                this.PointText(ScriptLocalization.Tutorial_GOALS_OpenTheGoalsMenu.ToUpper(), new Vector2(-235f, -11f));
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, true);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, true, "Tutorial_GOALS_OpenTheGoalsMenu");
                menu_DailyGoalsAndAchievements goalsMenu = null;
                while (goalsMenu == null)
                {
                    goalsMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
                    yield return null;
                }
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, false);
                UITutorialStateManager.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, false);
                yield return new WaitForEndOfFrame();
                // After the goals menu has opened, the collect button is enabled and made to glow,
                // and the goals button is disabled so it cannot be pressed again.
                goalsMenu.SetupForTutorial();
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonCollectTutorialGoal, true, true);
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_ButtonCollectTutorialGoal, true);
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_ButtonGoals, false, false);
                if (VillageManager.Instance != null && VillageManager.Instance.m_GoalsTutorialStateHandler != null)
                {
                    // Hands the goals tutorial state handler the goals button type, but only when
                    // both VillageManager and the handler exist.
                    VillageManager.Instance.m_GoalsTutorialStateHandler.SetUIType(UITutorialType.Village_ButtonGoals);
                }
                yield return new WaitForEndOfFrame();
            }
            else if (step.specialAction == "realClickStore")
            {
                this.CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonStore.gameObject, step.tipArrowData);
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonShop);
                // Waits for the shop to be reported open, then for the end of the frame, and then
                // polls until the menu_Shop instance can be retrieved.
                while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Shop))
                {
                    yield return null;
                }
                yield return new WaitForEndOfFrame();
                menu_Shop shopMenu = null;
                while (shopMenu == null)
                {
                    shopMenu = VillageManager.TryGetMenu<menu_Shop>();
                    yield return null;
                }
                // Switches the shop to the keys category and marks it as a tutorial shop, ready
                // for "clickSilverKey".
                shopMenu.SetMenuState(menu_Shop.StoreCategory.keys, false, LocalUser.UserResoureType.none);
                shopMenu.IsTutorial = true;
            }
            else if (step.specialAction == "waitForMapUnlock")
            {
                // Only waits when the map is already open: first for its carousel to be ready,
                // then for the static island-unlock sequence to finish. If the map is closed, the
                // step ends immediately.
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
                UITutorialStateManager.Instance.SetEnabled(UITutorialType.Village_MapMissionSelect, true, true);
                this.UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
                // missionSelected is reset before waiting so a true value left over from an
                // earlier step cannot end this one.
                missionSelected = false;
                int unitID_Knight_tut = BlitzHelper.currentUser.GetUnitByClassID(86).unitID;
                int unitID_Dwarf_tut = BlitzHelper.currentUser.GetUnitByClassID(183).unitID;
                // The class 86 and class 183 unit IDs go to slots 1 and 2 under the keys
                // "SelectUnitIDInSlot1" and "SelectUnitIDInSlot2", written through Unity's
                // PlayerPrefs rather than BlitzPlayerPrefs.
                PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 1), unitID_Knight_tut);
                PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 2), unitID_Dwarf_tut);
                menu_Map worldMenu = null;
                while (worldMenu == null)
                {
                    worldMenu = VillageManager.TryGetMenu<menu_Map>();
                    // This loop yields only while the menu is missing, so when the map is already
                    // open no frame passes here.
                    if (worldMenu == null)
                        yield return null;
                }
                // A forceMissionIndex of 0 or less leaves mission choice free; a positive value
                // selects that mission and locks selection.
                if (step.forceMissionIndex > 0)
                {
                    worldMenu.TutorialSetMission(step.forceMissionIndex);
                    worldMenu.TutorialLockMissionSelection();
                }
                while (!missionSelected)
                {
                    yield return null;
                }
                // Selection is unlocked whether or not it was locked, and the flag is cleared
                // again for the next mission step.
                worldMenu.TutorialUnlockMissionSelection();
                missionSelected = false;
            }
            else if (step.specialAction == "collectReaverQuest")
            {
                submenu_DailyGoals dailyGoalsMenu = null;
                while (dailyGoalsMenu == null)
                {
                    dailyGoalsMenu = FindObjectOfType<submenu_DailyGoals>();
                    yield return null;
                }
                // The collecting flag is checked only after the daily goals submenu exists; if it
                // is already false, the step ends in that frame.
                while (menu_DailyGoalsAndAchievements.s_CollectingTutorialGoal)
                {
                    yield return null;
                }
                UITutorialStateManager.Instance.SetGlowing(UITutorialType.Village_ButtonCollectTutorialGoal, false);
            }
            else if (step.specialAction == "leaveDailyQuests")
            {
                menu_DailyGoalsAndAchievements goalsMenu = null;
                // The 3-second limit uses break rather than yield break, so the one-second pause
                // still runs, and the menu is closed only if it was found.
                float waitTimeInSeconds = 3f;
                while (goalsMenu == null)
                {
                    goalsMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
                    waitTimeInSeconds -= Time.deltaTime;
                    if (waitTimeInSeconds < 0f)
                        break;
                    yield return null;
                }
                yield return new WaitForSeconds(1f);
                if (goalsMenu != null)
                    goalsMenu.CloseMenu();
            }
            else
            {
                // An unrecognised action only logs an error, and the step then ends normally.
                Debug.LogError(string.Format("IntroTutorialManager.SpecialAction: Unknown special action {0}.", step.specialAction));
            }
        }
        yield break;
    }
}
