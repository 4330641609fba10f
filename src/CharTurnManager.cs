using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using System;

//Handles the turn order of all characters that are in battle, and keeps track of which character
//is currently acting, for purposes such as targetting.
public partial class CharTurnManager : MonoBehaviour
{
	public delegate void charTurnUpdate(List<BattleCharacter> turnOrder);
    public static event charTurnUpdate onCharTurnUpdate;
    public BattleCharacter nextCharacter
    {
        get {
            // With no turn order yet, the current character is returned.
            if (sortedCharacters == null)
            {
                return activeCharacter;
            }
            // Starts at offset 1 and wraps, so the active character itself is checked last; if
            // everyone else is dead, the active character is returned.
            for ( int i = 1; i < sortedCharacters.Count; ++i ) {
                int checkIndex = ((int)activeCharacterIndex + i) % sortedCharacters.Count;
                if ( ! sortedCharacters[checkIndex].character.isDead ) {
                    return sortedCharacters[checkIndex];
                }
            }
            return activeCharacter;
        }
    }
    
    public void CleanUp()
    {
        activeCharacter = null;
        sortedCharacters.Clear();
        indicatorManager.CleanUp();
    }
    
    /// <summary>
    /// Initializes the sorted turn order for a new wave.
    /// </summary>
    /// <param name="characters"></param>
    public void OnWaveStart(List<BattleCharacter> characters)
    {
        // Sorts a copy, so the caller's list stays in its own order.
        sortedCharacters = new List<BattleCharacter>(characters);
        sortedCharacters.Sort();
        // Points one before the first entry, so the first advance lands on index 0; an empty list
        // throws on the next line.
        activeCharacterIndex = -1;//so that first call will put us at 0
        //We are going to start the execution with the index one less so the first
        //call goes to the first character.
        activeCharacter = sortedCharacters[0];
    }

    public void StartTurn()
    {
        //Notify other subscribers
        if (onCharTurnUpdate != null)
        {
            //Let the subscribers know that this is a new turn order.
            onCharTurnUpdate(sortedCharacters);
        }
		indicatorManager.addIndicator(activeCharacter);
    }

    public void AddCharacter(BattleCharacter character)
    {
        int index = sortedCharacters.Count; // under the "add at the end if can't find location" paradigm.
        for (int i = 0; i < sortedCharacters.Count; ++i)
        {
            // The new character goes in before the first character that sorts after it, so ties go
            // after existing equals.
            if (sortedCharacters[i].CompareTo(character) > 0)
            {
                index = i;
                break;
            }
        }
        sortedCharacters.Insert(index, character);
        // Inserting at or before the active slot moves the active character down one place, and
        // the index follows it.
        if (index <= activeCharacterIndex)
        {
            ++activeCharacterIndex;
        }

    }

    public void RemoveCharacter(BattleCharacter character)
    {
        for (int i = 0; i < sortedCharacters.Count; ++i)
        {
            if (sortedCharacters[i].GetInstanceID() == character.GetInstanceID())
            {
                // Removing at or before the active slot moves the index back, so the next advance
                // does not skip a character.
                if (i <= activeCharacterIndex)
                {
                    --activeCharacterIndex;
                }
                sortedCharacters.RemoveAt(i);
                break;
            }
        }
    }
}
