/*
 * A dropdown row that lets a tester pick a hero for one numbered slot, turns the choice into a
 * Character, reports it through a callback and keeps it in PlayerPrefs under a key built from the
 * slot. Setup must run first: it fills the dropdown from the entries, hooks the value-change and
 * click handlers, and restores any saved character for the slot. A new choice reaches
 * OnDropdownValueChanged, which hands the character to onSelected and then to CharacterUpdated.
 * CharacterUpdated writes the character as SavedCharacter JSON, or deletes the key when the slot
 * is empty.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class listItem_BattleTesterHeroSelect : MonoBehaviour
{
    public partial class Entry
    {
        public Entry(Dropdown.OptionData option, GSCharacter c)
        {
            this.option = option;
            this.c = c;
        }
    }

    /// <summary>
    /// An entry with a null character clears the slot. A new Character is built only when the hero
    /// id changes, so picking the same hero again keeps its current exp, rank and unit keys.
    /// </summary>
    void OnDropdownValueChanged(int index)
    {
        GSCharacter newC = entries[index].c;
        if (newC == null)
        {
            character = null;
        }
        else if (character == null || character.id != newC.id)
        {
            // A fresh pick starts at exp 0 and rank 1, with the temporary unit id.
            character = Character.FromCharacter(newC, 0, 1, Character.TEMP_UNIT_ID, null, null, -1f);
        }
        onSelected(character, this);
        CharacterUpdated();
    }

    public void Setup(int slot, List<Entry> entries, Action<Character, listItem_BattleTesterHeroSelect> onSelected) 
    {
        dropdown.ClearOptions();
        this.entries = entries;
        this.slot = slot;
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>(entries.Count);
        foreach (var ent in entries)
        {
            options.Add(ent.option);
        }

        dropdown.AddOptions(options);
        this.onSelected = onSelected;
        // The listener is added before the saved value is applied below, so setting dropdown.value
        // can raise this handler. Because character already holds the restored id, that handler
        // keeps the restored character instead of rebuilding it.
        dropdown.onValueChanged.AddListener(OnDropdownValueChanged);

        // A click on the dropdown reports the current character again, even when the selection
        // does not change.
        EventTrigger eventTrigger = dropdown.gameObject.AddComponent<EventTrigger>();
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        entry.callback.AddListener(data =>
        {
            OnTap((PointerEventData)data);
        });

        eventTrigger.triggers.Add(entry);

        if (PlayerPrefs.HasKey("BattleTesterHeroSlot" + slot))
        {
            SavedCharacter savedC = JsonConvert.DeserializeObject<SavedCharacter>(PlayerPrefs.GetString("BattleTesterHeroSlot" + slot));
            character = Character.FromCharacter(GSStaticData<GSCharacter>.ByID(savedC.id), savedC.exp, savedC.rank, slot, null, savedC.unitKeys, -1f);
            character.powerOverride = (ObscuredFloat)savedC.powerOverride;
            // If no entry matches the saved id, the dropdown keeps its first option while
            // character still holds the restored hero.
            var option = entries.FirstOrDefault(x => x.c != null && x.c.id == character.id);
            if (option != null)
            {
                dropdown.value = entries.IndexOf(option);
            }
        }
    }

    public void NameTapped()
    {
        onSelected(character, this);
    }

    void OnTap(PointerEventData e)
    {
        onSelected(character, this);
    }

    public void CharacterUpdated()
    {
        if (character == null)
        {
            PlayerPrefs.DeleteKey("BattleTesterHeroSlot" + slot);
        }
        else
        {
            SavedCharacter savedC = new SavedCharacter(character);
            PlayerPrefs.SetString("BattleTesterHeroSlot" + slot, JsonConvert.SerializeObject(savedC));
        }
    }

    /// <summary>
    /// This removes every value-change listener, including the one Setup added, so changes are not
    /// handled again until Setup runs.
    /// </summary>
    void OnDisable()
    {
        if (dropdown != null)
        {
            dropdown.onValueChanged.RemoveAllListeners();
        }
    }

    partial class SavedCharacter 
    {
        /// <summary>
        /// JSON without a rank field still loads with rank 1.
        /// </summary>
        public SavedCharacter() 
        {
            rank = 1;
        }

        public SavedCharacter(Character c) 
        {
            rank = 1;
            id = c.id;
            exp = c.displayExp;
            unitKeys = c.unitKeys;
            rank = c.rank;
            powerOverride = (float)c.powerOverride;
        }
    }
}
