/*
 * Places idle character models for the current user's units at village locator points.
 * SpawnIdleCharacters takes locator indices and, for each active locator, picks a unit whose
 * village slot choices name it and loads that unit's model there. Loading finishes in a callback
 * that keeps the object and mutes its sounds. Awake stores a static reference, OnDestroy clears
 * it, and Get exposes it. Destroying the manager also destroys every model recorded so far.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class IdleCharacterManager : MonoBehaviour
{
    private static IdleCharacterManager s_Singleton = null;

    public Transform[] m_CharacterLocators = new Transform[0];

    private List<GameObject> m_IdleCharacters = new List<GameObject>();

    public static IdleCharacterManager Get()
    {
        return s_Singleton;
    }
    
    public void SpawnIdleCharacters(List<int> availableLocatorIndices)
    {
        // Pool of the user's unit keys. Each chosen unit is removed by unitID, so one unit fills
        // at most one locator per call.
        List<int> availableCharacters = new List<int>(BlitzHelper.currentUser.units.Keys);

        foreach (int locatorIndex in availableLocatorIndices)
        {
            // Inactive locators get no character and leave the pool unchanged.
            if (!m_CharacterLocators[locatorIndex].gameObject.activeSelf)
            {
                continue;
            }
            Character characterToUse = FindCharacterForLocator(availableCharacters, locatorIndex);

            if (characterToUse != null)
            {
                availableCharacters.Remove(characterToUse.unitID);
                
                SpawnCharacter(characterToUse, locatorIndex);
            }
        }
    }

    private void Awake()
    {
        s_Singleton = this;
    }

    private void OnDestroy()
    {
        s_Singleton = null;

        // The null check skips models already destroyed elsewhere, which Unity's null comparison
        // reports as null.
        foreach (GameObject idleCharacter in m_IdleCharacters)
        {
            if (idleCharacter != null)
            {
                Destroy(idleCharacter);
            }
        }
        m_IdleCharacters.Clear();
    }

    /// <summary>
    /// Village slot values are 1-based, so locator index 2 matches a slot value of 3. A
    /// first-choice match beats a second, and a second beats a third. Among equal matches one is
    /// picked at random, because the int Random.Range excludes its upper bound. Returns null when
    /// no unit chose this locator.
    /// </summary>
    private Character FindCharacterForLocator(List<int> availableCharacters, int locatorIndex)
    {
        List<Character> possibleCharacters1 = new List<Character>();
        List<Character> possibleCharacters2 = new List<Character>();
        List<Character> possibleCharacters3 = new List<Character>();

        foreach (int characterID in availableCharacters)
        {
            if(BlitzHelper.currentUser.units[characterID].villageSlot1 == (locatorIndex + 1))
            {
                possibleCharacters1.Add(BlitzHelper.currentUser.units[characterID]);
            }
            if(BlitzHelper.currentUser.units[characterID].villageSlot2 == (locatorIndex + 1))
            {
                possibleCharacters2.Add(BlitzHelper.currentUser.units[characterID]);
            }
            if(BlitzHelper.currentUser.units[characterID].villageSlot3 == (locatorIndex + 1))
            {
                possibleCharacters3.Add(BlitzHelper.currentUser.units[characterID]);
            }
        }
        if (possibleCharacters1.Count > 0)
        {
            return possibleCharacters1[Random.Range(0, possibleCharacters1.Count)];
        }
        if (possibleCharacters2.Count > 0)
        {
            return possibleCharacters2[Random.Range(0, possibleCharacters2.Count)];
        }
        if (possibleCharacters3.Count > 0)
        {
            return possibleCharacters3[Random.Range(0, possibleCharacters3.Count)];
        }
        return null;
    }

    private void SpawnCharacter(Character characterToSpawn, int locatorIndex)
    {
        // The model is added to m_IdleCharacters only when loading calls back with the created
        // object.
        MenuModelLoader.Load3DModel(characterToSpawn.classID, m_CharacterLocators[locatorIndex], Vector3.zero, Quaternion.identity, 0.8f, VillageManager.Instance.m_assetHandler.m_VillageCamera, gameObject, (idleCharacter) =>
           {
                OnCharacterSpawned(idleCharacter);
           }, true);
    }

    private void OnCharacterSpawned(GameObject characterObject)
    {
        m_IdleCharacters.Add(characterObject);

        ActionStateHandler actionStateHandler = characterObject.GetComponentInChildren<ActionStateHandler>();
        if (actionStateHandler)
        {
            actionStateHandler.SetSoundsEnabled(false); //Idle characters don't play their sounds.
        }
    }
}
