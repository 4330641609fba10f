/*
 * Declares an empty serializable MonoBehaviour component with no members.
 */
using UnityEngine;

[System.Serializable]
public class CharSoundFXList : MonoBehaviour {
	
}
