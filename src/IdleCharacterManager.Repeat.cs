/*
 * Places the player's owned units at village locators as idle models. It exposes itself through a
 * static singleton set in Awake and cleared in OnDestroy. For locator index i, it picks at random
 * among units whose first village slot equals i + 1. If there are none it falls back to the second
 * slot, then the third. A chosen unit leaves the pool, so no unit fills two locators. Models load
 * through a callback, which tracks them so OnDestroy can remove them.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class IdleCharacterManager : MonoBehaviour
{
    public static IdleCharacterManager Get()
    {
        return s_Singleton;
    }

    public void SpawnIdleCharacters(List<int> availableLocatorIndices)
    {
        List<int> availableIDs = new List<int>(BlitzHelper.currentUser.units.Keys);

        foreach (int index in availableLocatorIndices)
        {
            // Inactive locators are skipped.
            if (!m_CharacterLocators[index].gameObject.activeSelf)//can't spawn character in idle building
            {
                continue;
            }
            Character characterToSpawn = FindCharacterForLocator(availableIDs, index);
            if (characterToSpawn != null)
            {
                // Removing the unit from the pool keeps later locators from choosing it again.
                availableIDs.Remove(characterToSpawn.unitID);
                SpawnCharacter(characterToSpawn, index);
            }
        }
    }

    private void Awake()
    {
        s_Singleton = this;
    }

    private void OnDestroy()
    {
        // After destruction Get returns null.
        s_Singleton = null;
        foreach (GameObject idleCharacter in m_IdleCharacters)
        {
            if (idleCharacter != null)
            {
                Destroy(idleCharacter);
            }
        }
        m_IdleCharacters.Clear();
    }

    //Random selection of which character to spawn. Any of character slots if available.
    private Character FindCharacterForLocator(List<int> availableCharacters, int locatorIndex)
    {
        List<Character> matchingCharacters = new List<Character>();
        List<Character> matchingCharacters2 = new List<Character>();
        List<Character> matchingCharacters3 = new List<Character>();

        foreach (int id in availableCharacters)
        {
            // Slots are one-based while locators are zero-based, so locator 0 matches slot value
            // 1.
            if (BlitzHelper.currentUser.units[id].villageSlot1 == (locatorIndex + 1))
            {
                matchingCharacters.Add(BlitzHelper.currentUser.units[id]);
            }
            if (BlitzHelper.currentUser.units[id].villageSlot2 == (locatorIndex + 1))
            {
                matchingCharacters2.Add(BlitzHelper.currentUser.units[id]);
            }
            if (BlitzHelper.currentUser.units[id].villageSlot3 == (locatorIndex + 1))
            {
                matchingCharacters3.Add(BlitzHelper.currentUser.units[id]);
            }
        }

        // Any first-slot match wins over second-slot matches, and second-slot matches win over
        // third; the choice is random within the winning group.
        if (matchingCharacters.Count > 0)
        {
            return matchingCharacters[UnityEngine.Random.Range(0, matchingCharacters.Count)];
        }
        else if (matchingCharacters2.Count > 0)
        {
            return matchingCharacters2[UnityEngine.Random.Range(0, matchingCharacters2.Count)];
        }
        else if (matchingCharacters3.Count > 0)
        {
            return matchingCharacters3[UnityEngine.Random.Range(0, matchingCharacters3.Count)];
        }
        
        // Returns null when no unit in the pool names this locator in any slot.
        return null;
    }

    private void SpawnCharacter(Character characterToSpawn, int locatorIndex)
    {
        MenuModelLoader.Load3DModel(characterToSpawn.classID, m_CharacterLocators[locatorIndex], Vector3.zero, Quaternion.identity, 0.8f, VillageManager.Instance.m_assetHandler.m_VillageCamera, gameObject, (GameObject idleCharacter) => { OnCharacterSpawned(idleCharacter); }, true, -1f);
    }

    private void OnCharacterSpawned(GameObject characterObject)
    {
        // Tracked here so OnDestroy can destroy it.
        m_IdleCharacters.Add(characterObject);

        ActionStateHandler handler = characterObject.GetComponentInChildren<ActionStateHandler>();
        if (handler)
        {
            // Sounds are turned off on idle models.
            handler.SetSoundsEnabled(false);
        }
    }

}
