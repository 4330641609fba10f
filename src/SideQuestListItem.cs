/*
 * Sets up one row of a side quest list from the player's stored quest entry. Initialize looks up
 * the quest definition, fills the name, description and duration texts, hooks the click handler
 * and then calls LoadSlots. LoadSlots finds the heroes not busy in another running quest, fills up
 * to six slot widgets from the quest's requirements, builds the info tooltip and greys out the
 * button when the requirements cannot be met. It ends with SetDifficulty, which picks the
 * strongest eligible team and rates the quest, storing a difficulty string that ButtonClicked
 * hands to the menu on click.
 */
using System.Collections.Generic;
using System.Linq;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using I2.Loc;
using System;

public partial class SideQuestListItem : MonoBehaviour {

    public SideQuestDB.SideQuest GetCurrentSideQuest()
    {
        return currentSideQuest;
    }

    public void Initialize(UserSideQuest userSidequest)
    {

        buttonImage = button.GetComponent<Image>();
        buttonGO.enabled = false;
        // LoadSlots and SetDifficulty read currentSideQuest without a null check, so they rely on
        // this lookup having run first.
        currentSideQuest = SideQuestDB.GetSideQuestById(userSidequest.sideQuestID);
        currentUserQuest = userSidequest;

		// Logged, and the rest of the setup is skipped if the lookup failed.
		if(currentSideQuest == null) {
			Debug.LogError("quest is null userSideQuest.ID" + userSidequest.ID + " userSidequest.sideQuestID" + userSidequest.sideQuestID);
			return;
		}

		sideQuestID = userSidequest.sideQuestID;
        questName.text = currentSideQuest.localizedName;
        questDescription.text = currentSideQuest.localizedDescription;

        //display quest time
        float timeInMin = currentSideQuest.duration * 60 * 60;
        timeLeft.text = TimeStringConverter.SecToString((int)timeInMin, TimeStringConverter.timeFormat.dayHourMinSec_Letters);


        // The lambda captures this user quest so the callback receives it; a greyed-out row later
        // has all listeners removed.
        button.onClick.AddListener(() => ButtonClicked(userSidequest));

        LoadSlots();

    }

    void ButtonClicked(UserSideQuest userSideQuest)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        if (buttonClickCb != null)
        {
            // The difficulty was set by SetDifficulty at the end of LoadSlots, and it is stored
            // under the menu's current slot before the callback runs.
            menu_SideQuests.slotDifficulty[menu_SideQuests.currentSlot] = difficulty;
            buttonClickCb(userSideQuest);
        }
    }

    public void LoadSlots()
    {
        List<UserSideQuest> cachedUserSidequests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();

        // A hero counts as busy only if it is in a quest that is non-null, has units, has complete
        // equal to 0 and has an endTS still in the future; finished or expired quests contribute
        // an empty array.
        var heroesInSideQuests = (cachedUserSidequests == null)
            ? new List<int>()
            : cachedUserSidequests.SelectMany(x =>
                    x == null || x.units == null || x.complete != 0 || x.endTS - DBTimeHelper.GetCurrentDBTimestamp() <= 0
                        ? new int[0]
                        : x.units)
                        .ToList();

        // Get list of heroes not part of another side quest
        List<Character> availableCharacters = BlitzHelper.currentUser.units.Values
            .Where(x => !heroesInSideQuests.Contains(x.unitID))
            .ToList();

        // The row is blocked when every quest slot is used, when the menu finds the required
        // characters missing, or when no hero is free.
        if (menu_SideQuests.AreQuestSlotsFull() || !menu_SideQuests.HasRequiredCharactersForSideQuest(currentUserQuest, availableCharacters) || availableCharacters.Count == 0)
        {
            greyButton = true;
        }

        if (menu_SideQuests.AreQuestSlotsFull())
        {
            buttonGO.SetTooltip("SideQuestsFull");
        }

        foreach (Character character in availableCharacters)
        {
            // These per-affinity counts of free heroes act as a budget that each affinity
            // requirement below draws down.
            unitCounter[character.affinity]++;
        }

        string slotInfoString = ScriptLocalization.TXT_UI_Generic_Required + ": ";
        string abilities = string.Empty;
        string affinities = string.Empty;

        //set up character slots with data
        bool first = false;
        int empty = 0;

        int i = 0;
        int lastSlot = 0;
        // slotData needs at least heroCount entries; the cleanup loop further down assumes six
        // widgets.
        for (; i < currentSideQuest.heroCount; i++)
        {
            lastSlot = i;
            slotData[i].gameObject.SetActive(true);
            var tt = slotData[i].GetComponentInChildren<TooltipButton>();
            // if quest info has character requirements for slots then display character buttons
            if (currentSideQuest.reqs != null && currentSideQuest.reqs.Count > 0 && i < currentSideQuest.reqs.Count)
            {
                //check if the specific slot has character requirement not just a few in any random order
                if (currentSideQuest.reqs[i].type == "classID")
                {
                    //display the character heroID for the slot
                    GSCharacter cStats = GSCharacter.ByClassID(currentSideQuest.reqs[i].valueAsInt);
                    // This is the first free hero of the required class; when there is none, the
                    // slot is drawn desaturated but the button is not greyed here.
                    Character currStats = availableCharacters.FirstOrDefault(x => { return x.classID == currentSideQuest.reqs[i].valueAsInt; });
                    if (tt != null && currStats != null)
                    {
                        tt.SetCustomTooltipWithImage(currStats.localizedDisplayName + " " + currStats.localizedName, currStats.localizedStory, currStats.image);
                    }
                    if (cStats != null)
                    {
                        string separator = first ? ", " : string.Empty;
                        abilities += cStats.localizedDisplayName + separator;
                    }
                    SetCharacterSlot(currentSideQuest.reqs[i].valueAsInt, i, currStats == null);
                    first = true;
                }
                else if (currentSideQuest.reqs[i].type == "affinity")
                {
                    // display number and affinity type of character that matches
                    affinityCounter[currentSideQuest.reqs[i].valueAsString]++;
                    // Each affinity slot uses one free hero of that affinity. With two free Fire
                    // heroes and three Fire slots the count goes 1, 0, -1, so the third slot is
                    // desaturated and the button greyed.
                    int tempNum = --unitCounter[currentSideQuest.reqs[i].valueAsString];
                    if (tempNum < 0)
                    {
                        greyButton = true;
                    }
                    if (tt != null)
                    {
                        tt.SetCustomTooltipWithImage(ScriptLocalization.TXT_SCRIPTS_SideQuests_Affinity.ToUpper(), LocUtil.LocalizeEnum(currentSideQuest.reqs[i].valueAsString), "Frame_" + currentSideQuest.reqs[i].valueAsString);
                    }
                    SetCharacterSlot(currentSideQuest.reqs[i].valueAsString, i, i, tempNum < 0);
                    first = false;
                }
                else
                {
                    // set slot with empty
                    if (tt != null)
                    {
                        tt.SetCustomTooltipWithImage(ScriptLocalization.TXT_SCRIPTS_SideQuests_EmptySlot.ToUpper(), ScriptLocalization.TXT_SCRIPTS_SideQuests_SlotAnyType, "PvP_Empty_Slot");
                    }
                    first = false;
                    // Slots with an unrecognised requirement type count as open choices, just like
                    // slots beyond the requirement list.
                    empty++;
                    SetCharacterSlot(i, false);
                }
            }
            else
            {
                // set specials to empty as there is no requirements
                if (tt != null)
                {
                    tt.SetCustomTooltipWithImage(ScriptLocalization.TXT_SCRIPTS_SideQuests_EmptySlot.ToUpper(), ScriptLocalization.TXT_SCRIPTS_SideQuests_PutAnyType, "PvP_Empty_Slot");
                }
                first = false;
                empty++;
                SetCharacterSlot(i, false);
            }

        }

            slotInfoString += abilities;

            // This counts every affinity entry, including zero-valued ones, and the separator
            // turns into a space only once that count reaches heroCount.
            int affnityCounterCounter = 0;
            foreach (var aff in affinityCounter) {
            string sp = affnityCounterCounter >= currentSideQuest.heroCount ? " " : ", ";
            if(aff.Value > 0) {
                affinities += aff.Value + " " + LocUtil.LocalizeEnum(aff.Key) + sp;
            }
            affnityCounterCounter++;
        }
        
            // The line break is added whenever affinityCounter has any entry, even if all its
            // values are zero.
            if (affnityCounterCounter > 0)
            {
                slotInfoString += "\n";
            }

            slotInfoString += affinities;

            // if there are empty slots tell player how many heroes they have a choice of putting in the quest
            if (empty > 0)
            {
                // The singular word is used when exactly one slot is open.
                var affString = empty <= 1 ? ScriptLocalization.TXT_SCRIPTS_SideQuests_Hero.ToLower() : ScriptLocalization.TXT_SCRIPTS_SideQuests_Heroes.ToLower();
                slotInfoString += ScriptLocalization.TXT_SCRIPTS_SideQuests_YourChoice + ": " + empty + " " + affString;
            }

            infoButton.SetCustomTooltip(currentSideQuest.localizedName, slotInfoString);

            // make sure the other slots are switched off
            for (int j = lastSlot + 1; j < 6; j++)
            {
                // When heroCount is 0, lastSlot stays 0, so disabling starts at index 1.
                slotData[j].gameObject.SetActive(false);
            }

            // grey out the button if the player does not meet the requirements
            if (greyButton)
            {
                // Recolouring and removing the listeners makes the row inert, and enabling
                // buttonGO (disabled in Initialize) activates the tooltip holder.
                Image colorImg = button.GetComponent<Image>();
                colorImg.color = ColorConstants.buttonGrey;
                button.onClick.RemoveAllListeners();
                buttonGO.enabled = true;
            }

            // set the difficulty after ability and affinity counter is set
            SetDifficulty(availableCharacters, heroesInSideQuests);

        

    }

    // sets the slot button graphics with the character data
    public void SetCharacterSlot(int classID, int slot, bool desaturate = false )
    {
        // Class slot: the hero's portrait is shown with its rarity frame, and the plus icon is
        // hidden.
        slotData[slot].SimpleSetUp(classID, 0);
        slotData[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
        slotData[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
        slotData[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
        slotData[slot].m_CharacterPortrait.Desaturate(desaturate);
        slotData[slot].Unselect();
    }

    public void SetCharacterSlot(string affinity, int slot, int reqIndex, bool desaturate = false)
    {
        // Affinity slot: the affinity art is shown, and both the rarity frame and the plus icon
        // are hidden.
        slotData[slot].AffinitySetUp(affinity);
        slotData[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
        slotData[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        slotData[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
        slotData[slot].m_CharacterPortrait.Desaturate(desaturate);
        slotData[slot].Unselect();
    }

    public void SetCharacterSlot(int slot, bool desaturate = false)
    {
        // Open slot: the empty sprite is shown with the plus icon, which marks that any hero may
        // go here.
        slotData[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
        slotData[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        slotData[slot].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
        slotData[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
        slotData[slot].m_CharacterPortrait.Desaturate(desaturate);
        slotData[slot].Unselect();
    }


    public void RewardChestClicked() {
        // The definition is looked up again by id rather than taken from currentSideQuest.
        SideQuestDB.SideQuest sideQuest = SideQuestDB.GetSideQuestById(currentUserQuest.sideQuestID);
        menu_SideQuests.RewardChestClicked(sideQuest);
    }

    public void SetDifficulty(List<Character> availableHeroes, List<int> heroesInSideQuests)
    {
        // ToList makes a new sorted list, so the removals below never change the caller's list,
        // and each FirstOrDefault picks the strongest match.
        availableHeroes = availableHeroes.OrderByDescending(x => x.displayPower).ToList();
        // These are the slots with no requirement: heroCount 5 with 2 requirements gives 3 free
        // picks, and a negative value makes the fill loop skip.
        var numberHeroToTakeFree = currentSideQuest.heroCount - (currentSideQuest.reqs != null ? currentSideQuest.reqs.Count : 0);

        var cachedUserSidequests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();

        List<Character> heroTeam = new List<Character>();

        // A null requirement list is treated as empty.
        foreach (var req in currentSideQuest.reqs ?? Enumerable.Empty<SideQuestDB.SideQuestRequirements>())
        {
            Character hero = null;
            switch (req.type) //Hero Requirements/restrictions
            {
                case "classID":
                {
                    int classID = req.valueAsInt;
                    if (classID > 0)
                    {
                        hero = availableHeroes.FirstOrDefault(x => x.classID == classID);
                    }
                    else
                    {
                        Debug.LogError("Invalid side quest classID requirement: " + req.valueAsString);
                    }
                    break;
                }
                case "affinity":
                {
                    string affinity = req.valueAsString;
                    hero = availableHeroes.FirstOrDefault(x => x.affinity == affinity);
                    break;
                }
                default:
                {
                    Debug.LogError("Unsupported side quest hero requirement type: " + req.type);
                    break;
                }
            }

            if (hero != null)
            {
                heroTeam.Add(hero);
                // Removing the hero stops the same hero from filling two requirements.
                availableHeroes.Remove(hero);
            }
            else
            {
                Debug.Log("Character is null and couldn't add to team");
            }
        }

        // Unrestricted slots take the strongest heroes left, stopping early if none remain.
        for (int i = 0; i < numberHeroToTakeFree && availableHeroes.Count > 0; i++)
        {
            var hero = availableHeroes.FirstOrDefault();
            heroTeam.Add(hero);
            availableHeroes.Remove(hero);
        }

        float heroTeamPower = heroTeam.Sum(x => x.displayPower);
        // Team power 3000 against quest power 6000 with a modifier of 1 gives 0.5, which is
        // Medium. A quest power of 0 yields Infinity or NaN, and both fall to Easy.
        var heroCalc = heroTeamPower / currentSideQuest.power * GSProperties.ByIdAsFloat("side quests difficulty modifier");
        // Each band uses the labels one step harder: Hard shows the Doom colour and text, and
        // Medium shows the Hard ones.
        if (heroCalc <= .4f) //Hard
        {
            chestImage.SetSprite("Chest_Corbie_Hard");
            difficultyBanner.myImg.color = ColorConstants.difficultyDoom;
            difficultyText.text = ScriptLocalization.TXT_UI_Map_Doom;
            difficulty = "Hard";
        }
        else if (heroCalc <= .7f) //Medium
        {
            chestImage.SetSprite("Chest_Corbie_Medium");
            difficultyBanner.myImg.color = ColorConstants.difficultyHard;
            difficultyText.text = ScriptLocalization.TXT_UI_Map_Hard;
            difficulty = "Medium";
        }
        else //Easy
        {
            chestImage.SetSprite("Chest_Corbie");
            difficultyBanner.myImg.color = ColorConstants.difficultyEasy;
            difficultyText.text = ScriptLocalization.TXT_UI_Map_Easy;
            difficulty = "Easy";
        }
    }
}
